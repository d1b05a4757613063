/*
 * Generic value holders with one to ten typed slots named v1 to vN, each a plain get/set property
 * over a private field. The one- to six-slot classes each declare all their own fields. The seven-
 * to ten-slot classes inherit the class with one fewer type parameter and add one slot. An
 * instance of ComboxClass<T1,…,T8> can therefore be used wherever ComboxClass<T1,…,T7> or
 * ComboxClass<T1,…,T6> with the same leading type arguments is expected. Every class carries
 * [Serializable], so its private fields take part in runtime serialization, and unset slots hold
 * default(T).
 */
using Allevik.FrameWorkCore.JsonEx;
using System;
using System.Xml.Serialization;

namespace Allevik.FrameWorkCore.Utility
{
    /// <summary>
    /// WEB 下拉对象
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Serializable]
    public class ComboxClass<T>
    {
        /// <summary>
        /// The one-slot class stores its value in _v but still exposes it as v1, matching the first
        /// slot of the larger classes.
        /// </summary>
        private T _v;

        /// <summary>
        /// ID
        /// </summary>
        public T v1
        {
            get { return _v; }
            set { _v = value; }
        }
    }
    /// <summary>
    /// WEB 下拉对象
    /// </summary>
    /// <typeparam name="T1"></typeparam>
    /// <typeparam name="T2"></typeparam>
    [Serializable]
    public class ComboxClass<T1, T2>
    {

        /// <summary>
        /// Values live only in these private fields; the properties add no validation or
        /// conversion.
        /// </summary>
        private T1 _v1;
        private T2 _v2;

        public T1 v1
        {
            get { return _v1; }
            set { _v1 = value; }
        }
        public T2 v2
        {
            get { return _v2; }
            set { _v2 = value; }
        }
    }

    /// <summary>
    /// Three-slot holder, declared on its own rather than derived from the two-slot class.
    /// </summary>
    [Serializable]
    public class ComboxClass<T1, T2, T3>
    {

        private T1 _v1;
        private T2 _v2;
        private T3 _v3;

        public T1 v1
        {
            get { return _v1; }
            set { _v1 = value; }
        }
        public T2 v2
        {
            get { return _v2; }
            set { _v2 = value; }
        }
        public T3 v3
        {
            get { return _v3; }
            set { _v3 = value; }
        }
    }
    [Serializable]
    public class ComboxClass<T1, T2, T3, T4>
    {

        private T1 _v1;
        private T2 _v2;
        private T3 _v3;
        private T4 _v4;
        public T1 v1
        {
            get { return _v1; }
            set { _v1 = value; }
        }
        public T2 v2
        {
            get { return _v2; }
            set { _v2 = value; }
        }
        public T3 v3
        {
            get { return _v3; }
            set { _v3 = value; }
        }
        public T4 v4
        {
            get { return _v4; }
            set
            {
                _v4 = value;
            }
        }
    }
    [Serializable]
    public class ComboxClass<T1, T2, T3, T4, T5>
    {

        private T1 _v1;
        private T2 _v2;
        private T3 _v3;
        private T4 _v4;
        private T5 _v5;
        public T1 v1
        {
            get { return _v1; }
            set { _v1 = value; }
        }
        public T2 v2
        {
            get { return _v2; }
            set { _v2 = value; }
        }
        public T3 v3
        {
            get { return _v3; }
            set { _v3 = value; }
        }
        public T4 v4
        {
            get { return _v4; }
            set
            {
                _v4 = value;
            }
        }
        public T5 v5
        {
            get { return _v5; }
            set { _v5 = value; }
        }

    }
    /// <summary>
    /// Six-slot holder and base of the inheritance chain for the larger arities.
    /// </summary>
    [Serializable]
    public class ComboxClass<T1, T2, T3, T4, T5, T6>
    {
        private T1 _v1;
        private T2 _v2;
        private T3 _v3;
        private T4 _v4;
        private T5 _v5;
        private T6 _v6;
        public T1 v1
        {
            get { return _v1; }
            set { _v1 = value; }
        }
        public T2 v2
        {
            get { return _v2; }
            set { _v2 = value; }
        }
        public T3 v3
        {
            get { return _v3; }
            set { _v3 = value; }
        }
        public T4 v4
        {
            get { return _v4; }
            set
            {
                _v4 = value;
            }
        }
        public T5 v5
        {
            get { return _v5; }
            set
            {
                _v5 = value;
            }
        }
        public T6 v6
        {
            get { return _v6; }
            set
            {
                _v6 = value;
            }
        }
    }
    /// <summary>
    /// From here on, each class extends the one with one fewer type parameter, so only the new slot
    /// is declared; v1–v6 come from the six-slot base.
    /// </summary>
    [Serializable]
    public class ComboxClass<T1, T2, T3, T4, T5, T6, T7> : ComboxClass<T1, T2, T3, T4, T5, T6>
    {
        private T7 _v7;
        public T7 v7
        {
            get { return _v7; }
            set { _v7 = value; }
        }
    }
    /// <summary>
    /// Adds v8 on top of the seven-slot class, which supplies v1–v7.
    /// </summary>
    [Serializable]
    public class ComboxClass<T1, T2, T3, T4, T5, T6, T7, T8> : ComboxClass<T1, T2, T3, T4, T5, T6, T7>
    {
        private T8 _v8;
        public T8 v8
        {
            get { return _v8; }
            set { _v8 = value; }
        }
    }
    [Serializable]
    public class ComboxClass<T1, T2, T3, T4, T5, T6, T7, T8, T9> : ComboxClass<T1, T2, T3, T4, T5, T6, T7, T8>
    {
        private T9 _v9;
        public T9 v9
        {
            get { return _v9; }
            set { _v9 = value; }
        }
    }
    /// <summary>
    /// Top of the chain: v1–v6 come from the six-slot class, v7–v9 from the three levels between,
    /// and v10 is declared here.
    /// </summary>
    [Serializable]
    public class ComboxClass<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10> : ComboxClass<T1, T2, T3, T4, T5, T6, T7, T8, T9>
    {
        private T10 _v10;
        public T10 v10
        {
            get { return _v10; }
            set { _v10 = value; }
        }
    }

};
