/*
 * Buffers log4net events in an in-memory queue and writes them to database tables on background
 * threads, sending any event that cannot be stored to a local text log. Append enqueues each event
 * under lockRoot and drops the oldest event once the queue is full. It starts a watchdog thread
 * once, and starts a writer thread when enough events are queued or the Evaluator fires, provided
 * fewer than MaxThread writers are counted. Each writer takes the whole queue and opens one
 * connection. It sends MySQL events as multi-row INSERTs grouped by logger name and other
 * connection types as one parameterized INSERT per event. The watchdog starts a writer for
 * leftovers after 3 seconds without new events, and exits once the queue is empty; the queue, the
 * counters and the watchdog flag are changed only under lockRoot.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using MySqlConnector;
using Allevik.FrameWorkCore.EFEx;
using Allevik.FrameWorkCore.Utility;

namespace Allevik.FrameWorkCore.Log
{
    /// <summary>
    /// log4net 储存服务log日志
    /// </summary>
    public class AllevikLog4NetAppender : log4net.Appender.AppenderSkeleton
    {
        /// <summary>
        /// Restarted on every appended event; checkThread reads its elapsed time to see whether the
        /// appender has been quiet for more than 3 seconds.
        /// </summary>
        Stopwatch watch;
        /// <summary>
        /// Number of writer threads started and not yet finished. It is raised under lockRoot
        /// before threadWrite and lowered in doWrite's finally or in write's early return. Append
        /// compares it with MaxThread.
        /// </summary>
        int runingNum;
        /// <summary>
        /// Pending events in arrival order; read and changed only while holding lockRoot.
        /// </summary>
        Queue<log4net.Core.LoggingEvent> logQueue;
        /// <summary>
        /// Raw configured value; the BufferSize getter clamps it and stores the clamped result
        /// back.
        /// </summary>
        int _bufferSize;
        /// <summary>
        /// Holds the normalized name ("MYSQL", "MSSQL", "ORACLE") or, for any other input, the
        /// value exactly as configured.
        /// </summary>
        string _connectionType;
        int _maxThread;
        /// <summary>
        /// 当前缓存log的count
        /// </summary>
        public int LogQueueCount
        {
            // Returns -1 only when there is no queue; the constructor always creates one, so
            // normally this is the number of events waiting to be written.
            get
            {
                if (logQueue != null)
                {
                    return logQueue.Count;
                }
                else
                {
                    return -1;
                }
            }
        }
        /// <summary>
        /// 写入DB BufferSize (5- 5000)
        /// </summary>
        public int BufferSize
        {
            // Values below 1 become 5 and values above 5000 become 5000, while 1 to 4 are kept as
            // given. For example, 0 reads back as 5, 3 stays 3, and 9000 reads back as 5000.
            get
            {
                if (_bufferSize < 1) _bufferSize = 5;
                if (_bufferSize > 5000) _bufferSize = 5000;
                return _bufferSize;
            }
            set
            {
                _bufferSize = value;
            }
        }
        /// <summary>
        /// 缓存区最大数 超过清空 5000-50000
        /// </summary>
        public int MaxBufferSize { get { if (_maxBufferSize < 5000) _maxBufferSize = 5000; if (_maxBufferSize > 50000) _maxBufferSize = 50000; return _maxBufferSize; } set { _maxBufferSize = value; } }
        /// <summary>
        /// True while a watchdog thread is alive; Append sets it before starting one and
        /// checkThread clears it when it exits.
        /// </summary>
        bool runingCheck = false;
        /// <summary>
        /// Default cap of the queue; the MaxBufferSize getter clamps it into 5000..50000, so a
        /// configured 1000 reads as 5000 and 100000 as 50000.
        /// </summary>
        int _maxBufferSize = 20000;
        /// <summary>
        /// 连接类型
        /// </summary>
        public string ConnectionType
        {
            get { return _connectionType; }
            // Normalizes the configured provider text by case-insensitive substring tests. For
            // example, "MySqlConnector" becomes "MYSQL", "System.Data.SqlClient" becomes "MSSQL",
            // and anything containing "oracle" becomes "ORACLE" and switches the parameter prefix
            // to ":". Any other text is stored unchanged, and the Save* methods then find no
            // matching SQL and skip the insert.
            set
            {
                // Reset first so a value set earlier to Oracle does not leave the ":" prefix
                // behind for a later non-Oracle value.
                startChar = "@";
                if (value.ToLower().IndexOf("mysql") > -1) value = "MYSQL";
                if (value.ToLower().IndexOf("mssql") > -1 || value.ToLower().IndexOf("system.data.sqlclient") > -1) value = "MSSQL";
                if (value.ToLower().IndexOf("oracle") > -1)
                {
                    value = "ORACLE";
                    startChar = ":";
                }
                _connectionType = value;
            }
        }
        /// <summary>
        /// 连接字符串
        /// </summary>
        public string ConnectionString { get; set; }
        /// <summary>
        /// 忽略字符
        /// </summary>
        public string Match { get; set; }
        /// <summary>
        /// log写入DB的sql命令
        /// </summary>
        public string CommandText { get; set; }
        /// <summary>
        /// 触发器（配置的&lt;evaluator&gt;）：达到其级别的日志不等缓冲满，立即启动写入（同log4net缓冲型Appender）
        /// </summary>
        public log4net.Core.ITriggeringEventEvaluator Evaluator { get; set; }
        /// <summary>
        /// 最大写入线程数(5-200)
        /// </summary>
        public int MaxThread { get { if (_maxThread < 5) _maxThread = 5; if (_maxThread > 200) _maxThread = 200; return _maxThread; } set { _maxThread = value; } }

        string startChar = "@";
        /// <summary>
        /// Guards logQueue, runingNum and runingCheck, and serializes Append with the writer and
        /// watchdog threads.
        /// </summary>
        private object lockRoot = new object();

        /// <summary>
        /// Starts with an empty queue, no writers and no watchdog; threads are only created later
        /// by Append.
        /// </summary>
        public AllevikLog4NetAppender()
        {
            logQueue = new Queue<log4net.Core.LoggingEvent>();
            runingNum = 0;
            watch = new Stopwatch();
            runingCheck = false;
        }

        /// <summary>
        /// Called by log4net for each event. It only queues the event and possibly starts threads;
        /// the database work happens on the writer threads.
        /// </summary>
        protected override void Append(log4net.Core.LoggingEvent loggingEvent)
        {
            try
            {
                // Only Info-level events are filtered, and only when Match is set. The message
                // object is read as LogEntity, and its Content is tested against Match as a
                // regular expression; a match discards the event without writing it anywhere.
                if (loggingEvent.Level == log4net.Core.Level.Info && !string.IsNullOrEmpty(Match))
                {
                    LogEntity logEntity = loggingEvent.MessageObject as LogEntity;
                    if (System.Text.RegularExpressions.Regex.IsMatch(logEntity.Content, Match))
                    {
                        return;
                    }
                }
                // Keeps the event evicted from a full queue so it can go to the text log after the
                // lock is released, keeping file I/O out of the critical section.
                log4net.Core.LoggingEvent logtemp = null;
                lock (lockRoot)
                {

                    // Example: with MaxBufferSize 5000 and 5000 events queued, the oldest is
                    // dequeued before the new one is added, so the queue stays at 5000 and the
                    // evicted event is never inserted into the database.
                    if (logQueue.Count >= MaxBufferSize)
                    {
                        logtemp = logQueue.Dequeue();//如果已达最大值 直接移除开始的 且不会写入数据库
                    }
                    logQueue.Enqueue(loggingEvent);
                    // Marks the time of the latest arrival; the watchdog only flushes after 3
                    // seconds without a call here.
                    watch.Restart();
                    // Starts the watchdog on the first event, or on the first event after the
                    // watchdog has exited; runingCheck is set inside the lock so only one is
                    // started.
                    if (!runingCheck)
                    {
                        runingCheck = true;
                        threadCheck();
                    }
                    // When MaxThread writers are already counted, no writer is started here. The
                    // event stays queued until a later Append or the watchdog starts one.
                    if (runingNum < MaxThread)
                    {
                        // With BufferSize 5, the fifth queued event starts a writer. An event that
                        // the configured Evaluator reports as triggering starts one at once, even
                        // if it is the only event queued.
                        if (logQueue.Count >= BufferSize || (Evaluator != null && Evaluator.IsTriggeringEvent(loggingEvent)))
                        {
                            // Counted before the thread starts and while still locked, so a
                            // concurrent Append already sees the new writer when comparing with
                            // MaxThread.
                            runingNum++;
                            threadWrite();
                        }
                    }
                    
                }
                if (logtemp != null) writeTextLog(logtemp);
            }
            catch (Exception ex)
            {
                // Any exception here, including a Match filter applied to a message that is not a
                // LogEntity, is logged locally and the event itself goes to the text log.
                LogEx.LogErrorLocalFile(nameof(AllevikLog4NetAppender) + ".Append", ex);
                writeTextLog(loggingEvent);
            }
        }
        /// <summary>
        /// Background thread, so the watchdog does not keep the process alive at shutdown.
        /// </summary>
        void threadCheck()
        {
            Thread t = new Thread(checkThread);
            t.IsBackground = true;
            t.Name = nameof(AllevikLog4NetAppender) + ".Check";
            t.Start();
        }
        /// <summary>
        /// Polls every 2 seconds. Because the stopwatch is restarted by each Append, a flush
        /// happens only after more than 3000 ms of silence. Example: last event at 0 s, polled at
        /// about 2 s (too early) and 4 s (starts a writer). It keeps starting writers on later
        /// polls while the queue stays non-empty.
        /// </summary>
        void checkThread()
        {
            while (true)
            {
                if (watch.ElapsedMilliseconds > 3000)
                {
                    bool bCreate = false;
                    lock (lockRoot)
                    {
                        // Clearing runingCheck under the same lock that Append uses guarantees
                        // that either this thread sees a newly queued event, or Append sees the
                        // flag cleared and starts a new watchdog.
                        if (logQueue.Count < 1)
                        {
                            runingCheck = false;
                            return;
                        }
                        else
                        {
                            // This path starts a writer without comparing runingNum with
                            // MaxThread.
                            runingNum++;
                            bCreate = true;
                        }
                    }
                    // The thread is started after leaving the lock; the counter was already raised
                    // inside it.
                    if (bCreate) threadWrite();
                }
                System.Threading.Thread.Sleep(2000);
            }
        }
        /// <summary>
        /// Background writer thread. The caller must have raised runingNum first, because write or
        /// doWrite lowers it once when done.
        /// </summary>
        void threadWrite()
        {
            Thread t = new Thread(write);
            t.IsBackground = true;
            t.Name = nameof(AllevikLog4NetAppender)  + ".Write";
            t.Start();
        }

        /// <summary>
        /// The 10 ms pause lets events appended right after the trigger join the same snapshot.
        /// </summary>
        void write()
        {
            Thread.Sleep(10);
            log4net.Core.LoggingEvent[] logs = null;
            try
            {
                lock (lockRoot)
                {

                    // Another writer may already have drained the queue. This early return skips
                    // doWrite, so the runingNum incremented by the caller is decremented here.
                    if (logQueue.Count < 1) { runingNum--; return; }
                    // Takes every queued event in arrival order and empties the queue in one
                    // locked step, so each event is handed to exactly one writer.
                    logs = logQueue.ToArray();
                    logQueue.Clear();
                }
                if (logs != null && logs.Length > 0)
                {
                    doWrite(logs);
                }
            }
            catch (Exception ex)
            {
                // doWrite catches its own errors, so this mainly logs failures around taking the
                // snapshot.
                LogEx.LogErrorLocalFile(nameof(AllevikLog4NetAppender) + ".write.Error", ex);
            }
        }

        /// <summary>
        /// Writes one snapshot over a single connection created by ConnectionManager from
        /// ConnectionString and ConnectionType. A failed event, or a failed MySQL batch, goes to
        /// the text log individually. If opening or using the connection throws, every event in the
        /// snapshot is written to the text log.
        /// </summary>
        void doWrite(log4net.Core.LoggingEvent[] logs)
        {
            try
            {
                //连接数据库 并插入日志   如果失败 写入txt
                using (DbConnection conn = new ConnectionManager().CreateConection(ConnectionString, ConnectionType))
                {
                    conn.Open();
                    // Compared with the normalized name produced by the ConnectionType setter;
                    // every other type takes the row-by-row path.
                    if (ConnectionType != "MYSQL")
                    {
                        for (int i = 0; i < logs.Length; i++)
                        {
                            // Save returns false both on its own caught exceptions and when the
                            // insert affected no rows.
                            if (!Save(logs[i], conn))
                            {
                                writeTextLog(logs[i]);
                            }
                            // Pauses for 1 ms between single-row inserts.
                            System.Threading.Thread.Sleep(1);
                        }
                    }
                    else
                    {
                        // Collects consecutive events that share a logger name, because
                        // MySqlInsertBatchValues picks the target table from the first event of
                        // the list.
                        List<log4net.Core.LoggingEvent> logEventLst = new List<log4net.Core.LoggingEvent>();
                        for (int i = 0; i < logs.Length; i++)
                        {
                            logEventLst.Add(logs[i]);
                            // Flushes every 50 events, before the logger name changes and once
                            // more at the last element, so 120 queued events of one logger go out
                            // as batches of 50, 50 and 20. The list is cleared after each flush
                            // whether or not it succeeded.
                            if (logEventLst.Count == 50 || i == logs.Length - 1 || logs[i + 1].LoggerName != logs[i].LoggerName)
                            {
                                // On a failed batch, every event in that batch is written to the
                                // text log; other batches are not affected.
                                if (!MySqlInsertBatchValues(logEventLst, conn))
                                {
                                    writeTextLog(logEventLst);
                                }
                                logEventLst.Clear();
                                System.Threading.Thread.Sleep(1);

                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogEx.LogErrorLocalFile(nameof(AllevikLog4NetAppender) + ".doWrite", ex);
                for (int i = 0; i < logs.Length; i++)
                {
                    writeTextLog(logs[i]);
                }
            }
            finally
            {
                // Runs once per doWrite whatever happened, releasing this writer's slot. The value
                // is floored at 0 so the count never goes negative.
                lock (lockRoot)
                {
                    runingNum--;
                    runingNum = runingNum < 0 ? 0 : runingNum;
                }
            }
        }
        /// <summary>
        /// Routes by logger name: "Request", "WCF" and "Business" go to their own tables, and any
        /// other name is treated as a LogEntity for LOG_INFO. It copies the log4net level's
        /// DisplayName into the message before saving. Any exception, such as a message of another
        /// type, is logged and turned into false so the caller writes the text log.
        /// </summary>
        protected virtual bool Save(log4net.Core.LoggingEvent logs, DbConnection conn)
        {
            try
            {
                switch (logs.LoggerName)
                {
                    case "Request":
                        LogRequest logRequest = logs.MessageObject as LogRequest;
                        logRequest.LogLevel = logs.Level.DisplayName;
                        return SaveRequestLog(logRequest, conn);

                    case "WCF":
                        LogWCF logWCF = logs.MessageObject as LogWCF;
                        logWCF.LogLevel = logs.Level.DisplayName;
                        return SaveWCFLog(logWCF, conn);

                    case "Business":
                        LogBusiness logBusiness = logs.MessageObject as LogBusiness;
                        logBusiness.LogLevel = logs.Level.DisplayName;
                        return SaveBusinessLog(logBusiness, conn);

                    default:
                        LogEntity entity = logs.MessageObject as LogEntity;
                        entity.LogLevel = logs.Level.DisplayName;
                        return SaveLog(entity, conn);
                }

            }
            catch (Exception ex)
            {
                LogEx.LogErrorLocalFile(nameof(AllevikLog4NetAppender) + ".Save", ex);

                return false;
            }
        }
        /// <summary>
        /// Chooses the LOG_INFO insert for the normalized connection type. The three dialects
        /// differ only in identifier quoting (none, square brackets, double quotes) and placeholder
        /// prefix ("@" or ":"). The parameter names below use startChar so they match the
        /// placeholders.
        /// </summary>
        private bool SaveLog(LogEntity entity, DbConnection conn)
        {
            string cmdt = "";
            switch (ConnectionType)
            {
                case "MYSQL":
                                            cmdt = @"INSERT INTO LOG_INFO (
TRANSACTION_ID,
LOG_LEVEL,
HOST_NAME,
HOST_IP,
CONTENT,
USER_ID,
TTID,
CREATED_DATE,
APP_NAMESPACE) VALUES (
@in_TransactionId,
@in_LogLevel,
@in_HostName,
@in_HostIp,
@in_Content,
@in_UserId,
@in_Ttid,
@in_CreatedDate,
@in_AppNamespace)";
                    break;
                case "MSSQL":
                        cmdt = @"INSERT INTO [LOG_INFO] (
[TRANSACTION_ID],
[LOG_LEVEL],
[HOST_NAME],
[HOST_IP],
[CONTENT],
[USER_ID],
[TTID],
[CREATED_DATE],
[APP_NAMESPACE]) VALUES (
@in_TransactionId,
@in_LogLevel,
@in_HostName,
@in_HostIp,
@in_Content,
@in_UserId,
@in_Ttid,
@in_CreatedDate,
@in_AppNamespace)";
                    break;
                case "ORACLE":
                        cmdt = @"INSERT INTO LOG_INFO (
""TRANSACTION_ID"",
""LOG_LEVEL"",
""HOST_NAME"",
""HOST_IP"",
""CONTENT"",
""USER_ID"",
""TTID"",
""CREATED_DATE"",
""APP_NAMESPACE"") VALUES (
:in_TransactionId,
:in_LogLevel,
:in_HostName,
:in_HostIp,
:in_Content,
:in_UserId,
:in_Ttid,
:in_CreatedDate,
:in_AppNamespace)";
                    break;
            }
            // An unrecognized connection type leaves the command empty, and the event is reported
            // as saved although nothing was inserted.
            if (string.IsNullOrEmpty(cmdt)) return true;
            using (DbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = cmdt;
                cmd.CommandType = CommandType.Text;
                DbParameter[] dbpm = new DbParameter[9];

                dbpm[0] = cmd.CreateParameter();
                dbpm[0].ParameterName = startChar + "in_TransactionId";
                dbpm[0].Value = entity.TransactionId;

                dbpm[1] = cmd.CreateParameter();
                dbpm[1].ParameterName = startChar + "in_LogLevel";
                dbpm[1].Value = entity.LogLevel;

                dbpm[2] = cmd.CreateParameter();
                dbpm[2].ParameterName = startChar + "in_HostName";
                dbpm[2].Value = entity.HostName;

                dbpm[3] = cmd.CreateParameter();
                dbpm[3].ParameterName = startChar + "in_HostIp";
                dbpm[3].Value = entity.HostIp;

                dbpm[4] = cmd.CreateParameter();
                dbpm[4].ParameterName = startChar + "in_Content";
                dbpm[4].Value = entity.Content;

                dbpm[5] = cmd.CreateParameter();
                dbpm[5].ParameterName = startChar + "in_UserId";
                dbpm[5].Value = entity.UserId;

                dbpm[6] = cmd.CreateParameter();
                dbpm[6].ParameterName = startChar + "in_Ttid";
                dbpm[6].Value = entity.Ttid;

                // For Oracle, the creation date is bound as a Devart OracleParameter typed
                // TimeStampLTZ instead of a generic parameter; the lower-cased comparison matches
                // the normalized "ORACLE".
                if (ConnectionType.ToLower() == "oracle") dbpm[7] = new Devart.Data.Oracle.OracleParameter(startChar + "in_CreatedDate", Devart.Data.Oracle.OracleDbType.TimeStampLTZ, entity.CreatedDate, ParameterDirection.Input);
                else
                {
                    dbpm[7] = cmd.CreateParameter();
                    dbpm[7].ParameterName = startChar + "in_CreatedDate";
                    dbpm[7].Value = entity.CreatedDate;
                }

                dbpm[8] = cmd.CreateParameter();
                dbpm[8].ParameterName = startChar + "in_AppNamespace";
                dbpm[8].Value = entity.AppNamespace;

                cmd.Parameters.AddRange(dbpm);

                int count = cmd.ExecuteNonQuery();
                // Parameters are detached before the command is disposed; success means at least
                // one affected row.
                cmd.Parameters.Clear();
                return count > 0;
            }
        }
        /// <summary>
        /// Same pattern for LOG_REQUEST with 12 columns. Request-only fields are ServiceId,
        /// ClientIp and ReqPath, and an empty or null ClientIp is stored as a database NULL.
        /// </summary>
        private bool SaveRequestLog(LogRequest entity, DbConnection conn)
        {
            string cmdt = "";
            switch (ConnectionType)
            {
                case "MYSQL":
                                            cmdt = @"INSERT INTO LOG_REQUEST (
TRANSACTION_ID,
LOG_LEVEL,
HOST_NAME,
HOST_IP,
SERVICE_ID,
CLIENT_IP,
REQ_PATH,
CONTENT,
USER_ID,
TTID,
CREATED_DATE,
APP_NAMESPACE) VALUES (
@in_TransactionId,
@in_LogLevel,
@in_HostName,
@in_HostIp,
@in_ServiceId,
@in_ClientIp,
@in_ReqPath,
@in_Content,
@in_UserId,
@in_Ttid,
@in_CreatedDate,
@in_AppNamespace)";
                    break;
                case "MSSQL":
                        cmdt = @"INSERT INTO LOG_REQUEST (
[TRANSACTION_ID],
[LOG_LEVEL],
[HOST_NAME],
[HOST_IP],
[SERVICE_ID],
[CLIENT_IP],
[REQ_PATH],
[CONTENT],
[USER_ID],
[TTID],
[CREATED_DATE],
[APP_NAMESPACE]) VALUES (
@in_TransactionId,
@in_LogLevel,
@in_HostName,
@in_HostIp,
@in_ServiceId,
@in_ClientIp,
@in_ReqPath,
@in_Content,
@in_UserId,
@in_Ttid,
@in_CreatedDate,
@in_AppNamespace)";
                    break;
                case "ORACLE":
                        cmdt = @"INSERT INTO LOG_REQUEST (
""TRANSACTION_ID"",
""LOG_LEVEL"",
""HOST_NAME"",
""HOST_IP"",
""SERVICE_ID"",
""CLIENT_IP"",
""REQ_PATH"",
""CONTENT"",
""USER_ID"",
""TTID"",
""CREATED_DATE"",
""APP_NAMESPACE"") VALUES (
:in_TransactionId,
:in_LogLevel,
:in_HostName,
:in_HostIp,
:in_ServiceId,
:in_ClientIp,
:in_ReqPath,
:in_Content,
:in_UserId,
:in_Ttid,
:in_CreatedDate,
:in_AppNamespace)";
                    break;
            }
            if (string.IsNullOrEmpty(cmdt)) return true;
            using (DbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = cmdt;
                cmd.CommandType = CommandType.Text;
                DbParameter[] dbpm = new DbParameter[12];

                dbpm[0] = cmd.CreateParameter();
                dbpm[0].ParameterName = startChar + "in_TransactionId";
                dbpm[0].Value = entity.TransactionId;

                dbpm[1] = cmd.CreateParameter();
                dbpm[1].ParameterName = startChar + "in_LogLevel";
                dbpm[1].Value = entity.LogLevel;

                dbpm[2] = cmd.CreateParameter();
                dbpm[2].ParameterName = startChar + "in_HostName";
                dbpm[2].Value = entity.HostName;

                dbpm[3] = cmd.CreateParameter();
                dbpm[3].ParameterName = startChar + "in_HostIp";
                dbpm[3].Value = entity.HostIp;

                dbpm[4] = cmd.CreateParameter();
                dbpm[4].ParameterName = startChar + "in_ServiceId";
                dbpm[4].Value = entity.ServiceId;

                dbpm[5] = cmd.CreateParameter();
                dbpm[5].ParameterName = startChar + "in_ClientIp";
                // Empty and null ClientIp both become DBNull, so the column never receives an
                // empty string from this path.
                if (string.IsNullOrEmpty(entity.ClientIp)) dbpm[5].Value = DBNull.Value;
                else dbpm[5].Value = entity.ClientIp;

                dbpm[6] = cmd.CreateParameter();
                dbpm[6].ParameterName = startChar + "in_ReqPath";
                dbpm[6].Value = entity.ReqPath;

                dbpm[7] = cmd.CreateParameter();
                dbpm[7].ParameterName = startChar + "in_Content";
                dbpm[7].Value = entity.Content;

                dbpm[8] = cmd.CreateParameter();
                dbpm[8].ParameterName = startChar + "in_UserId";
                dbpm[8].Value = entity.UserId;

                dbpm[9] = cmd.CreateParameter();
                dbpm[9].ParameterName = startChar + "in_Ttid";
                dbpm[9].Value = entity.Ttid;

                if (ConnectionType.ToLower() == "oracle") dbpm[10] = new Devart.Data.Oracle.OracleParameter(startChar + "in_CreatedDate", Devart.Data.Oracle.OracleDbType.TimeStampLTZ, entity.CreatedDate, ParameterDirection.Input);
                else
                {
                    dbpm[10] = cmd.CreateParameter();
                    dbpm[10].ParameterName = startChar + "in_CreatedDate";
                    dbpm[10].Value = entity.CreatedDate;
                }

                dbpm[11] = cmd.CreateParameter();
                dbpm[11].ParameterName = startChar + "in_AppNamespace";
                dbpm[11].Value = entity.AppNamespace;

                cmd.Parameters.AddRange(dbpm);

                int count = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                return count > 0;
            }

        }
        /// <summary>
        /// Same pattern for LOG_WCF with 10 columns; it adds ClientIp, which is stored as NULL when
        /// empty, but has no service or path columns.
        /// </summary>
        private bool SaveWCFLog(LogWCF entity, DbConnection conn)
        {
            string cmdt = "";
            switch (ConnectionType)
            {
                case "MYSQL":
                                            cmdt = @"INSERT INTO LOG_WCF (
TRANSACTION_ID,
LOG_LEVEL,
HOST_NAME,
HOST_IP,
CLIENT_IP,
CONTENT,
USER_ID,
TTID,
CREATED_DATE,
APP_NAMESPACE) VALUES (
@in_TransactionId,
@in_LogLevel,
@in_HostName,
@in_HostIp,
@in_ClientIp,
@in_Content,
@in_UserId,
@in_Ttid,
@in_CreatedDate,
@in_AppNamespace)";
                    break;
                case "MSSQL":
                                            cmdt = @"INSERT INTO LOG_WCF (
[TRANSACTION_ID],
[LOG_LEVEL],
[HOST_NAME],
[HOST_IP],
[CLIENT_IP],
[CONTENT],
[USER_ID],
[TTID],
[CREATED_DATE],
[APP_NAMESPACE]) VALUES (
@in_TransactionId,
@in_LogLevel,
@in_HostName,
@in_HostIp,
@in_ClientIp,
@in_Content,
@in_UserId,
@in_Ttid,
@in_CreatedDate,
@in_AppNamespace)";
                    break;
                case "ORACLE":
                                            cmdt = @"INSERT INTO LOG_WCF (
""TRANSACTION_ID"",
""LOG_LEVEL"",
""HOST_NAME"",
""HOST_IP"",
""CLIENT_IP"",
""CONTENT"",
""USER_ID"",
""TTID"",
""CREATED_DATE"",
""APP_NAMESPACE"") VALUES (
:in_TransactionId,
:in_LogLevel,
:in_HostName,
:in_HostIp,
:in_ClientIp,
:in_Content,
:in_UserId,
:in_Ttid,
:in_CreatedDate,
:in_AppNamespace)";
                    break;
            }
            if (string.IsNullOrEmpty(cmdt)) return true;
            using (DbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = cmdt;
                cmd.CommandType = CommandType.Text;
                DbParameter[] dbpm = new DbParameter[10];

                dbpm[0] = cmd.CreateParameter();
                dbpm[0].ParameterName = startChar + "in_TransactionId";
                dbpm[0].Value = entity.TransactionId;

                dbpm[1] = cmd.CreateParameter();
                dbpm[1].ParameterName = startChar + "in_LogLevel";
                dbpm[1].Value = entity.LogLevel;

                dbpm[2] = cmd.CreateParameter();
                dbpm[2].ParameterName = startChar + "in_HostName";
                dbpm[2].Value = entity.HostName;

                dbpm[3] = cmd.CreateParameter();
                dbpm[3].ParameterName = startChar + "in_HostIp";
                dbpm[3].Value = entity.HostIp;

                dbpm[4] = cmd.CreateParameter();
                dbpm[4].ParameterName = startChar + "in_ClientIp";
                if (string.IsNullOrEmpty(entity.ClientIp)) dbpm[4].Value = DBNull.Value;
                else dbpm[4].Value = entity.ClientIp;

                dbpm[5] = cmd.CreateParameter();
                dbpm[5].ParameterName = startChar + "in_Content";
                dbpm[5].Value = entity.Content;

                dbpm[6] = cmd.CreateParameter();
                dbpm[6].ParameterName = startChar + "in_UserId";
                dbpm[6].Value = entity.UserId;

                dbpm[7] = cmd.CreateParameter();
                dbpm[7].ParameterName = startChar + "in_Ttid";
                dbpm[7].Value = entity.Ttid;

                if (ConnectionType.ToLower() == "oracle") dbpm[8] = new Devart.Data.Oracle.OracleParameter(startChar + "in_CreatedDate", Devart.Data.Oracle.OracleDbType.TimeStampLTZ, entity.CreatedDate, ParameterDirection.Input);
                else
                {
                    dbpm[8] = cmd.CreateParameter();
                    dbpm[8].ParameterName = startChar + "in_CreatedDate";
                    dbpm[8].Value = entity.CreatedDate;
                }

                dbpm[9] = cmd.CreateParameter();
                dbpm[9].ParameterName = startChar + "in_AppNamespace";
                dbpm[9].Value = entity.AppNamespace;

                cmd.Parameters.AddRange(dbpm);

                int count = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                return count > 0;
            }
        }
        /// <summary>
        /// Same pattern for LOG_BUSINESS with 7 columns, including GroupTitle. It has no level or
        /// host columns, so the LogLevel set by Save is not stored here.
        /// </summary>
        private bool SaveBusinessLog(LogBusiness entity, DbConnection conn)
        {
            string cmdt = "";
            switch (ConnectionType)
            {
                case "MYSQL":
                                            cmdt = @"INSERT INTO LOG_BUSINESS (
TRANSACTION_ID,
CONTENT,
GROUP_TITLE,
USER_ID,
TTID,
CREATED_DATE,
APP_NAMESPACE) VALUES (
@in_TransactionId,
@in_Content,
@in_GroupTitle,
@in_UserId,
@in_Ttid,
@in_CreatedDate,
@in_AppNamespace)";
                    break;
                case "MSSQL":
                                            cmdt = @"INSERT INTO LOG_BUSINESS (
[TRANSACTION_ID],
[CONTENT],
[GROUP_TITLE],
[USER_ID],
[TTID],
[CREATED_DATE],
[APP_NAMESPACE]) VALUES (
@in_TransactionId,
@in_Content,
@in_GroupTitle,
@in_UserId,
@in_Ttid,
@in_CreatedDate,
@in_AppNamespace)";
                    break;
                case "ORACLE":
                                            cmdt = @"INSERT INTO LOG_BUSINESS (
""TRANSACTION_ID"",
""CONTENT"",
""GROUP_TITLE"",
""USER_ID"",
""TTID"",
""CREATED_DATE"",
""APP_NAMESPACE"") VALUES (
:in_TransactionId,
:in_Content,
:in_GroupTitle,
:in_UserId,
:in_Ttid,
:in_CreatedDate,
:in_AppNamespace)";
                    break;
            }
            if (string.IsNullOrEmpty(cmdt)) return true;
            using (DbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = cmdt;
                cmd.CommandType = CommandType.Text;
                DbParameter[] dbpm = new DbParameter[7];

                dbpm[0] = cmd.CreateParameter();
                dbpm[0].ParameterName = startChar + "in_TransactionId";
                dbpm[0].Value = entity.TransactionId;

                dbpm[1] = cmd.CreateParameter();
                dbpm[1].ParameterName = startChar + "in_Content";
                dbpm[1].Value = entity.Content;

                dbpm[2] = cmd.CreateParameter();
                dbpm[2].ParameterName = startChar + "in_GroupTitle";
                dbpm[2].Value = entity.GroupTitle;

                dbpm[3] = cmd.CreateParameter();
                dbpm[3].ParameterName = startChar + "in_UserId";
                dbpm[3].Value = entity.UserId;

                dbpm[4] = cmd.CreateParameter();
                dbpm[4].ParameterName = startChar + "in_Ttid";
                dbpm[4].Value = entity.Ttid;

                if (ConnectionType.ToLower() == "oracle") dbpm[5] = new Devart.Data.Oracle.OracleParameter(startChar + "in_CreatedDate", Devart.Data.Oracle.OracleDbType.TimeStampLTZ, entity.CreatedDate, ParameterDirection.Input);
                else
                {
                    dbpm[5] = cmd.CreateParameter();
                    dbpm[5].ParameterName = startChar + "in_CreatedDate";
                    dbpm[5].Value = entity.CreatedDate;
                }

                dbpm[6] = cmd.CreateParameter();
                dbpm[6].ParameterName = startChar + "in_AppNamespace";
                dbpm[6].Value = entity.AppNamespace;

                cmd.Parameters.AddRange(dbpm);

                int count = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                return count > 0;
            }
        }
        /// <summary>
        /// MySQL 批量写入log
        /// </summary>
        protected bool MySqlInsertBatchValues(List<log4net.Core.LoggingEvent> events, DbConnection conn)
        {
            if (events == null || events.Count == 0)
                return true;
            List<string> sqlValueArray = new List<string>();

            string cmdt = "";

            using (DbCommand cmd = conn.CreateCommand())
            {
                int row = 0;
                switch (events[0].LoggerName)
                {
                    case "Request":
                        cmdt = "INSERT INTO LOG_REQUEST (`TRANSACTION_ID`,`LOG_LEVEL`,`HOST_NAME`,`HOST_IP`,`SERVICE_ID`,`CLIENT_IP`,`REQ_PATH`,`CONTENT`,`USER_ID`,`TTID`,`CREATED_DATE`,`APP_NAMESPACE`) VALUES ";
                        // A message that is not of the expected type throws while rows are built,
                        // outside the try below, so the exception reaches doWrite's catch.
                        foreach (log4net.Core.LoggingEvent logs in events)
                        {
                            LogRequest logRequest = logs.MessageObject as LogRequest;
                            logRequest.LogLevel = logs.Level.DisplayName;
                            sqlValueArray.Add(AddBatchRow(cmd, row++,
                                logRequest.TransactionId,
                                logRequest.LogLevel,
                                logRequest.HostName,
                                logRequest.HostIp,
                                logRequest.ServiceId,
                                string.IsNullOrEmpty(logRequest.ClientIp) ? null : logRequest.ClientIp,
                                logRequest.ReqPath,
                                logRequest.Content,
                                logRequest.UserId,
                                logRequest.Ttid,
                                logRequest.CreatedDate,
                                logRequest.AppNamespace));
                        }
                        break;

                    case "WCF":
                        cmdt = "INSERT INTO LOG_WCF (`TRANSACTION_ID`,`LOG_LEVEL`,`HOST_NAME`,`HOST_IP`,`CLIENT_IP`,`CONTENT`,`USER_ID`,`TTID`,`CREATED_DATE`,`APP_NAMESPACE`) VALUES ";
                        foreach (log4net.Core.LoggingEvent logs in events)
                        {
                            LogWCF logWCF = logs.MessageObject as LogWCF;
                            logWCF.LogLevel = logs.Level.DisplayName;
                            sqlValueArray.Add(AddBatchRow(cmd, row++,
                                logWCF.TransactionId,
                                logWCF.LogLevel,
                                logWCF.HostName,
                                logWCF.HostIp,
                                string.IsNullOrEmpty(logWCF.ClientIp) ? null : logWCF.ClientIp,
                                logWCF.Content,
                                logWCF.UserId,
                                logWCF.Ttid,
                                logWCF.CreatedDate,
                                logWCF.AppNamespace));
                        }
                        break;

                    case "Business":
                        cmdt = "INSERT INTO LOG_BUSINESS (`TRANSACTION_ID`,`CONTENT`,`GROUP_TITLE`,`USER_ID`,`TTID`,`CREATED_DATE`,`APP_NAMESPACE`) VALUES ";
                        foreach (log4net.Core.LoggingEvent logs in events)
                        {
                            LogBusiness logBusiness = logs.MessageObject as LogBusiness;
                            logBusiness.LogLevel = logs.Level.DisplayName;
                            sqlValueArray.Add(AddBatchRow(cmd, row++,
                                logBusiness.TransactionId,
                                logBusiness.Content,
                                logBusiness.GroupTitle,
                                logBusiness.UserId,
                                logBusiness.Ttid,
                                logBusiness.CreatedDate,
                                logBusiness.AppNamespace));
                        }
                        break;

                    default:
                        cmdt = "INSERT INTO LOG_INFO (`TRANSACTION_ID`,`LOG_LEVEL`,`HOST_NAME`,`HOST_IP`,`CONTENT`,`USER_ID`,`TTID`,`CREATED_DATE`,`APP_NAMESPACE`) VALUES ";
                        foreach (log4net.Core.LoggingEvent logs in events)
                        {
                            LogEntity entity = logs.MessageObject as LogEntity;
                            entity.LogLevel = logs.Level.DisplayName;
                            sqlValueArray.Add(AddBatchRow(cmd, row++,
                                entity.TransactionId,
                                entity.LogLevel,
                                entity.HostName,
                                entity.HostIp,
                                entity.Content,
                                entity.UserId,
                                entity.Ttid,
                                entity.CreatedDate,
                                entity.AppNamespace));
                        }
                        break;

                }
                try
                {
                    // Column list and joined tuples form one statement, so the whole batch is
                    // inserted or fails as one command.
                    cmd.CommandText = cmdt + String.Join(",", sqlValueArray);
                    cmd.CommandType = CommandType.Text;

                    int count = cmd.ExecuteNonQuery();
                    // True when at least one row was affected; a database error is logged and
                    // reported as false so doWrite writes the batch to the text log.
                    return count > 0;
                }
                catch (Exception ex)
                {
                    LogEx.LogErrorLocalFile(nameof(AllevikLog4NetAppender) + ".MySqlInsertBatchValues", ex);
                    return false;
                }
            }
        }

        private static string AddBatchRow(DbCommand cmd, int row, params object[] values)
        {
            string[] names = new string[values.Length];
            for (int j = 0; j < values.Length; j++)
            {
                DbParameter p = cmd.CreateParameter();
                p.ParameterName = "@p" + row + "_" + j;
                p.Value = values[j] ?? DBNull.Value;
                cmd.Parameters.Add(p);
                names[j] = p.ParameterName;
            }
            return "(" + string.Join(",", names) + ")";
        }

        /// <summary>
        /// Fallback for one event. It writes the level, the timestamp with five fractional digits
        /// after a colon, ServiceEnvironment.EnvironmentInfo, the message object's ToString() and
        /// the rendered message, followed by a dashed separator line, through
        /// LogEx.LogErrorLocalFile.
        /// </summary>
        private void writeTextLog(log4net.Core.LoggingEvent log)
        {
            LogEntity entity = log.MessageObject as LogEntity;
            var value = string.Format(@"[{0}]
[Time]:{1}
{2}
LogEntity:{3}
[Message]:{4}
--------------------------------------------------------------------------

",
                log.Level,
                log.TimeStamp.ToString("yyyy-MM-dd HH:mm:ss:fffff"),
                ServiceEnvironment.EnvironmentInfo,
                entity.ToString(),
                log.RenderedMessage
                );
            LogEx.LogErrorLocalFile(value);
        }
        /// <summary>
        /// Same text layout as the single-event overload, written once per event, in list order.
        /// </summary>
        private void writeTextLog(List<log4net.Core.LoggingEvent> logs)
        {
            foreach (log4net.Core.LoggingEvent log in logs)
            {
                LogEntity entity = log.MessageObject as LogEntity;
                var value = string.Format(@"[{0}]
[Time]:{1}
{2}
LogEntity:{3}
[Message]:{4}
--------------------------------------------------------------------------

",
                    log.Level,
                    log.TimeStamp.ToString("yyyy-MM-dd HH:mm:ss:fffff"),
                    ServiceEnvironment.EnvironmentInfo,
                    entity.ToString(),
                    log.RenderedMessage
                    );
                LogEx.LogErrorLocalFile(value);
            }
        }
    }

    /// <summary>
    /// log4net 储存服务log日志(mongodb)
    /// </summary>
    public class AllevikLog4NetMongodbAppender : AllevikLog4NetAppender
    {
        /// <summary>
        /// Forwards to the base Save unchanged, so this appender uses the same connection types,
        /// tables and text-log fallback as its base.
        /// </summary>
        protected override bool Save(log4net.Core.LoggingEvent logs, DbConnection conn)
        {
            return base.Save(logs, conn);
        }
    }
}
