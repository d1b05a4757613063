/*
 * Keeps the admin login, its password and the server address that each derived account manager
 * uses to open its connections.
 */
namespace Allevik.FrameWorkCore.SqlClientEx.AccountManager
{
    public abstract class DbAccountManager
    {
        protected string _sysUser;
        protected string _ip;
        protected string _sysUserPwd;

        public DbAccountManager(string sysUser, string sysUserPwd, string ip)
        {
            _sysUser = sysUser;
            _sysUserPwd = sysUserPwd;
            _ip = ip;
        }
    }
}
