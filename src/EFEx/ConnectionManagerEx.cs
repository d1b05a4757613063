/*
 * Picks a database connection for the logged-in user. Both methods throw when no one is logged in,
 * and both build the connection through ConnectionManager. The warehouse lookup first uses a
 * warehouse stored in session. Failing that, it takes a default from the cached warehouse list, or
 * from the user's own list, which it caches into session on first use. When nothing usable is
 * found, it falls back to the configured connection named dbContextName. The pool lookup instead
 * takes connection details from the user's app entry whose SysID matches the server's SysId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Allevik.FrameWorkCore.UserSession;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.ExceptionEx;
using System.Data.Common;

namespace Allevik.FrameWorkCore.EFEx
{
    /// <summary>
    /// 数据链接管理类
    /// 扩展类
    /// </summary>
    public class ConnectionManagerEx
    {
        /// <summary>
        /// 获取连接数据库
        /// </summary>
        /// <param name="dbContextName"></param>
        /// <returns></returns>
        public static DbConnection GetWmsDbConnection(string dbContextName)
        {
            if (UserContext.IsLogin() == false)
            {
                throw new Exception("用户未登录，无法获取到数据库信息");
            }
            var loginUser = UserContext.GetLoginUser();
            var cache = CacheManager.GetCache();
            // When a warehouse is stored in session under "WmsWareHouses", its fields are passed
            // straight through without the empty-value checks applied below.
            var currentWareHouse = cache.Session.GetSession<DTO_WMS_WAREHOUSE_INFO>("WmsWareHouses");
            if (currentWareHouse != null)
            {
                return new ConnectionManager().CreateConection(currentWareHouse.WH_SERVER, currentWareHouse.WH_DATABASE, currentWareHouse.WH_DB_LOGIN_ID, currentWareHouse.WH_DB_LOGIN_PWD, currentWareHouse.WH_DATABASE_TYPE);
            }
            else
            {
                var listWmsWareHouses = cache.Session.GetSession<List<DTO_WMS_WAREHOUSE_INFO>>("ListWmsWareHouses");
                if (listWmsWareHouses == null)
                {
                    // If the user's list is null or empty, nothing is cached and control drops to
                    // the named-configuration fallback at the end.
                    if (loginUser.GetListWmsWareHouses() != null && loginUser.GetListWmsWareHouses().Count != 0)
                    {
                        // Caching the list makes later calls take the cached-list branch instead
                        // of reading the user's list again.
                        cache.Session.SetSession<List<DTO_WMS_WAREHOUSE_INFO>>("ListWmsWareHouses", loginUser.GetListWmsWareHouses());
                        // The default is the first entry whose IS_DEFAULT is exactly "Y",
                        // otherwise the first entry. For example, [A(N), B(Y)] gives B, while
                        // [A(N), B(N)] gives A.
                        var defaultWareHouse = loginUser.GetListWmsWareHouses().Find(w => w.IS_DEFAULT == "Y");
                        if (defaultWareHouse == null && loginUser.GetListWmsWareHouses().Count > 0)
                        {
                            defaultWareHouse = loginUser.GetListWmsWareHouses()[0];
                        }
                        if (defaultWareHouse != null)
                        {
                            // A missing server, database, login or password sends the call to the
                            // named configuration entry instead of building a partial connection.
                            // An empty WH_DATABASE_TYPE is still accepted and falls back to the
                            // DBType setting.
                            if (
                                string.IsNullOrEmpty(defaultWareHouse.WH_SERVER) ||
                                string.IsNullOrEmpty(defaultWareHouse.WH_DATABASE) ||
                                string.IsNullOrEmpty(defaultWareHouse.WH_DB_LOGIN_ID) ||
                                string.IsNullOrEmpty(defaultWareHouse.WH_DB_LOGIN_PWD))
                            {
                                return new ConnectionManager().CreateConection(dbContextName);
                            }
                            else
                            {
                                return new ConnectionManager().CreateConection(defaultWareHouse.WH_SERVER, defaultWareHouse.WH_DATABASE, defaultWareHouse.WH_DB_LOGIN_ID, defaultWareHouse.WH_DB_LOGIN_PWD, defaultWareHouse.WH_DATABASE_TYPE);
                            }
                        }
                    }
                }
                else
                {
                    // An empty cached list skips the selection and reaches the named-configuration
                    // fallback below.
                    if (listWmsWareHouses.Count > 0)
                    {
                        var defaultWareHouse = listWmsWareHouses.Find(w => w.IS_DEFAULT == "Y");
                        if (defaultWareHouse == null && listWmsWareHouses.Count > 0)
                        {
                            defaultWareHouse = listWmsWareHouses[0];
                        }
                        if (defaultWareHouse != null)
                        {
                            if (
                                                        string.IsNullOrEmpty(defaultWareHouse.WH_SERVER) ||
                            string.IsNullOrEmpty(defaultWareHouse.WH_DATABASE) ||
                            string.IsNullOrEmpty(defaultWareHouse.WH_DB_LOGIN_ID) ||
                            string.IsNullOrEmpty(defaultWareHouse.WH_DB_LOGIN_PWD))
                            {
                                return new ConnectionManager().CreateConection(dbContextName);
                            }
                            else
                            {
                                return new ConnectionManager().CreateConection(defaultWareHouse.WH_SERVER, defaultWareHouse.WH_DATABASE, defaultWareHouse.WH_DB_LOGIN_ID, defaultWareHouse.WH_DB_LOGIN_PWD, defaultWareHouse.WH_DATABASE_TYPE);
                            }
                        }
                    }
                }
                // Reached when the cached list is empty, or when the user's list was null or
                // empty.
                return new ConnectionManager().CreateConection(dbContextName);
            }
        }


        /// <summary>
        /// 连接池数据库
        /// </summary>
        /// <param name="dbContextName"></param>
        /// <returns></returns>
        public static DbConnection GetPoolDbConnection(string dbContextName)
        {
            if (UserContext.IsLogin() == false)
            {
                throw new Exception("用户未登录，无法获取到数据库信息");
            }
            var loginUser = UserContext.GetLoginUser();
            if (loginUser.ListApps != null)
            {
                // SysIDs are compared case-insensitively against ServerSetting.Current.SysId; if
                // no entry matches, a BusinessException is thrown.
                if (loginUser.ListApps.All(a => a.SysID.ToLower() != ServerSetting.Current.SysId.ToLower()))
                {
                    throw new BusinessException("Not found the database connection in user,Please contact us for your solution");
                }

                // The check above guarantees a match, so sysInfo is non-null. Its DBType goes to
                // the parts overload, so an empty value falls back to the DBType setting.
                var sysInfo = loginUser.ListApps.Find(a => a.SysID.ToLower() == ServerSetting.Current.SysId.ToLower());
                return new ConnectionManager().CreateConection(sysInfo.DBIP, sysInfo.DBName, sysInfo.DBUser, sysInfo.DBPwd, sysInfo.DBType);
            }
            else
            {
                var cache = CacheManager.GetCache();
                // A user with no app list always ends in this BusinessException.
                throw new BusinessException("Not found the database connection in cache,Please contact us for your solution");
            }
        }
    }
}
