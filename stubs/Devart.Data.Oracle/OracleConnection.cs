// Stand-in for Devart.Data.Oracle (dotConnect for Oracle), which is not served here: only the members the framework calls
// (src/EFEx/ConnectionManager.cs, src/SqlClientEx/CommonSqlHelper.cs, src/Log/AllevikLog4NetAppender.cs), handing on to
// ODP.NET (Oracle.ManagedDataAccess.Core). Connection, command, provider factory and connection string builder.
using System.Data.Common;

namespace Devart.Data.Oracle
{
    public class OracleConnection : global::Oracle.ManagedDataAccess.Client.OracleConnection
    {
        public OracleConnection()
        {
        }

        public OracleConnection(string connectionString) : base(connectionString)
        {
        }

        /// <summary>
        /// conn.CreateCommand() gives the stand-in command, so (OracleCommand)cmd holds.
        /// </summary>
        protected override DbCommand CreateDbCommand()
        {
            return new OracleCommand(string.Empty, this);
        }
    }

    public class OracleCommand : global::Oracle.ManagedDataAccess.Client.OracleCommand
    {
        private OracleParameterCollection parameters;

        public OracleCommand()
        {
        }

        public OracleCommand(string commandText, OracleConnection connection) : base(commandText, connection)
        {
        }

        /// <summary>
        /// DbCommand.Parameters: ODP's collection, taking the stand-in parameters too.
        /// </summary>
        protected override DbParameterCollection DbParameterCollection
        {
            get { return parameters ?? (parameters = new OracleParameterCollection(base.Parameters)); }
        }
    }

    public sealed class OracleClientFactory : DbProviderFactory
    {
        public static readonly OracleClientFactory Instance = new OracleClientFactory();

        public override DbConnection CreateConnection()
        {
            return new OracleConnection();
        }
    }

    /// <summary>
    /// Direct and LicenseKey are kept as properties of the builder only; they are not put into ConnectionString.
    /// </summary>
    public class OracleConnectionStringBuilder : DbConnectionStringBuilder
    {
        public OracleConnectionStringBuilder(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public bool Direct { get; set; }

        public string LicenseKey { get; set; }
    }

    /// <summary>
    /// Only used in type tests (DataColumn.DataType).
    /// </summary>
    public struct OracleDate
    {
    }

    /// <summary>
    /// Only used in type tests (DataColumn.DataType).
    /// </summary>
    public struct OracleNumber
    {
    }
}
