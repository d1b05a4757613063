using System.Collections.Generic;

namespace Allevik.FrameWorkCore.SqlClientEx.AccountManager
{
    /// <summary>
    /// 账户操作接口
    /// </summary>
    public interface IAccountOperation
    {
        /// <summary>
        /// 是否存在指定账户
        /// </summary>
        bool IsExsitDbAccount(string newAccountName);
        /// <summary>
        /// 为数据里创建账户
        /// </summary>
        void CreateDbAccount(string newAccountName, string newAccountPwd);
        /// <summary>
        /// 从数据库中删除指定账户
        /// </summary>
        void DeleteDbAccount(string accountName);
        /// <summary>
        /// 为账户授予权限
        /// </summary>
        void GivenRole(string accountName, List<string> databaseName, bool isWrite);
    }
}
