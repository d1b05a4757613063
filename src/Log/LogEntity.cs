/*
 * Defines log record types that render themselves in two ways: a comma-joined line from ToString
 * and a parenthesised tuple of single-quoted values from ToSqlValues, for use in a SQL VALUES
 * list. LogRequest, LogWCF and LogBusiness add fields and override both methods, each with its own
 * field order. Each tuple must therefore match the column order of the table it is inserted into.
 * Text values pass through SqlText first.
 */
using System;

namespace Allevik.FrameWorkCore.Log
{
    public class LogEntity
    {
        public string TransactionId { get; set; }

        public string LogLevel { get; set; }

        public string HostName { get; set; }

        public string HostIp { get; set; }

        public string Content { get; set; }

        public string UserId { get; set; }

        public string Ttid { get; set; }

        public DateTime CreatedDate { get; set; }

        public string AppNamespace { get; set; }

        /// <summary>
        /// Fields are joined without any quoting, so a comma inside Content shifts every later
        /// field.
        /// </summary>
        public override string ToString()
        {
            return TransactionId + "," + LogLevel + "," + HostName + "," + HostIp + "," + Content + "," + UserId + "," + Ttid + "," + CreatedDate.ToString() + "," + AppNamespace;
        }

        /// <summary>
        /// The logLevel argument is written in place of the LogLevel property. CreatedDate is
        /// formatted to microseconds and does not pass through SqlText.
        /// </summary>
        public virtual string ToSqlValues(string logLevel)
        {
            return "('" + SqlText(TransactionId) + "','" + SqlText(logLevel) + "','" + SqlText(HostName) + "','" + SqlText(HostIp) + "','" + SqlText(Content) + "','" + SqlText(UserId) + "','" + SqlText(Ttid) + "','" + CreatedDate.ToString("yyyy-MM-dd HH:mm:ss.ffffff") + "','" + SqlText(AppNamespace) + "')";
        }

        /// <summary>
        /// Null or empty becomes ""; otherwise every single quote and backslash is dropped, so it's
        /// C:\tmp becomes its C:tmp.
        /// </summary>
        protected static string SqlText(string value)
        {
            return string.IsNullOrEmpty(value) ? "" : value.Replace("'", "").Replace("\\", "");
        }
    }

    public class LogRequest : LogEntity
    {
        public string ClientIp { get; set; }

        public string ReqPath { get; set; }

        public int ServiceId { get; set; }

        /// <summary>
        /// AppNamespace comes before CreatedDate here, the reverse of the order in ToSqlValues.
        /// </summary>
        public override string ToString()
        {
            return TransactionId + "," + LogLevel + "," + HostName + "," + HostIp + "," + ServiceId.ToString() + "," + ClientIp + "," + ReqPath + "," + Content + "," + UserId + "," + Ttid + "," + AppNamespace + "," + CreatedDate.ToString();
        }

        /// <summary>
        /// Writes twelve values, with ServiceId as quoted text in the fifth position.
        /// </summary>
        public override string ToSqlValues(string logLevel)
        {
            return string.Format("('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}','{9}','{10}','{11}')", SqlText(TransactionId), SqlText(logLevel), SqlText(HostName), SqlText(HostIp), ServiceId, SqlText(ClientIp), SqlText(ReqPath), SqlText(Content), SqlText(UserId), SqlText(Ttid), CreatedDate.ToString("yyyy-MM-dd HH:mm:ss.ffffff"), SqlText(AppNamespace));
        }
    }

    public class LogWCF : LogEntity
    {
        public string ClientIp { get; set; }

        public override string ToString()
        {
            return TransactionId + "," + LogLevel + "," + HostName + "," + HostIp + "," + ClientIp + "," + Content + "," + UserId + "," + Ttid + "," + AppNamespace + "," + CreatedDate.ToString();
        }

        public override string ToSqlValues(string logLevel)
        {
            return "('" + SqlText(TransactionId) + "','" + SqlText(logLevel) + "','" + SqlText(HostName) + "','" + SqlText(HostIp) + "','" + SqlText(ClientIp) + "','" + SqlText(Content) + "','" + SqlText(UserId) + "','" + SqlText(Ttid) + "','" + CreatedDate.ToString("yyyy-MM-dd HH:mm:ss.ffffff") + "','" + SqlText(AppNamespace) + "')";
        }
    }

    public class LogBusiness : LogEntity
    {
        public string GroupTitle { get; set; }

        public override string ToString()
        {
            return TransactionId + "," + Content + "," + GroupTitle + "," + UserId + "," + Ttid + "," + AppNamespace + "," + CreatedDate.ToString();
        }

        /// <summary>
        /// The logLevel argument is ignored and no level or host values are written, which leaves
        /// seven values.
        /// </summary>
        public override string ToSqlValues(string logLevel)
        {
            return "('" + SqlText(TransactionId) + "','" + SqlText(Content) + "','" + SqlText(GroupTitle) + "','" + SqlText(UserId) + "','" + SqlText(Ttid) + "','" + CreatedDate.ToString("yyyy-MM-dd HH:mm:ss.ffffff") + "','" + SqlText(AppNamespace) + "')";
        }
    }
}
