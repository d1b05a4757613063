/*
 * Builds unopened ADO.NET connections for SQL Server, MySQL or Devart Oracle. It can build them
 * from a configured connection name, from a connection string plus provider name, or from server,
 * database and credential parts. It can also clone an existing connection by detecting its
 * database kind. The named overload resolves the configuration entry and hands off to the
 * string-plus-provider overload. That overload logs any failure and returns null rather than
 * throwing. None of the factory methods read or set the DbConnection property. The static schema
 * helper clears EF's default schema for Oracle connections.
 */
using MySql.Data.MySqlClient;
using System;
using System.Configuration;
using System.Linq;
using Devart.Data.Oracle;
using Unity;
using System.Data.SqlClient;
using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Allevik.FrameWorkCore.EFEx
{
    using Log;

    /// <summary>
    /// 数据链接管理类
    /// 利用依赖注入方便切换链接
    /// </summary>
    public class ConnectionManager
    {

        /// <summary>
        /// 数据库链接
        /// </summary>
        public DbConnection DbConnection
        {
            get;
            set;
        }

        /// <summary>
        /// 创建默认的链接
        /// </summary>
        [InjectionConstructor]
        public ConnectionManager()
        {
            //创建数据库链接(配置的默认链接)
            DbConnection = null;
        }

        /// <summary>
        /// 通过数据库链接创建数据链接对象
        /// </summary>
        /// <param name="dbConection"></param>
        public ConnectionManager(DbConnection dbConection)
        {
            // Keeps the given connection object itself; nothing here opens or changes it.
            DbConnection = dbConection;
        }

        /// <summary>
        /// 通过数据库链接名称创建数据链接对象
        /// </summary>
        /// <param name="conectionName">链接名称</param>
        public DbConnection CreateConection(string conectionName)
        {
            // An unknown name yields null here, so the next line throws a NullReferenceException
            // instead of reaching the null-returning path below.
            var connectionSetting = ConfigurationManager.ConnectionStrings[conectionName];
            return CreateConection(connectionSetting.ConnectionString, connectionSetting.ProviderName);
        }

        /// <summary>
        /// 通过链接字符串和数据库类型 来创建一个数据链接
        /// </summary>
        /// <param name="conectionString">链接字符串</param>
        /// <param name="providerName">数据库类型</param>
        /// <returns></returns>
        public DbConnection CreateConection(string conectionString, string providerName)
        {
            try
            {
                DbConnection returnValue = null;
                // ToUpper makes matching case-insensitive, so "MySql.Data.MySqlClient" and "mysql"
                // both reach the MySQL branch. A null providerName throws inside the try and ends
                // as a logged null return.
                string dbType = providerName.ToUpper();
                switch (dbType)
                {
                    case "MYSQL.DATA.MYSQLCLIENT":
                    case "MYSQL":
                        returnValue = new MySqlConnection();
                        returnValue.ConnectionString = conectionString;
                        break;
                    case "SYSTEM.DATA.SQLCLIENT":
                    case "MSSQL":
                        returnValue = new SqlConnection();
                        returnValue.ConnectionString = conectionString;
                        break;
                    case "ORACLE.MANAGEDDATAACCESS.CLIENT":
                    case "SYSTEM.DATA.ORACLECLIENT":
                    case "ORACLE":
                        // The builder parses the given string, and the Direct flag and license key
                        // are added to it. The connection is then built from the builder's merged
                        // ConnectionString, not from the original text.
                        OracleConnectionStringBuilder oracleConnectionStringBuilder = new OracleConnectionStringBuilder(conectionString);
                        oracleConnectionStringBuilder.Direct = true;
                        oracleConnectionStringBuilder.LicenseKey = "YOUR_DEVART_LICENSE_KEY";
                        returnValue = new OracleConnection(oracleConnectionStringBuilder.ConnectionString);
                        break;
                    default:
                        // An unrecognised provider throws here, but the catch below turns it into
                        // a logged null return.
                        throw new Exception(string.Format("数据库连接{0}，ProviderName设置不正确.", providerName));
                }
                return returnValue;
            }
            catch (Exception e)
            {
                // The connection string is written as *** so its contents do not reach the log;
                // only the provider name is recorded.
                LogEx.LogErrorLocalFile("ConnectionManager.CreateConection(\"***\",\"" + providerName + "\") failed", e);
                return null;
            }
        }


        /// <summary>
        /// 克隆Connection
        /// </summary>
        /// <param name="conection"></param>
        /// <returns></returns>
        public DbConnection Clone(DbConnection conection)
        {
            // Returns null when the input is null, has an empty connection string, or matches none
            // of the three database kinds. The checks are separate ifs, so if more than one test
            // were true, the last matching branch would decide.
            DbConnection returnValue = null;
            if (conection != null)
            {
                if (!string.IsNullOrEmpty(conection.ConnectionString))
                {
                    if (DatabaseTool.IsSqlServerDb(conection))
                    {
                        // Only the connection string is copied onto a new factory-made connection,
                        // so the copy starts closed and shares no state with the source.
                        returnValue = SqlClientFactory.Instance.CreateConnection();
                        returnValue.ConnectionString = conection.ConnectionString;
                    }
                    if (DatabaseTool.IsMySqlDb(conection))
                    {
                        returnValue = MySqlClientFactory.Instance.CreateConnection();
                        returnValue.ConnectionString = conection.ConnectionString;
                    }
                    if (DatabaseTool.IsOracleDb(conection))
                    {
                        returnValue = OracleClientFactory.Instance.CreateConnection();
                        returnValue.ConnectionString = conection.ConnectionString;
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// This overload builds a connection from separate parts. An empty dbType falls back to the
        /// "DBType" app setting. The match is case-sensitive, so any value other than exactly
        /// "MSSQL" or "ORACLE", including null, builds a MySQL connection.
        /// </summary>
        public DbConnection CreateConection(string server, string database, string uid, string pwd, string dbType)
        {
            if (string.IsNullOrEmpty(dbType))
            {
                dbType = ConfigurationManager.AppSettings["DBType"];
            }
            DbConnection returnValue = null;
            switch (dbType)
            {
                case "MSSQL":
                    returnValue = SqlClientFactory.Instance.CreateConnection();
                    // MultipleActiveResultSets=True lets more than one reader be open on the same
                    // SQL Server connection.
                    returnValue.ConnectionString = string.Format("Data Source={0};Initial Catalog={1};Persist Security Info=True;User ID={2};Password={3};MultipleActiveResultSets=True;", server, database, uid, pwd);
                    break;
                case "ORACLE":
                    string port = "1521";
                    // A "host:port" server is split, so "dbhost:1522" gives host "dbhost" and port
                    // "1522"; without a colon the port stays 1521.
                    if (server.Contains(":"))
                    {
                        string[] serverArray = server.Split(':');
                        server = serverArray[0];
                        port = serverArray[1];
                    }
                    returnValue = OracleClientFactory.Instance.CreateConnection();
                    // The service name comes from AllevikFrameWorkCoreConfig.GetOracleInstance;
                    // the database argument is not used in this branch.
                    OracleConnectionStringBuilder oracleConnectionStringBuilder = new OracleConnectionStringBuilder(
                        string.Format(
                            "Data Source= (DESCRIPTION =(ADDRESS = (PROTOCOL = TCP)(HOST = {0})(PORT = {1}))(CONNECT_DATA = (SERVER = DEDICATED)(SERVICE_NAME = {2})));User ID={3};Password={4};Persist Security Info=True;",
                            server, port, AllevikFrameWorkCoreConfig.GetOracleInstance(), uid, pwd));
                    oracleConnectionStringBuilder.Direct = true;
                    oracleConnectionStringBuilder.LicenseKey = "YOUR_DEVART_LICENSE_KEY";
                    returnValue.ConnectionString = oracleConnectionStringBuilder.ConnectionString;
                    break;
                default:
                    returnValue = MySqlClientFactory.Instance.CreateConnection();
                    // Zero datetimes are allowed and converted, and pooling is on with a pool of
                    // up to 1000 connections.
                    returnValue.ConnectionString = string.Format("server={0};user id={1};password={2};persistsecurityinfo=True;database={3};Character Set=utf8;Allow Zero Datetime=true;Convert Zero Datetime=true;pooling=true;MaximumPoolsize=1000;", server, uid, pwd, database);
                    break;
            }
            return returnValue;
        }

        //设置EF框架的默认schema名称（对使用schema进行操作的EF程序）例如WMS程序需要使用这个自动设置，其他程序则不需要
        public static void AutoSetDatabaseSchema(DatabaseFacade database, ModelBuilder dbModelBuilder)
        {
            // Detection is a case-insensitive search for "ORACLE" in the connection's ToString(),
            // which is the full type name when the type does not override it. A null default
            // schema maps tables without a schema prefix.
            if (database.GetDbConnection().ToString().ToUpper().Contains("ORACLE"))
            {
                dbModelBuilder.HasDefaultSchema(null);
            }
        }
    }
}
