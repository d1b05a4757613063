/*
 * Request arguments naming the tenant, host and database whose audit configuration is fetched.
 */
namespace Allevik.FrameWorkCore.Audit.Model
{
    /// <summary>
    /// Inner Model
    /// </summary>
    internal class AuditConfigArgs
    {
        public string TtId { get; set; }
        public string Host { get; set; }
        public string DbName { get; set; }

        public string TableNames { get; set; }
    }
}
