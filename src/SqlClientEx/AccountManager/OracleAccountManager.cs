using Allevik.FrameWorkCore.EFEx;
using System.Collections.Generic;
using System.Data.Common;

namespace Allevik.FrameWorkCore.SqlClientEx.AccountManager
{
    /// <summary>
    /// Every operation on Oracle is a no-op, and the existence check always returns true.
    /// </summary>
    public class OracleAccountManager : DbAccountManager, IAccountOperation
    {
        public OracleAccountManager(string sysUser, string sysUserPwd, string ip) : base(sysUser, sysUserPwd, ip) { }

        public bool IsExsitDbAccount(string newAccountName)
        {
            return true;
        }
        /// <summary>
        /// Always true, matching the public overload.
        /// </summary>
        private bool IsExsitDbAccount(string newAccountName, DbConnection conn)
        {
            return true;
        }

        public void CreateDbAccount(string newAccountName, string newAccountPwd)
        {
        }

        public void DeleteDbAccount(string accountName)
        {

        }

        public void GivenRole(string accountName, List<string> databaseName, bool isWrite)
        {

        }
    }
}
