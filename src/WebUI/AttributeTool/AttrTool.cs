/*
 * Looks up the maximum string length of a model property from Entity Framework Core metadata.
 * GetStringLengthFromAttribute reads ValidateModelAttribute, or else OraModelAttribute, from the
 * model type to get an entity type and a DbContext type. It creates that context and asks
 * GetMaxLengthEx. GetMaxLengthEx memoizes results in a static dictionary shared by all callers
 * under one lock, and GetMaxLength does the metadata lookup itself. -1 means no length was found.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Allevik.FrameWorkCore.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Allevik.FrameWorkCore.WebUI.AttributeTool
{
    /// <summary>
    /// attribute工具
    /// </summary>
    public class AttrTool
    {
        /// <summary>
        /// Process-wide memo keyed by entity full name plus property name; -1 results are stored
        /// too, so a miss is not looked up again.
        /// </summary>
        private static Dictionary<string, int> cacheMaxLength = new Dictionary<string, int>();

        /// <summary>
        /// The lock guards reads and adds to cacheMaxLength.
        /// </summary>
        private static object lockObj = new object();

        public static int GetStringLengthFromAttribute(Type notuse, PropertyInfo proterty, Type model)
        {
            int result = -1;
            ValidateModelAttribute a = ReflectionTool.GetCustomAttributeEx<ValidateModelAttribute>(model);

            if (a != null)
            {
                Type oraModel = a.OraModel;
                Type dbContext = a.DbContext;

                // Activator.CreateInstance needs a public parameterless constructor on the context
                // type, and the context is disposed right after this one lookup.
                using (DbContext dbEF = Activator.CreateInstance(dbContext) as DbContext)
                {
                    result = GetMaxLengthEx(dbEF, proterty.Name, oraModel);
                }
            }

            // The OraModelAttribute path runs both when ValidateModelAttribute is absent and when
            // it gave -1.
            if (result == -1)
            {
                // 如果有ValidateModelAttribute就使用ValidateModelAttribute的相关属性，没有再看OraModelAttribute
                OraModelAttribute b = ReflectionTool.GetCustomAttributeEx<OraModelAttribute>(model);
                if (b != null)
                {
                    Type oraModel = b.OraModel;
                    Type dbContext = b.DbContext;

                    using (DbContext dbEF = Activator.CreateInstance(dbContext) as DbContext)
                    {
                        result = GetMaxLengthEx(dbEF, proterty.Name, oraModel);
                    }
                }
            }
            return result;
        }

        public static int GetMaxLengthEx(DbContext dbContext, string propertyName, Type entType)
        {
            // Plain concatenation, e.g. entity Shop.Order and property Name give the key
            // Shop.OrderName.
            string key = entType.FullName + propertyName;
            lock (lockObj)
            {
                if (cacheMaxLength.ContainsKey(key))
                {
                    return cacheMaxLength[key];
                }
            }
            // The lookup runs outside the lock so a slow model build does not block other callers;
            // two threads may compute the same key, and the recheck below keeps Add from throwing
            // on a duplicate.
            int result = GetMaxLength(dbContext, propertyName, entType);

            lock (lockObj)
            {
                if (!cacheMaxLength.ContainsKey(key))
                {
                    cacheMaxLength.Add(key, result);
                }
            }
            return result;
        }

        public static int GetMaxLength(DbContext dbContext, string propertyName, Type entType)
        {
            if (dbContext == null || entType == null)
            {
                return -1;
            }

            IEntityType entityType = dbContext.Model.FindEntityType(entType);
            if (entityType == null)
            {
                return -1;
            }

            IProperty column = entityType.FindProperty(propertyName);
            int? result = column?.GetMaxLength();

            return result.HasValue ? result.Value : -1;
        }
    }
}
