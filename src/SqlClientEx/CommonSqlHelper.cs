/*
 * Runs SQL text or stored procedures against Oracle, MySQL or SQL Server and returns the results
 * as a DataSet. The public methods only build a connection through ConnectionManager and pass it
 * to a private GetDataSetByConn overload, which picks the provider code by the connection's
 * runtime type, with SQL Server as the fallback. Stored procedures run on a fresh connection made
 * from that connection's string, while SQL text runs on the passed connection itself. Either way
 * the tables are then renamed Table1, Table2 and so on, and provider errors raised while filling
 * are logged and replaced by a BusinessException.
 */
using Devart.Data.Oracle;
using MySql.Data.MySqlClient;
using Allevik.FrameWorkCore.EFEx;
using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.FrameWorkCore.Log;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;

namespace Allevik.FrameWorkCore.SqlClientEx
{
    public class CommonSQLHelper
    {
        #region GetDataSet
        /// <summary>
        /// 根据连接字符串执行sql语句并且返回dataset
        /// </summary>
        public static DataSet GetDataSetBySQL(string connStr, string prividerName, string sql)
        {
            using (DbConnection wmsconn = new ConnectionManager().CreateConection(connStr, prividerName))
            {
                return GetDataSetByConn(sql, wmsconn);
            }
        }
        /// <summary>
        /// 根据存储过程的名称获取存储过程返回的dataset
        /// </summary>
        public static DataSet GetDataSetByProduce(string server, string database, string uid, string pwd, string dbType, string procName, List<ProcessParameter> parameters)
        {
            using (DbConnection wmsconn = new ConnectionManager().CreateConection(server, database, uid, pwd, dbType))
            {
                return GetDataSetByConn(procName, parameters, wmsconn);
            }
        }
        /// <summary>
        /// 根据存储过程的名称获取存储过程返回的dataset
        /// </summary>
        public static DataSet GetDataSetByProduce(string connStr, string prividerName, string procName, List<ProcessParameter> parameters)
        {
            using (DbConnection wmsconn = new ConnectionManager().CreateConection(connStr, prividerName))
            {
                return GetDataSetByConn(procName, parameters, wmsconn);
            }
        }
        /// <summary>
        /// 根据连接和sql语句返回DataSet
        /// </summary>
        public static DataSet GetDataSetBySQL(string server, string database, string uid, string pwd, string dbType, string sql)
        {
            using (DbConnection wmsconn = new ConnectionManager().CreateConection(server, database, uid, pwd, dbType))
            {
                return GetDataSetByConn(sql, wmsconn);
            }
        }
        /// <summary>
        /// 根据存储过程的名称和参数列表返回存储过程的DataSet
        /// </summary> 
        private static DataSet GetDataSetByConn(string processName, List<ProcessParameter> parameters, DbConnection wmsconn)
        {
            DataSet ds = new DataSet();

            #region 根据数据库类型来生产对应得DataSet
            // The passed connection is never opened here; only its connection string is handed on,
            // and each provider method opens and disposes its own connection.
            if (wmsconn is OracleConnection)
            {
                ds = OracleStoredProcedure(parameters, processName, wmsconn.ConnectionString);
            }
            else if (wmsconn is MySqlConnection)
            {
                ds = MySqlStoredProcedure(parameters, processName, wmsconn.ConnectionString);
            }
            else
            {
                // Any connection that is neither Oracle nor MySQL is treated as SQL Server.
                ds = SqlStoredProcedure(parameters, processName, wmsconn.ConnectionString);
            }

            // The procedure methods fill with the base name Table, giving Table, Table1 and so on;
            // renaming turns these into Table1, Table2, as on the SQL text path.
            ResetTableName(ds);
            #endregion
            return ds;
        }
        /// <summary>
        /// 根据连接字符串 和sql获取到dataset
        /// </summary>
        private static DataSet GetDataSetByConn(string sql, DbConnection conn)
        {
            DataSet returnDs = new DataSet();
            if (conn is MySqlConnection)
            {
                // The flag is appended before Open because a connection string can only change
                // while the connection is closed; MySQL needs it for SQL that sets @ user
                // variables.
                if (!conn.ConnectionString.Contains("allowuservariables"))
                    conn.ConnectionString += ";allowuservariables=True";
            }
            // Opened here and closed when the public method's using block disposes it.
            if (conn.State != ConnectionState.Open)
                conn.Open();
            using (DbCommand cmd = conn.CreateCommand())
            {
                string beginsql = sql;

                // The command comes from conn, so each cast below holds only for its own provider;
                // a provider other than Oracle or MySQL must yield a SqlCommand.
                if (conn is OracleConnection)
                {
                    using (OracleDataAdapter adapter = new OracleDataAdapter((OracleCommand)cmd))
                    {
                        returnDs = GetDataSetByDataAdapterForOracle(beginsql, conn, cmd, adapter);
                    }
                }
                else if (conn is MySqlConnection)
                {
                    using (MySqlDataAdapter adapter = new MySqlDataAdapter((MySqlCommand)cmd))
                    {
                        returnDs = GetDataSetByDataAdapter(beginsql, conn, cmd, adapter);
                    }
                }
                else
                {
                    using (SqlDataAdapter adapter = new SqlDataAdapter((SqlCommand)cmd))
                    {
                        returnDs = GetDataSetByDataAdapter(beginsql, conn, cmd, adapter);
                    }
                }
            }
            ResetTableName(returnDs);
            return returnDs;
        }
        private static void ResetTableName(DataSet returnDs)
        {
            if (returnDs != null && returnDs.Tables.Count > 0)
            {
                // Runs from the last table down because table names in a DataSet must be unique:
                // with Table, Table1 and Table2, going up would rename Table to Table1 while
                // Table1 still exists and throw, whereas going down frees each name before it is
                // taken.
                for (int i = returnDs.Tables.Count - 1; i >= 0; i--)
                {
                    // Index 0 becomes Table1, so names are one-based whatever they were before.
                    returnDs.Tables[i].TableName = "Table" + (i + 1).ToString();
                }
            }
        }
        /// <summary>
        /// 通用 获取到DataSet的方法
        /// </summary>
        /// <param name="sql">sql 语句</param>
        /// <param name="conn">数据库连接</param>
        /// <param name="cmd">数据库command对象</param>
        /// <param name="adapter">DbDataAdapter</param>
        /// <returns>返回的数据集</returns>
        private static DataSet GetDataSetByDataAdapter(string sql, IDbConnection conn, DbCommand cmd, IDbDataAdapter adapter)
        {
            try
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = sql;
                DataSet returnDs = new DataSet();
                // One table is added per result set, named Table, Table1 and so on until
                // ResetTableName renumbers them.
                adapter.Fill(returnDs);
                return returnDs;
            }
            catch (Exception e)
            {
                // The provider's exception is written only to the log; callers get a
                // BusinessException built from a fixed message alone.
                LogEx.LogError(e);
                throw new BusinessException("脚本运行报错");
            }
        }
        private static DataSet GetDataSetByDataAdapterForOracle(string sql, IDbConnection conn, DbCommand cmd, IDbDataAdapter adapter)
        {
            try
            {
                DataSet returnDs = new DataSet();
                // The text is split on every ';', even one inside a quoted literal, and each piece
                // before the last is run, so every statement must end with ';': "select 1 from
                // dual;select 2 from dual;" splits into three pieces, the last empty, runs two and
                // fills Table1 and Table2, while text after the final ';' never runs.
                string[] s_list = sql.Split(';');

                for (int j = 1; j <= s_list.Count() - 1; j++)
                {
                    // string.Format with no arguments still parses braces, so a statement
                    // containing { or } raises FormatException, which is reported as a
                    // BusinessException.
                    cmd.CommandText = string.Format(s_list[j - 1]);
                    using (var item = cmd.ExecuteReader())
                    {
                        var newDt = new DataTable("Table" + j);
                        // Each statement run adds its own table, so table numbers follow statement
                        // order.
                        newDt.Load(item, LoadOption.OverwriteChanges);
                        returnDs.Tables.Add(newDt);
                    }
                }

                return returnDs;
            }
            catch (Exception e)
            {
                LogEx.LogError(e);
                throw new BusinessException("脚本运行报错");
            }
        }
        /// <summary>
        /// mysql执行的方法
        /// </summary>
        private static DataSet MySqlStoredProcedure(List<ProcessParameter> paramStr, string procName, string connectionString)
        {
            using (MySqlConnection conn = new MySqlConnection(connectionString))
            {
                conn.Open();
                MySqlCommand cmd = new MySqlCommand(procName, conn);
                cmd.CommandType = CommandType.StoredProcedure;
                foreach (var item in paramStr)
                {
                    // Each value goes in as a string under the caller's parameter name; the names
                    // and count must match the procedure's parameters.
                    cmd.Parameters.Add(new MySqlParameter(item.PName, item.PValue));
                }
                using (MySqlDataAdapter sda = new MySqlDataAdapter(cmd))
                {
                    DataSet ds = new DataSet();
                    try
                    {
                        // Fill runs the procedure and adds one table per returned result set, the
                        // first named Table.
                        sda.Fill(ds, "Table");
                        cmd.Parameters.Clear();
                        return ds;
                    }
                    catch (Exception e)
                    {
                        LogEx.LogError(e);
                        throw new BusinessException("脚本运行报错");
                    }
                }
            }
        }
        /// <summary>
        /// sqlserver执行的方法
        /// </summary>
        private static DataSet SqlStoredProcedure(List<ProcessParameter> paramStr, string procName, string connectionString)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand(procName, conn);
                cmd.CommandType = CommandType.StoredProcedure;
                foreach (var item in paramStr)
                {
                    cmd.Parameters.Add(new SqlParameter(item.PName, item.PValue));
                }
                using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                {
                    DataSet ds = new DataSet();
                    try
                    {
                        sda.Fill(ds, "Table");
                        cmd.Parameters.Clear();
                        return ds;
                    }
                    catch (Exception e)
                    {
                        LogEx.LogError(e);
                        throw new BusinessException("脚本运行报错");
                    }
                }
            }
        }
        /// <summary>
        /// oracle执行的方法
        /// </summary>
        private static DataSet OracleStoredProcedure(List<ProcessParameter> paramStr, string procName, string connectionString)
        {
            using (OracleConnection conn = new OracleConnection(connectionString))
            {
                conn.Open();
                OracleCommand cmd = new OracleCommand(procName, conn);
                cmd.CommandType = CommandType.StoredProcedure;
                foreach (var item in paramStr)
                {
                    cmd.Parameters.Add(new OracleParameter(item.PName, item.PValue));
                }
                using (OracleDataAdapter sda = new OracleDataAdapter(cmd))
                {
                    DataSet ds = new DataSet();
                    try
                    {
                        sda.Fill(ds, "Table");
                        cmd.Parameters.Clear();
                        return ds;
                    }
                    catch (Exception e)
                    {
                        LogEx.LogError(e);
                        throw new BusinessException("脚本运行报错");
                    }
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// A name and a string value for one stored procedure argument; the value is passed on without
    /// conversion.
    /// </summary>
    public class ProcessParameter
    {
        public string PName { get; set; }
        public string PValue { get; set; }
    }
}
