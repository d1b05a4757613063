/*
 * Loads a tenant's audit configuration from the SCMAuditService/GetAuditConfig remote call and
 * caches it in GlobalCache under a key built from tenant, database name and database address.
 * Lookups check the cache first and take a shared lock before calling the service with retries, so
 * concurrent misses on one key fetch once. Names in the result are lowercased before caching.
 * Failures are logged and cached as an empty list.
 */
using Allevik.FrameWorkCore.Audit.Model;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.Utility;
using System;
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.Audit
{
    public static class ToolTest
    {
        /// <summary>
        /// One lock is shared by every cache key, so a miss on any key holds up service calls for
        /// all the others.
        /// </summary>
        private static object lockObject = new object();

        /// <summary>
        /// Auditdata
        /// </summary>
        /// <param name="user">userInfo</param>
        /// <param name="dbName">master database name</param>
        /// <param name="dbIp">master database ip</param>
        /// <param name="pathBranch">branch taken while loading</param>
        /// <param name="sysId">system id sent as Host (Tool.GetAuditConfig passes the one found by FindSysIdByDb)</param>
        /// <returns></returns>
        public static List<AuditConfigResult> GetAuditConfigTest(DTO_LOGIN_USER_INFO user, string dbName, string dbIp, out int pathBranch, string sysId = "Configration")
        {
            // pathBranch reports the route taken: 0 for an early return, 1 after a cache hit, 2
            // when this call fetched and cached, and 3 when an exception was caught.
            pathBranch = 0;
            string key = string.Empty;
            if (user == null)
            {
                return new List<AuditConfigResult>();
            }
            try
            {
                if (string.IsNullOrEmpty(sysId))
                {
                    return new List<AuditConfigResult>();
                }
                // For sysId wms in any letter case, the database name is dropped and DbName is
                // cleared on each entry. All databases of one tenant and address then share the
                // key "T1..h1.AuditConfigResult" instead of "T1.erp.h1.AuditConfigResult".
                if (sysId.ToLower() == "wms" )
                {
                    dbName = string.Empty;
                }


                key = user.TTID + "." + dbName + "." + dbIp + ".AuditConfigResult";

                var result = GlobalCache.Get<List<AuditConfigResult>>(key);

                pathBranch = 1;

                if (result == null)
                {
                    var config = new AuditConfigArgs()
                    {
                        TtId = user.TTID,
                        Host = sysId,
                        DbName = dbName
                    };
                    lock (lockObject)
                    {
                        // Read again under the lock so that a thread which waited while another
                        // filled this key returns that list rather than calling the service again.
                        result = GlobalCache.Get<List<AuditConfigResult>>(key);

                        if (result == null)
                        {
                            Qt2Api qtApi = new Qt2Api(user);

                            result = ReTryTools.ReTry(qtApi.Call<AuditConfigArgs, List<AuditConfigResult>>, "SCMAuditService/GetAuditConfig", config, 6000, 3);

                            result?.ForEach(x =>
                            {

                                if (sysId.ToLower() == "wms")
                                {
                                    x.DbName = null;
                                }
                                else
                                {
                                    x.DbName = x.DbName?.ToLower();
                                }

                                x.FieldName = x.FieldName?.ToLower();
                                x.TableName = x.TableName?.ToLower();
                            });

                            // A null service result is cached as an empty list, but this call
                            // still returns the null it received.
                            GlobalCache.Set(key, result ?? new List<AuditConfigResult>());

                            pathBranch = 2;
                        }

                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                LogEx.LogError(ex);


                // The key is empty only if the exception came before it was built; otherwise an
                // empty list is cached, so later lookups with that key find it instead of null.
                if (!string.IsNullOrEmpty(key))
                {
                    GlobalCache.Set(key, new List<AuditConfigResult>());
                }

                pathBranch = 3;
                return new List<AuditConfigResult>();
            }



        }




    }
}
