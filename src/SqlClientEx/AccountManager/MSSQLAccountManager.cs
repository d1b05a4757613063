using Allevik.FrameWorkCore.EFEx;
using System.Collections.Generic;
using System.Data.Common;

namespace Allevik.FrameWorkCore.SqlClientEx.AccountManager
{
    /// <summary>
    /// Every operation on SQL Server is a no-op, and the existence check always returns true.
    /// </summary>
    public class MSSQLAccountManager : DbAccountManager, IAccountOperation
    {
        public MSSQLAccountManager(string sysUser, string sysUserPwd, string ip) : base(sysUser, sysUserPwd, ip) { }

        /// <summary>
        /// Always true, so callers cannot use this to detect a missing account.
        /// </summary>
        public bool IsExsitDbAccount(string newAccountName)
        {
            return true;
        }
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
