/*
 * Runs SQL Server commands and queries through static helpers that treat connections in two ways.
 * Overloads given a connection string open a connection, run one command and close it before
 * returning, except ExecuteReader, which hands the open connection to the returned reader.
 * Overloads given a SqlConnection or SqlTransaction run on the caller's connection, open it when
 * closed and leave it open, so the caller closes it and commits or rolls back. The list overloads
 * run many statements in order and sum their affected row counts.
 */
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.SqlClientEx
{
    public abstract class SQLHelper
    {
        #region public method

        public static DataSet ExecuteDataSet(string sql, string connectionString)
        {
            DataSet ds = new DataSet();
            using (var conn = new SqlConnection(connectionString))
            {
                var sqlCommand = new SqlCommand();
                sqlCommand.Connection = conn;
                sqlCommand.CommandText = sql;
                var da = new SqlDataAdapter(sqlCommand);
                // Fill opens the closed connection itself and closes it again, so no Open call is
                // needed; each result set becomes a table named Table, Table1 and so on.
                da.Fill(ds);
            }
            return ds;
        }

        public static DataSet ExecuteDataSet(string sql, SqlParameter[] param, string connectionString)
        {
            DataSet ds = new DataSet();
            using (var conn = new SqlConnection(connectionString))
            {
                var sqlCommand = new SqlCommand();
                sqlCommand.Connection = conn;
                sqlCommand.CommandText = sql;
                // param must be non-null, as it is enumerated directly.
                foreach (SqlParameter p in param)
                {
                    sqlCommand.Parameters.Add(p);
                }
                var da = new SqlDataAdapter(sqlCommand);
                da.Fill(ds);
            }
            return ds;
        }

        /// <summary>
        /// 返回数据集
        /// </summary>
        public static DataSet ExecuteDataSet(SqlConnection conn, CommandType cmdType, string cmdText, params SqlParameter[] commandParameters)
        {
            SqlCommand cmd = new SqlCommand();
            // The caller's connection is opened if closed and left open after the fill.
            PrepareCommand(cmd, conn, null, cmdType, cmdText, commandParameters);
            DataSet ds = new DataSet();
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            da.Fill(ds);
            // Clearing frees the SqlParameter objects from this command, since a parameter held in
            // one command's collection cannot be added to another; the caller can then reuse the
            // array.
            cmd.Parameters.Clear();
            return ds;
        }

        /// <summary>
        /// 执行指定数据库连接对象的事务
        /// </summary>
        public static DataSet ExecuteDataSet(SqlConnection conn, SqlTransaction tran, CommandType cmdType, string cmdText, params SqlParameter[] commandParameters)
        {
            SqlCommand cmd = new SqlCommand();
            // tran must belong to conn, since a command on a connection with a pending transaction
            // has to carry that transaction.
            PrepareCommand(cmd, conn, tran, cmdType, cmdText, commandParameters);
            DataSet ds = new DataSet();
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            da.Fill(ds);
            cmd.Parameters.Clear();
            return ds;
        }

        private static void PrepareCommand(SqlCommand cmd, SqlConnection conn, SqlTransaction trans, CommandType cmdType, string cmdText, SqlParameter[] cmdParms)
        {
            if (conn.State != ConnectionState.Open)
                conn.Open();
            cmd.Connection = conn;
            cmd.CommandText = cmdText;
            cmd.CommandType = cmdType;
            // A null trans leaves the command outside any transaction.
            if (trans != null)
                cmd.Transaction = trans;
            if (cmdParms != null)
            {
                foreach (SqlParameter parm in cmdParms)
                    cmd.Parameters.Add(parm);
            }
        }

        /// <summary>
        /// 执行SQL语句，返回SqlDataReader对象
        /// </summary>
        public static SqlDataReader ExecuteReader(string sql, string connectionString)
        {
            SqlConnection conn = new SqlConnection(connectionString);
            try
            {
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.CommandText = sql;
                conn.Open();
                // CloseConnection ties the connection's life to the reader: disposing the returned
                // reader closes the connection, so callers must dispose it.
                SqlDataReader sdr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                return sdr;
            }
            catch (System.Exception e)
            {
                // The connection is closed here only when opening or executing fails, because no
                // reader then exists to close it.
                conn.Close();
                throw e;
            }
        }

        /// <summary>
        /// 返回some类型的object对象
        /// </summary>
        public static object ExecuteScalar(string sql, string connectionString)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.CommandText = sql;
                conn.Open();
                // ExecuteScalar gives null when there are no rows and DBNull when the first value
                // is NULL.
                object obj = cmd.ExecuteScalar();
                return obj;
            }
        }

        public static object ExecuteScalar(string sql, SqlParameter[] param, string connectionString)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.CommandText = sql;
                conn.Open();
                // A null param array runs the text with no parameters.
                if (param != null)
                {
                    foreach (SqlParameter p in param)
                        cmd.Parameters.Add(p);
                }
                object obj = cmd.ExecuteScalar();
                return obj;
            }
        }

        /// <summary>
        /// 执行SQL语句，返回执行语句后影响的行数
        /// </summary>
        public static int ExecuteNonQuery(string sql, string connectionString)
        {
            int a = 0;
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.CommandText = sql;
                try
                {
                    conn.Open();
                    // Gives the rows affected by INSERT, UPDATE and DELETE, or -1 for other
                    // statements such as DDL.
                    a = cmd.ExecuteNonQuery();
                }
                catch (DataException e)
                {
                    // SqlException derives from DbException, not DataException, so database errors
                    // skip this catch and the using block closes the connection as the error
                    // propagates.
                    conn.Close();
                    throw e;
                }
            }
            return a;
        }

        /// <summary>
        /// 执行SQL语句，执行返回执行语句返回结果集中的数量
        /// </summary>
        public static int ExecuteNonQueryCount(string sql, string connectionString)
        {
            int a = 0;
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.CommandText = sql;
                try
                {
                    conn.Open();
                    // The cast needs the first value to be an int, as COUNT(*) returns; a bigint,
                    // a NULL or an empty result throws instead of giving a count.
                    a = (int)cmd.ExecuteScalar();
                }
                catch (DataException e)
                {
                    conn.Close();
                    throw e;
                }
            }
            return a;
        }

        /// <summary>
        /// 执行SQL语句带参数，返回执行语句后影响的行数
        /// </summary>
        public static int ExecuteNonQuery(string sql, SqlParameter[] param, string connectionString)
        {
            int a = 0;
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.CommandText = sql;
                if (param != null)
                {
                    foreach (SqlParameter p in param)
                        cmd.Parameters.Add(p);
                }
                try
                {
                    conn.Open();
                    a = cmd.ExecuteNonQuery();
                }
                catch (DataException e)
                {
                    conn.Close();
                    throw e;
                }
            }
            return a;
        }

        /// <summary>
        /// 执行SQL语句，返回执行语句后影响的行数(使用事务)
        /// </summary>
        public static int ExecuteNonQuery(string sql, SqlTransaction tran)
        {
            int a = 0;
            // tran must be non-null and still active, since a committed or rolled-back transaction
            // has no Connection; the connection stays open for the caller to commit.
            SqlConnection conn = tran.Connection;
            SqlCommand cmd = new SqlCommand();
            if (conn.State != ConnectionState.Open)
                conn.Open();
            cmd.Connection = conn;
            cmd.CommandText = sql;
            if (tran != null)
                cmd.Transaction = tran;
            a = cmd.ExecuteNonQuery();
            return a;
        }

        /// <summary>
        /// 执行SQL语句，返回执行语句后影响的行数(使用事务)
        /// </summary>
        public static int ExecuteNonQuery(string sql, SqlTransaction tran, SqlParameter[] param)
        {
            int a = 0;
            SqlConnection conn = tran.Connection;
            SqlCommand cmd = new SqlCommand();
            if (conn.State != ConnectionState.Open)
                conn.Open();
            cmd.Connection = conn;
            cmd.CommandText = sql;
            if (tran != null)
                cmd.Transaction = tran;
            if (param != null)
            {
                foreach (SqlParameter p in param)
                    cmd.Parameters.Add(p);
            }
            a = cmd.ExecuteNonQuery();
            return a;
        }
        /// <summary>
        /// 执行SQL语句，返回执行语句后影响的行数
        /// </summary>
        public static int ExecuteNonQuery(List<string> sqlList, string connectionString)
        {
            int a = 0;
            using (SqlConnection conn = new System.Data.SqlClient.SqlConnection(connectionString))
            {
                /*声明sqltransaction*/
                SqlTransaction mytrans = null;
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                try
                {
                    conn.Open();
                    // All statements share one transaction, which commits only after the last one
                    // succeeds.
                    mytrans = conn.BeginTransaction();
                    cmd.Transaction = mytrans;

                    for (int i = 0; i < sqlList.Count; i++)
                    {
                        cmd.CommandText = sqlList[i];
                        // Counts are summed: statements affecting 2, 0 and 5 rows give 7, while
                        // one returning -1, such as DDL, lowers the total by one.
                        a = a + cmd.ExecuteNonQuery();
                    }
                    mytrans.Commit();
                }
                catch (DataException)
                {
                    // Only a DataException reaches this branch; a SqlException goes on to the
                    // finally block, whose Close rolls back the uncommitted transaction.
                    conn.Close();
                    mytrans.Rollback();
                }
                finally
                {
                    conn.Close();
                }
            }
            return a;
        }
        /// <summary>
        /// 执行SQL语句，返回执行语句后影响的行数
        /// </summary>
        public static int ExecuteNonQuery(List<string> sqlList, SqlTransaction tran)
        {
            int a = 0;
            // Runs under the caller's transaction without committing it; the summed count follows
            // the same rules as the overload above.
            SqlConnection conn = tran.Connection;
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = conn;
            if (conn.State != ConnectionState.Open)
                conn.Open();
            if (tran != null)
                cmd.Transaction = tran;
            for (int i = 0; i < sqlList.Count; i++)
            {
                cmd.CommandText = sqlList[i];
                a = a + cmd.ExecuteNonQuery();
            }
            return a;
        }
        #endregion
    }
}
