/*
 * Describes dependency-cache configuration: a connection name, its table names, and each table's
 * change id.
 */
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.Cache
{
    public class SqlDepencyConfig
    {
        public string ConnectionName { get; set; }
        public List<string> Tables { get; set; }
        public List<TableVersion> TableVersions { get; set; }

        public SqlDepencyConfig()
        {
        }

    }

    public class TableVersion
    {
        public string tableName { get; set; }
        public int changeId { get; set; }
    }
}
