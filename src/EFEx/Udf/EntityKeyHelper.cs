using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Allevik.FrameWorkCore.EFEx.Udf
{
    /// <summary>
    /// 获取实体对象主键名和主键值
    /// </summary>
    public sealed class EntityKeyHelper
    {
        /// <summary>
        /// Cache of key names per root entity type. It is a plain Dictionary shared by the
        /// singleton, guarded by locking on itself.
        /// </summary>
        private readonly Dictionary<Type, string[]> _dict = new Dictionary<Type, string[]>();

        #region 单例模式

        private static readonly Lazy<EntityKeyHelper> LazyInstance = new Lazy<EntityKeyHelper>(() => new EntityKeyHelper());

        private EntityKeyHelper() { }

        public static EntityKeyHelper Instance
        {
            get { return LazyInstance.Value; }
        }

        #endregion

        #region get entity keys

        /// <summary>
        /// 获取主键名
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="context"></param>
        /// <returns></returns>
        public string[] GetKeyNames<T>(DbContext context) where T : class
        {
            var type = typeof(T);

            // Throws if T is not in the model or has no primary key; the result is cached by T but
            // not read back here.
            var keys = context.Model.FindEntityType(typeof(T)).FindPrimaryKey().Properties.Select(x => x.Name).ToArray();

            lock (_dict)
            {
                _dict[type] = keys;
            }

            return keys;
        }

        /// <summary>
        /// 获取主键名
        /// </summary>
        /// <param name="context"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public string[] GetKeyNames(DbContext context, Type type)
        {
            var entityType = type;

            // Walks up to the type just below object, so derived entities use the root type's key;
            // the root must itself be mapped.
            while (entityType.BaseType != typeof(Object))
            {
                entityType = entityType.BaseType;
            }

            lock (_dict)
            {
                _dict.TryGetValue(entityType, out var keys);

                if (keys != null)
                    return keys;

                keys = context.Model.FindEntityType(entityType).FindPrimaryKey().Properties.Select(x => x.Name).ToArray();
                // Stored under the lock, so no other caller can add the same type in between.
                _dict.Add(entityType, keys);

                return keys;
            }
        }

        /// <summary>
        /// 获取主键值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="entity"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public object[] GetKeys<T>(T entity, DbContext context) where T : class
        {
            var names = GetKeyNames<T>(context);
            var type = typeof(T);
            var keys = new object[names.Length];

            for (var i = 0; i < names.Length; i++)
            {
                // Reads the values by reflection, in key order; throws if T has no public property
                // with that name.
                keys[i] = type.GetProperty(names[i]).GetValue(entity, null);
            }

            return keys;
        }

        /// <summary>
        /// 获取主键值
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="context"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public object[] GetKeys(object entity, DbContext context, Type type)
        {
            var names = GetKeyNames(context, type);
            var keys = new object[names.Length];

            for (var i = 0; i < names.Length; i++)
            {
                // Names are looked up for the root type but the values are read from the given
                // type, whose properties include the inherited keys.
                keys[i] = type.GetProperty(names[i]).GetValue(entity, null);
            }

            return keys;
        }

        #endregion
    }
}
