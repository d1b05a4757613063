/*
 * Checks LogEx and AllevikLog4NetAppender against a MySQL database and the txtLog text files. Each
 * logger writes to its own text file and table. The transaction id set for a call survives awaits
 * and thread-pool hops and is stored with each row. An unreachable database sends events to the
 * Localfile text log, and events from two loggers in one batch still reach their own tables. Tests
 * that read tables first run the repository's LogTables script, and the database counts are polled
 * with WaitFor because the rows land later.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.Tests.Cache;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Log
{
    /// <summary>
    /// The example config writes every log both to the text files and to MariaDB
    /// (DoubleWrite, WriteDatabase, DBType mysql); an insert that fails goes to the Localfile text log.
    /// </summary>
    public class LogTests
    {
        /// <summary>
        /// The text of every log file of one logger under the configured FilePath ("txtLog" in the bin folder).
        /// </summary>
        private static string LogText(string logger)
        {
            var root = Path.Combine(AppContext.BaseDirectory, "txtLog");
            if (!Directory.Exists(root)) return "";
            // Keeps only the files whose path has a segment (a folder or a file name) exactly
            // equal to the logger name, then joins their text. A longer name that merely contains
            // the logger name does not match.
            return string.Concat(Directory.GetFiles(root, "*", SearchOption.AllDirectories)
                .Where(f => f.Split(Path.DirectorySeparatorChar).Contains(logger))
                .Select(f =>
                {
                    // FileShare.ReadWrite lets the file be read while the logging side may still
                    // hold it open for writing.
                    using (var s = new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var r = new StreamReader(s))
                        return r.ReadToEnd();
                }));
        }

        [Fact]
        public async Task LogsGoToTextFilesAndDatabaseTablesWithTheCallsTransactionId()
        {
            CacheTestTool.Db(File.ReadAllText(CacheTestTool.RepoFile(Path.Combine("src", "Log", "LogTables.mysql.sql"))));
            // A fresh marker per run keeps rows and lines from earlier runs out of the counts.
            var m = "log-" + Guid.NewGuid().ToString("N");
            LogEx.InitTransactionId(true);
            var tid = LogEx.GetTransactionId();
            LogEx.LogInfo(m + "-info");
            await Task.Delay(10);
            Assert.Equal(tid, LogEx.GetTransactionId());
            // The debug call runs on a pool thread yet still lands in LOG_INFO with the same id,
            // as the count of 4 below requires.
            await Task.Run(() => LogEx.LogDebug(m + "-debug"));
            LogEx.LogWarning(m + "-warn");
            LogEx.LogError(m + "-error");
            LogEx.LogBusiness(m + "-biz");
            LogEx.LogRequest(m + "-req", "/log");
            LogEx.LogWCF(m + "-wcf");
            LogEx.FlushBuffers();

            // Seven is the four LOG_INFO rows for info, debug, warn and error, matched by the LIKE
            // pattern m, plus one row each in LOG_BUSINESS, LOG_REQUEST and LOG_WCF, matched
            // exactly by m0 and the id.
            Assert.True(CacheTestTool.WaitFor(() => CacheTestTool.DbScalar<int>("select (select count(*) from LOG_INFO where CONTENT like @m)"
                + " + (select count(*) from LOG_BUSINESS where CONTENT = concat(@m0, '-biz') and TRANSACTION_ID = @tid)"
                + " + (select count(*) from LOG_REQUEST where CONTENT = concat(@m0, '-req') and REQ_PATH = '/log' and TRANSACTION_ID = @tid)"
                + " + (select count(*) from LOG_WCF where CONTENT = concat(@m0, '-wcf') and TRANSACTION_ID = @tid)", new { tid, m0 = m, m = m + "%" }) == 7));
            Assert.Equal(4, CacheTestTool.DbScalar<int>("select count(*) from LOG_INFO where TRANSACTION_ID = @tid and CONTENT like @m", new { tid, m = m + "%" }));

            var text = LogText("Default");
            foreach (var s in new[] { "-info", "-debug", "-warn", "-error" }) Assert.Contains(m + s, text);
            Assert.Contains(tid, text);
            Assert.Contains(m + "-biz", LogText("Business"));
            Assert.Contains(m + "-req", LogText("Request"));
            Assert.Contains(m + "-wcf", LogText("WCF"));
            // Passing true gives a new id even though one is already set.
            LogEx.InitTransactionId(true);
            Assert.NotEqual(tid, LogEx.GetTransactionId());
        }

        [Fact]
        public void WithTheDatabaseDownLogsFallBackToTheTextFile()
        {
            var m = "fallback-" + Guid.NewGuid().ToString("N");
            // Nothing listens on port 1 of the loopback address, and the two-second connection
            // timeout makes the insert fail quickly.
            var appender = new AllevikLog4NetAppender
            {
                Name = "LogFallback", ConnectionType = "MySql.Data.MySqlClient.MySqlConnection, MySql.Data", BufferSize = 1,
                ConnectionString = "Server=127.0.0.1;Port=1;Database=allevik;Uid=allevik;Pwd=allevik;Connection Timeout=2"
            };
            appender.DoAppend(new log4net.Core.LoggingEvent(typeof(LogTests), null, "Default", log4net.Core.Level.Info, new LogEntity { Content = m }, null));
            // Polled, since the fallback line may appear after DoAppend returns.
            Assert.True(CacheTestTool.WaitFor(() => LogText("Localfile").Contains(m)));
        }

        [Fact]
        public void EventsOfTwoLoggersQueuedTogetherReachTheirOwnTables()
        {
            CacheTestTool.Db(File.ReadAllText(CacheTestTool.RepoFile(Path.Combine("src", "Log", "LogTables.mysql.sql"))));
            var m = "mixed-" + Guid.NewGuid().ToString("N");
            // With BufferSize 2, the Request and Default events travel in one batch. The expected
            // total of 2 (one LOG_REQUEST row and one LOG_INFO row) shows that the table is chosen
            // per event, not per batch.
            var appender = new AllevikLog4NetAppender
            {
                Name = "LogMixed", ConnectionType = "MySql.Data.MySqlClient.MySqlConnection, MySql.Data", BufferSize = 2,
                ConnectionString = "Server=127.0.0.1;Port=3306;Database=allevik;Uid=allevik;Pwd=allevik"
            };
            appender.DoAppend(new log4net.Core.LoggingEvent(typeof(LogTests), null, "Request", log4net.Core.Level.Info, new LogRequest { Content = m, ReqPath = "/mixed" }, null));
            appender.DoAppend(new log4net.Core.LoggingEvent(typeof(LogTests), null, "Default", log4net.Core.Level.Info, new LogEntity { Content = m }, null));
            Assert.True(CacheTestTool.WaitFor(() => CacheTestTool.DbScalar<int>("select (select count(*) from LOG_REQUEST where CONTENT = @m and REQ_PATH = '/mixed')"
                + " + (select count(*) from LOG_INFO where CONTENT = @m)", new { m }) == 2));
        }
    }
}
