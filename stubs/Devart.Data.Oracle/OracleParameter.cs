// Stand-in for Devart.Data.Oracle (dotConnect for Oracle), which is not served here: parameter, data adapter and the
// parameter collection, handing on to ODP.NET (Oracle.ManagedDataAccess.Core), whose parameter class is sealed.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using Odp = Oracle.ManagedDataAccess.Client;

namespace Devart.Data.Oracle
{
    public enum OracleDbType
    {
        /// <summary>
        /// This is the only member, while Devart's OracleDbType lists many Oracle types; any value
        /// here must also be an ODP OracleDbType name, because the constructor converts it by name
        /// with Enum.Parse.
        /// </summary>
        TimeStampLTZ
    }

    /// <summary>
    /// Holds an ODP parameter and hands every member on to it; converts to it implicitly.
    /// </summary>
    public class OracleParameter : DbParameter
    {
        private readonly Odp.OracleParameter inner;

        public OracleParameter(string parameterName, object value)
        {
            inner = new Odp.OracleParameter(parameterName, value);
        }

        public OracleParameter(string parameterName, OracleDbType dbType, object value, ParameterDirection direction)
        {
            inner = new Odp.OracleParameter(parameterName, (Odp.OracleDbType)Enum.Parse(typeof(Odp.OracleDbType), dbType.ToString()), value, direction);
        }

        public static implicit operator Odp.OracleParameter(OracleParameter parameter)
        {
            return parameter?.inner;
        }

        public override DbType DbType { get => inner.DbType; set => inner.DbType = value; }
        public override ParameterDirection Direction { get => inner.Direction; set => inner.Direction = value; }
        public override bool IsNullable { get => inner.IsNullable; set => inner.IsNullable = value; }
        public override string ParameterName { get => inner.ParameterName; set => inner.ParameterName = value; }
        public override int Size { get => inner.Size; set => inner.Size = value; }
        public override string SourceColumn { get => inner.SourceColumn; set => inner.SourceColumn = value; }
        public override bool SourceColumnNullMapping { get => inner.SourceColumnNullMapping; set => inner.SourceColumnNullMapping = value; }
        public override object Value { get => inner.Value; set => inner.Value = value; }
        public override void ResetDbType() => inner.ResetDbType();
    }

    /// <summary>
    /// ODP's parameter collection of a stand-in command; stand-in parameters are converted on Add, AddRange, Insert and set.
    /// </summary>
    public class OracleParameterCollection : DbParameterCollection
    {
        private readonly Odp.OracleParameterCollection inner;

        internal OracleParameterCollection(Odp.OracleParameterCollection inner)
        {
            this.inner = inner;
        }

        private static object ToOdp(object value)
        {
            return value is OracleParameter parameter ? (Odp.OracleParameter)parameter : value;
        }

        public override int Count => inner.Count;
        public override object SyncRoot => inner.SyncRoot;
        public override int Add(object value) => inner.Add(ToOdp(value));
        public override void AddRange(Array values)
        {
            foreach (var value in values)
            {
                inner.Add(ToOdp(value));
            }
        }
        public override void Clear() => inner.Clear();
        public override bool Contains(object value) => inner.Contains(ToOdp(value));
        public override bool Contains(string value) => inner.Contains(value);
        public override void CopyTo(Array array, int index) => inner.CopyTo(array, index);
        public override IEnumerator GetEnumerator() => inner.GetEnumerator();
        public override int IndexOf(object value) => inner.IndexOf(ToOdp(value));
        public override int IndexOf(string parameterName) => inner.IndexOf(parameterName);
        public override void Insert(int index, object value) => inner.Insert(index, ToOdp(value));
        public override void Remove(object value) => inner.Remove(ToOdp(value));
        public override void RemoveAt(int index) => inner.RemoveAt(index);
        public override void RemoveAt(string parameterName) => inner.RemoveAt(parameterName);
        protected override DbParameter GetParameter(int index) => inner[index];
        protected override DbParameter GetParameter(string parameterName) => inner[parameterName];
        protected override void SetParameter(int index, DbParameter value) => inner[index] = (Odp.OracleParameter)ToOdp(value);
        protected override void SetParameter(string parameterName, DbParameter value) => inner[parameterName] = (Odp.OracleParameter)ToOdp(value);
    }

    /// <summary>
    /// ODP's adapter is sealed: a DbDataAdapter over the command does the filling.
    /// </summary>
    public class OracleDataAdapter : DbDataAdapter
    {
        /// <summary>
        /// Only the select-command constructor is offered, unlike Devart's adapter, which also has
        /// constructors taking command text.
        /// </summary>
        public OracleDataAdapter(OracleCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }
    }
}
