/*
 * Holds string identifiers as static readonly fields. Each value equals its field name except
 * SysID_AnalysisDB, whose value is "AnalysisDB". Being readonly rather than const, the values are
 * read at run time, not copied into callers.
 */
namespace Allevik.FrameWorkCore.ConstUtils
{
    public class CommonApp
    {
        public static readonly string PowerTMS5 = "PowerTMS5";
        public static readonly string LogManage = "LogManage";
        public static readonly string RoleManage = "RoleManage";
        public static readonly string MessageManage = "MessageManage";
        public static readonly string Support = "Support";
        public static readonly string TMS = "TMS";
        public static readonly string WMS = "WMS";
        public static readonly string Configration = "Configration";
        public static readonly string PostgreSQL = "PostgreSQL";
        public static readonly string SysID_AnalysisDB = "AnalysisDB";
    }
}
