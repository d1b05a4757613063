using Allevik.FrameWorkCore.EFEx;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Allevik.FrameWorkCore.SqlClientEx.AccountManager
{
    /// <summary>
    /// Manages MySQL accounts by connecting to the mysql schema with the admin credentials.
    /// </summary>
    public class MySQLAccountManager : DbAccountManager, IAccountOperation
    {
        public MySQLAccountManager(string sysUser, string sysUserPwd, string ip) : base(sysUser, sysUserPwd, ip) { }

        public bool IsExsitDbAccount(string newAccountName)
        {
            using (DbConnection conn = new ConnectionManager().CreateConection(_ip, "mysql", _sysUser, _sysUserPwd, "MYSQL"))
            {
                return IsExsitDbAccount(newAccountName, conn);
            }
        }

        /// <summary>
        /// Runs on the given connection, so callers that already hold one avoid a second login.
        /// </summary>
        private bool IsExsitDbAccount(string newAccountName, DbConnection conn)
        {
            if (conn.State != ConnectionState.Open)
                conn.Open();

            using (DbCommand cmd = conn.CreateCommand())
            {
                // Uses user_view when the connected schema defines it, and otherwise reads the
                // user table directly.
                cmd.CommandText = "select count(information_schema.VIEWS.TABLE_SCHEMA) from information_schema.VIEWS where information_schema.VIEWS.TABLE_NAME='user_view' and (information_schema.VIEWS.TABLE_SCHEMA='" + conn.Database + "');";
                string res = cmd.ExecuteScalar().ToString();
                if (res == "1")
                {
                    /*mysql库中存在 用户视图*/
                    cmd.CommandText = "SELECT * FROM user_view WHERE USER=" + QuoteLiteral(newAccountName) + ";";
                    // HasRows means any matching row, whatever the host, counts as existing.
                    using (DbDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.HasRows)
                        {
                            /*已经存在*/
                            return true;
                        }
                        return false;
                    }
                }
                else
                {
                    cmd.CommandText = "SELECT * FROM user WHERE USER=" + QuoteLiteral(newAccountName) + ";";
                    using (DbDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.HasRows)
                        {
                            /*已经存在*/
                            return true;
                        }
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// 
        /// Mysql 5.0 版本中 创建用户  这里还有角色  但这个版本的mysql库没有存储角色的表 还没有玩到角色 暂不涉及
        ///                 创建用户   CREATE USER XXX IDENTIFIED BY 'XXXX';
        ///                            FLUSH PRIVILEGES;
        ///                 删除用户   DROP USER 'XX';
        ///                            FLUSH PRIVILEGES;
        ///                 查询用户   SELECT USER/User FROM USER;
        /// Mysql 5.7 版本中 查询用户改为  SELECT USER/User FROM MYSQL.USER;
        /// Mysql 8.0 版本中  直接使用用户名密码连接  SHOW DATABASES; 会报错而不显示数据库 应使用 show schemas(没找到 只能退出用户 自己进入 才可以 没办法查看 放弃)
        ///                 查询用户   需要连接到mysql数据库后才可以  SELECT user,host FROM USER WHERE USER ='xx';
        ///                                            查询所有用户    SELECT user,host FROM USER;
        ///                               
        /// </summary>
        public void CreateDbAccount(string newAccountName, string newAccountPwd)
        {
            using (DbConnection conn = new ConnectionManager().CreateConection(_ip, "mysql", _sysUser, _sysUserPwd, "MYSQL"))
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                using (DbCommand cmd = conn.CreateCommand())
                {
                    // Creating an account that already exists is skipped silently rather than
                    // raising an error.
                    if (!IsExsitDbAccount(newAccountName, conn))
                    {
                        /*不存在 则创建*/
                        cmd.CommandText = "CREATE USER " + QuoteLiteral(newAccountName) + " IDENTIFIED BY " + QuoteLiteral(newAccountPwd) + ";FLUSH PRIVILEGES;";
                        int tmpresult = cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// 方法未经测试  要测试的话配合  IsExsitDbAccount(string newAccountName) 
        /// </summary>
        public void DeleteDbAccount(string accountName)
        {
            using (DbConnection conn = new ConnectionManager().CreateConection(_ip, "mysql", _sysUser, _sysUserPwd, "MYSQL"))
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                using (DbCommand cmd = conn.CreateCommand())
                {
                    // Deleting an unknown account is a silent no-op.
                    if (IsExsitDbAccount(accountName, conn))
                    {
                        /*存在 则删除*/
                        cmd.CommandText = "DROP USER " + QuoteLiteral(accountName) + ";FLUSH PRIVILEGES;";
                        int i = cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// mysql 권한주기
        ///
        ///GRANT SELECT, UPDATE, DELETE, INSERT ON mydb.mytable TO ‘myuser’@‘localhost’ IDENTIFIED BY ‘mypass’;
        ///–특정 데이터베이스상에 특정테이블에 대한 권한을 가진 지정한 계정을 생성합니다.
        ///GRANT ALL PRIVILEGES ON *.* TO ‘username’ @‘localhost’ IDENTIFIED BY ‘password’ WITH GRANT OPTION;
        ///–특정 데이터베이스상에 모든 테이블을 다루는 권한을 가진 지정한 계정을 생성 합니다.
        ///GRANT SELECT, INSERT, DELETE ON 데이터베이스.테이블 TO ‘유저’@‘%’;
        ///—인터넷에서 연결 가능한 계정
        /// </summary>
        public void GivenRole(string accountName, List<string> databaseName, bool isWrite)
        {
            using (DbConnection conn = new ConnectionManager().CreateConection(_ip, "mysql", _sysUser, _sysUserPwd, "MYSQL"))
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                using (DbCommand cmd = conn.CreateCommand())
                {
                    // One GRANT per database. An empty list grants nothing, and a failure midway
                    // leaves the earlier grants in place.
                    foreach (var databaseitem in databaseName)
                    {
                        if (isWrite)
                        {
                            // Grants apply from any host ('%').
                            cmd.CommandText = "GRANT  SELECT, INSERT, UPDATE, DELETE, CREATE, DROP,  EXECUTE,  CREATE VIEW, SHOW VIEW  ON " + QuoteIdentifier(databaseitem) + ".* TO " + QuoteLiteral(accountName) + "@'%';FLUSH PRIVILEGES;";
                        }
                        else
                        {
                            cmd.CommandText = "GRANT SELECT  ON " + QuoteIdentifier(databaseitem) + ".* TO " + QuoteLiteral(accountName) + "@'%';FLUSH PRIVILEGES;";
                        }
                        int tmpresult = cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Escapes backslash first, then doubles quotes: O'Brien becomes 'O''Brien'. Null becomes
        /// ''.
        /// </summary>
        private static string QuoteLiteral(string value)
        {
            return "'" + (value ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''") + "'";
        }

        /// <summary>
        /// Doubles backticks: a`b becomes `a``b`.
        /// </summary>
        private static string QuoteIdentifier(string value)
        {
            return "`" + (value ?? string.Empty).Replace("`", "``") + "`";
        }
    }
}
