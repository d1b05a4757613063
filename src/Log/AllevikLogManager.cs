/*
 * Reads log settings from the logConfiguration element of the framework config and builds one
 * LogConfig per log type. Each config's XML, plus a logger element that references its appenders,
 * is concatenated into one log4net document. That document is passed through a memory stream to
 * XmlConfigurator for the repository created at type load, and the loggers are then fetched by
 * name from that repository and cached. GetManager creates the instance on its first call, so
 * configuration happens once; GetLogger and GetLoggerConfig only read or extend what the
 * constructor built.
 */
using log4net;
using log4net.Config;
using log4net.Repository;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Configs = Allevik.FrameWorkCore;

namespace Allevik.FrameWorkCore.Log
{
    /// <summary>
    /// Process-wide singleton that builds one in-memory log4net XML configuration for the five log
    /// types and applies it to a single repository. Loggers and configs are keyed by the
    /// AllevikLogType enum name.
    /// </summary>
    internal class AllevikLogManager
    {
        /// <summary>
        /// Set once by GetManager on its first call.
        /// </summary>
        private static AllevikLogManager _instance;
        /// <summary>
        /// Logger cache keyed by enum name; it is concurrent because GetLogger may add entries on a
        /// miss from any thread.
        /// </summary>
        protected readonly ConcurrentDictionary<string, ILog> Loggers;
        /// <summary>
        /// Filled only in the constructor, with one entry per log type, and only read afterwards by
        /// GetLoggerConfig.
        /// </summary>
        protected readonly Dictionary<string, LogConfig> LoggerConfigs;

        /// <summary>
        /// Static buffer for the log4net XML being assembled; the constructor clears it first, so
        /// only the current document is applied.
        /// </summary>
        private static readonly StringBuilder Builder = new StringBuilder();
        /// <summary>
        /// Log4NetLogger模板
        /// </summary>
        private static string LogAppenderTemplate = "<logger name=\"{0}\">\r\n                <level value=\"{1}\"/>\r\n                {2}\r\n                </logger>";
        /// <summary>
        /// Builds one appender-ref element; the constructor joins one per appender name into the
        /// {2} slot of LogAppenderTemplate.
        /// </summary>
        private static string getAppenderRef(string appenderName)
        {
            return string.Format("<appender-ref ref=\"{0}\" />", appenderName);
        }
        /// <summary>
        /// Fills LogAppenderTemplate with the logger name, its level value and the concatenated
        /// appender-ref elements, in that order.
        /// </summary>
        private static string getRefLogger(string logname, string level, string appenderNames)
        {
            return string.Format(LogAppenderTemplate, logname
                , level, appenderNames);
        }
        private static readonly object locker = new object();
        /// <summary>
        /// The outer null check skips the lock once the instance exists. The inner check stops two
        /// threads that both saw null from each running the constructor and configuring the
        /// repository twice.
        /// </summary>
        public static AllevikLogManager GetManager()
        {
            if (_instance == null)
            {
                lock (locker)
                {
                    if (_instance == null)
                    {
                        _instance = new AllevikLogManager();
                    }
                }
            }
            return _instance;
        }
        /// <summary>
        /// A static initializer, so the repository exists before the constructor configures it;
        /// every logger here is fetched from it by name rather than from the default repository.
        /// </summary>
        private static ILoggerRepository grantRepository = LogManager.CreateRepository("GrantRepository");
        private AllevikLogManager()
        {
            Loggers = new ConcurrentDictionary<string, ILog>();
            LoggerConfigs = new Dictionary<string, LogConfig>();
            Builder.Clear();
            // These defaults apply when there is no logConfiguration element, when an attribute is
            // absent, or when reading throws.
            string BufferSize = "100";
            string Level = "INFO";
            string MaxBufferSize = "5000";
            string MaxThread = "10";
            string AppenderType = "AdoNetAppender";
            string DBType = string.Empty;
            string ConnectionString = string.Empty;
            string Match = string.Empty;
            bool writeDB = false;
            string filepath = "";
            bool DoubleWrite = false;
            try
            {
                XElement xml = Configs.AllevikFrameWorkCoreConfig.GetConfigXElement();
                if (xml != null && xml.Element("logConfiguration") != null)
                {
                    XElement logConfigElement = xml.Element("logConfiguration");
                    if (logConfigElement?.Attribute("Level") != null)
                    {
                        // The level is upper-cased before it goes into the logger XML; for
                        // example, "warn" becomes "WARN".
                        Level = logConfigElement.Attribute("Level")?.Value.ToUpper();
                    }
                    if (logConfigElement.Attribute("FilePath") != null && !string.IsNullOrEmpty(logConfigElement.Attribute("FilePath").Value)) filepath = logConfigElement.Attribute("FilePath").Value;
                    // Only the exact string "true" turns DoubleWrite on, whereas WriteDatabase is
                    // lower-cased first, so "True" works only for WriteDatabase.
                    if (logConfigElement.Attribute("DoubleWrite") != null && !string.IsNullOrEmpty(logConfigElement.Attribute("DoubleWrite").Value)) DoubleWrite = logConfigElement.Attribute("DoubleWrite").Value == "true";
                    // The database settings below are read only in this branch. Without it, DBType
                    // and ConnectionString stay empty and AppenderType stays "AdoNetAppender".
                    if (logConfigElement.Attribute("WriteDatabase") != null && logConfigElement.Attribute("WriteDatabase").Value.ToLower() == "true")
                    {
                        // Set before the optional AppenderType attribute, which can still override
                        // it.
                        AppenderType = "AllevikLog4NetAppender";
                        writeDB = true;
                        // DBType and ConnStr are read without null checks. If one is missing, the
                        // exception reaches the catch, writeDB and AppenderType keep their new
                        // values, and the later optional attributes keep their defaults.
                        DBType = logConfigElement.Attribute("DBType").Value.ToLower();
                        ConnectionString = logConfigElement.Attribute("ConnStr").Value;
                        if (logConfigElement.Attribute("MaxBufferSize") != null)
                            MaxBufferSize = logConfigElement.Attribute("MaxBufferSize").Value;
                        if (logConfigElement.Attribute("MaxThread") != null)
                            MaxThread = logConfigElement.Attribute("MaxThread").Value;
                        if (logConfigElement.Attribute("AppenderType") != null)
                            AppenderType = logConfigElement.Attribute("AppenderType").Value;
                        if (logConfigElement.Attribute("Match") != null)
                            Match = logConfigElement.Attribute("Match").Value;
                        if (logConfigElement.Attribute("BufferSize") != null)
                        {
                            BufferSize = logConfigElement.Attribute("BufferSize").Value;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The error goes to LogEx.LogErrorLocalFile and is not rethrown, so construction
                // carries on with whatever settings were read so far.
                LogEx.LogErrorLocalFile("AllevikLogManager.AllevikLogManager()", e);
            }
            Builder.Append("<log4net>");
            // A reused buffer for one logger's appender-ref elements; it is cleared after each
            // logger so references do not carry over to the next.
            StringBuilder multiAppend = new StringBuilder();
            // The Default logger follows the configured Level and uses "ERROR" as its
            // LevelEvaluator; Business, Request and WCF use "FATAL".
            LogConfig config1 = new LogConfig()
            {
                BufferSize = BufferSize,
                ConnectionString = ConnectionString,
                DbType = DBType,
                Level = Level,
                LogName = Enum.GetName(typeof(AllevikLogType), AllevikLogType.Default),
                TableName = "log_info",
                LevelEvaluator = "ERROR",
                WriteDatabase = writeDB,
                Match = Match,
                AppenderType = AppenderType,
                MaxBufferSize = MaxBufferSize,
                MaxThread = MaxThread,
                FilePath = filepath,
                DoubleWrite = DoubleWrite,
            };
            // Dictionary.Add throws on a duplicate key; each enum name is added exactly once here.
            LoggerConfigs.Add(Enum.GetName(typeof(AllevikLogType), AllevikLogType.Default), config1);
            // Each config adds its own XML from LogConfig.ToString, followed by a logger element
            // referencing every name in AppenderFullNames; the same order repeats for every log
            // type.
            Builder.Append(config1.ToString());
            config1.AppenderFullNames.ForEach(x => { multiAppend.Append(getAppenderRef(x)); });
            Builder.Append(getRefLogger(config1.LogName, config1.Level, multiAppend.ToString()));
            multiAppend.Clear();

            // Business and Request fix their level at "INFO" whatever Level was configured, while
            // Default and WCF follow it.
            LogConfig config2 = new LogConfig()
            {
                BufferSize = BufferSize,
                ConnectionString = ConnectionString,
                DbType = DBType,
                Level = "INFO",
                LogName = Enum.GetName(typeof(AllevikLogType), AllevikLogType.Business),
                TableName = "log_business",
                LevelEvaluator = "FATAL",
                WriteDatabase = writeDB,
                Match = Match,
                AppenderType = AppenderType,
                MaxBufferSize = MaxBufferSize,
                MaxThread = MaxThread,
                FilePath = filepath,
                DoubleWrite = DoubleWrite,
            };
            LoggerConfigs.Add(Enum.GetName(typeof(AllevikLogType), AllevikLogType.Business), config2);
            Builder.Append(config2.ToString());
            config2.AppenderFullNames.ForEach(x => { multiAppend.Append(getAppenderRef(x)); });
            Builder.Append(getRefLogger(config2.LogName, config2.Level, multiAppend.ToString()));
            multiAppend.Clear();

            LogConfig config3 = new LogConfig()
            {
                BufferSize = BufferSize,
                ConnectionString = ConnectionString,
                DbType = DBType,
                Level = "INFO",
                LogName = Enum.GetName(typeof(AllevikLogType), AllevikLogType.Request),
                TableName = "log_request",
                LevelEvaluator = "FATAL",
                WriteDatabase = writeDB,
                Match = Match,
                AppenderType = AppenderType,
                MaxBufferSize = MaxBufferSize,
                MaxThread = MaxThread,
                FilePath = filepath,
                DoubleWrite = DoubleWrite,
            };
            LoggerConfigs.Add(Enum.GetName(typeof(AllevikLogType), AllevikLogType.Request), config3);
            Builder.Append(config3.ToString());


            config3.AppenderFullNames.ForEach(x => { multiAppend.Append(getAppenderRef(x)); });
            Builder.Append(getRefLogger(config3.LogName, config3.Level, multiAppend.ToString()));
            multiAppend.Clear();

            LogConfig config4 = new LogConfig()
            {
                BufferSize = BufferSize,
                ConnectionString = ConnectionString,
                DbType = DBType,
                Level = Level,
                LogName = Enum.GetName(typeof(AllevikLogType), AllevikLogType.WCF),
                TableName = "log_wcf",
                LevelEvaluator = "FATAL",
                WriteDatabase = writeDB,
                Match = Match,
                AppenderType = AppenderType,
                MaxBufferSize = MaxBufferSize,
                MaxThread = MaxThread,
                FilePath = filepath,
                DoubleWrite = DoubleWrite,
            };
            LoggerConfigs.Add(Enum.GetName(typeof(AllevikLogType), AllevikLogType.WCF), config4);
            Builder.Append(config4.ToString());
            config4.AppenderFullNames.ForEach(x => { multiAppend.Append(getAppenderRef(x)); });
            Builder.Append(getRefLogger(config4.LogName, config4.Level, multiAppend.ToString()));
            multiAppend.Clear();

            // Localfile ignores the database settings: it has no connection string, WriteDatabase
            // and DoubleWrite are off, and it uses a log4net FileAppender with BufferSize "10".
            // Only FilePath is shared with the other configs.
            LogConfig config5 = new LogConfig()
            {
                BufferSize = "10",
                ConnectionString = "",
                DbType = "",
                Level = "INFO",
                LogName = System.Enum.GetName(typeof(AllevikLogType), AllevikLogType.Localfile),
                TableName = "logfile",
                WriteDatabase = false,
                AppenderType = "log4net.Appender.FileAppender",
                MaxBufferSize = "5000",
                MaxThread = "10",
                FilePath = filepath,
                DoubleWrite = false,
            };
            LoggerConfigs.Add(Enum.GetName(typeof(AllevikLogType), AllevikLogType.Localfile), config5);
            Builder.Append(config5.ToString());
            config5.AppenderFullNames.ForEach(x => { multiAppend.Append(getAppenderRef(x)); });
            Builder.Append(getRefLogger(config5.LogName, config5.Level, multiAppend.ToString()));
            multiAppend.Clear();

            Builder.Append("</log4net>");


            string LogContent = Builder.ToString();
            // Configure takes the repository and a stream, so the XML is UTF-8 encoded into a
            // MemoryStream that the using block disposes after reading.
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream(Encoding.UTF8.GetBytes(LogContent)))
            {
                XmlConfigurator.Configure(grantRepository, ms);
            }
            // Pre-fills the cache with the five configured loggers, which GetLogger would
            // otherwise create on first request.
            Loggers.GetOrAdd(Enum.GetName(typeof(AllevikLogType), AllevikLogType.Default), logName => LogManager.GetLogger(grantRepository.Name, logName));
            Loggers.GetOrAdd(Enum.GetName(typeof(AllevikLogType), AllevikLogType.Business), logName => LogManager.GetLogger(grantRepository.Name, logName));
            Loggers.GetOrAdd(Enum.GetName(typeof(AllevikLogType), AllevikLogType.Request), logName => LogManager.GetLogger(grantRepository.Name, logName));
            Loggers.GetOrAdd(Enum.GetName(typeof(AllevikLogType), AllevikLogType.WCF), logName => LogManager.GetLogger(grantRepository.Name, logName));
            Loggers.GetOrAdd(Enum.GetName(typeof(AllevikLogType), AllevikLogType.Localfile), logName => LogManager.GetLogger(grantRepository.Name, logName));
        }

        public ILog GetLogger(AllevikLogType logType)
        {
            // Enum names match the logger names written into the XML, so each configured type
            // resolves to its logger; on a miss, GetOrAdd fetches it from the same repository.
            return Loggers.GetOrAdd(Enum.GetName(typeof(AllevikLogType), logType), logName => LogManager.GetLogger(grantRepository.Name, logName));
        }

        public LogConfig GetLoggerConfig(AllevikLogType logType)
        {
            LogConfig config = null;
            // TryGetValue leaves config null when no entry exists for the name, so the caller gets
            // null instead of an exception.
            LoggerConfigs.TryGetValue(Enum.GetName(typeof(AllevikLogType), logType), out config);
            return config;
        }

        public virtual void Dispose()
        {
            // Only the logger cache is emptied; the repository configuration and LoggerConfigs
            // remain, and a later GetLogger re-adds loggers from the repository.
            Loggers.Clear();
        }
    }
}
