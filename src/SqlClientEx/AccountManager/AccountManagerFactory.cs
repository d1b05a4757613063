/*
 * Maps a database type to the matching account manager, built from the admin credentials and
 * server; a type without a case raises a BusinessException instead of returning null.
 */
using Allevik.FrameWorkCore.EFEx;
using Allevik.FrameWorkCore.ExceptionEx;

namespace Allevik.FrameWorkCore.SqlClientEx.AccountManager
{
    public class AccountManagerFactory
    {
        public IAccountOperation GetAccountManager(string ip, string user, string pwd, DataBaseType dbType)
        {
            switch (dbType)
            {
                case DataBaseType.MySQL:
                    // The constructors take user, password, then server, unlike this method's
                    // order.
                    return new MySQLAccountManager(user, pwd, ip);
                case DataBaseType.SqlServer:
                    return new MSSQLAccountManager(user, pwd, ip);
                case DataBaseType.Oracle:
                    return new OracleAccountManager(user, pwd, ip);
                default:
                    throw new BusinessException("无法创建 IAccountOperation");
            }
        }
    }
}
