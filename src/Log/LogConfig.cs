/*
 * Builds log4net appender XML for one logger from the settings held in the properties. ToString
 * decides which appenders to emit from DoubleWrite and WriteDatabase. It fills the matching string
 * templates through chained Replace calls and records each emitted appender name in
 * AppenderFullNames, so that list is only current after ToString has run. The file path is checked
 * against the disk and, when usable, gets a module folder taken from the entry assembly; that
 * module name is a static shared by all instances. The database branch picks a connection type
 * from DbType and one of two appender templates from AppenderType.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Allevik.FrameWorkCore.Log
{
    public class LogConfig
    {
        /// <summary>
        /// Relative fallback folder; getFileConfig applies the same fallback itself when FilePath
        /// is empty or its root is missing.
        /// </summary>
        private string _filePath = "txtLog" + System.IO.Path.DirectorySeparatorChar;
        private string _level = "INFO";
        /// <summary>
        /// Kept as text because it is substituted verbatim into the bufferSize element of the
        /// database templates.
        /// </summary>
        private string _bufferSize = "10";
        private string _appenderType;
        private string _levelEvaluator = "ERROR";//级别阈值，小于此级别的日志将抛弃（记录日志数据库时较为有用）
        /// <summary>
        /// Static, so the entry assembly name is shared by every LogConfig in the process once
        /// found; while it is still empty, getFileConfig tries again on each call.
        /// </summary>
        private static string _moduleName = "";
        private static object lockObject = new object();

        public string Prefix { get; set; }
        public string LogName { get; set; }

        public List<string> AppenderFullNames { get; set; }
        public bool DoubleWrite { get; set; }
        public string TableName { get; set; }
        public string DbType { get; set; }
        public string ConnectionString { get; set; }
        public bool WriteDatabase { get; set; }
        public string LevelEvaluator { get { return _levelEvaluator; } set { _levelEvaluator = value; } }

        public string FilePath
        {
            get
            {
                return _filePath;
            }
            set
            {
                _filePath = value;
            }
        }

        public string BufferSize
        {
            get
            {
                return _bufferSize;
            }
            set
            {
                _bufferSize = value;
            }
        }

        public string Level
        {
            get
            {
                return _level;
            }
            set
            {
                _level = value;
            }
        }

        public string AppenderType
        {
            get
            {
                return _appenderType;
            }
            set
            {
                _appenderType = value;
            }
        }

        public string MaxBufferSize { get; set; }

        public string MaxThread { get; set; }

        public string Match { get; set; }

        /// <summary>
        /// Rolls by both date and size: log4net builds each file name from DatePattern, giving a
        /// per-day folder and a per-day .log file, and keeps up to 10 backups of at most 1024KB
        /// each.
        /// </summary>
        private string FileAppenderTemplate = @"
            <appender name=""{LogName}_FileAppender"" type=""log4net.Appender.RollingFileAppender"">
                <param name=""File"" value=""{FilePath}""/>
                <param name=""AppendToFile"" value=""true""/>
                <param name=""MaxSizeRollBackups"" value=""10""/>
                <param name=""MaximumFileSize"" value=""1024KB""/>
                <param name=""StaticLogFileName"" value=""false""/>
                <param name=""DatePattern"" value=""yyyyMMdd/yyyy-MM-dd'.log'""/>
                <param name=""RollingStyle"" value=""Composite""/>
                <layout type=""log4net.Layout.PatternLayout"">
                    <param name=""ConversionPattern"" value=""[%level]:%d%n[Message]:%m%n[Exception]:%exception%n""/>
                </layout>
            </appender>";

        /// <summary>
        /// getDbConfig fills these placeholders and always writes commandText as an empty value.
        /// </summary>
        private string AdoNetAppenderTemplate = @"
            <appender name=""{LogName}_AdoNetAppender"" type=""log4net.Appender.AdoNetAppender"">  
                <bufferSize value=""{BufferSize}"" />  
                <evaluator type=""log4net.Core.LevelEvaluator"">
                   <threshold value=""{LevelEvaluator}"" />
                </evaluator>
                <connectionType value=""{ConnectionType}"" />  
                <connectionString value=""{ConnectionString}"" />  
                <commandText value='{CommandText}' />  
            </appender>";

        private string AllevikLog4NetAppenderTemplate = @"
            <appender name=""{LogName}_AllevikLog4NetAppender"" type=""Allevik.FrameWorkCore.Log.AllevikLog4NetAppender"">  
                <BufferSize value=""{BufferSize}"" />
                <MaxBufferSize value=""{MaxBufferSize}"" />  
                <MaxThread value=""{MaxThread}"" />
                <evaluator type=""log4net.Core.LevelEvaluator"">
                   <threshold value=""{LevelEvaluator}"" />
                </evaluator>
                <connectionType value=""{ConnectionType}"" />  
                <connectionString value=""{ConnectionString}"" />  
                <commandText value='{CommandText}' />
                <Match value='{Match}' />  
            </appender>";

        /// <summary>
        /// Rebuilds AppenderFullNames on every call and returns the concatenated appender elements,
        /// with no enclosing root element. With DoubleWrite the file appender comes first and the
        /// database appender second, and WriteDatabase is not consulted; otherwise exactly one
        /// appender is produced.
        /// </summary>
        public override string ToString()
        {
            AppenderFullNames = new List<string>();
            string config = string.Empty;
            string appendName = string.Empty;
            if (DoubleWrite)
            {
                config = getFileConfig(out appendName);
                AppenderFullNames.Add(appendName);
                config += getDbConfig(out appendName);
                AppenderFullNames.Add(appendName);
            }
            else
            {
                if (WriteDatabase)
                {
                    config = getDbConfig(out appendName);
                    AppenderFullNames.Add(appendName);
                }
                else
                {
                    config = getFileConfig(out appendName);
                    AppenderFullNames.Add(appendName);
                }
            }
            return config;
        }

        /// <summary>
        /// Returns the database appender XML and hands its name back through append. Property
        /// values are inserted as they are, so a null property removes its placeholder and leaves,
        /// for example, an empty connectionString value.
        /// </summary>
        private string getDbConfig(out string append)
        {
            string config = string.Empty;
            string appendName = string.Empty;
            string connType = string.Empty;
            string tableName = string.Empty;

            // The match is exact and lowercase; any other DbType, including null, leaves
            // connectionType empty.
            switch (DbType)
            {
                case "mysql":
                    connType = "MySql.Data.MySqlClient.MySqlConnection, MySql.Data";
                    break;
                case "mssql":
                    connType = "System.Data.SqlClient.SqlConnection, System.Data,Version=1.0.3300.0, Culture=neutral,PublicKeyToken=b77a5c561934e089";
                    break;
                case "oracle":
                    connType = "Oracle.ManagedDataAccess.Client.OracleConnection, Oracle.ManagedDataAccess, Version=4.121.2.0, Culture=neutral, PublicKeyToken=89b483f429c47342";
                    break;
            }

            // Case-insensitive substring test, so an AppenderType such as
            // "My.AllevikLog4NetAppender, Lib" selects the custom template with its MaxBufferSize,
            // MaxThread and Match values. Anything else, including null, gets the standard
            // AdoNetAppender.
            if (!string.IsNullOrEmpty(AppenderType) && AppenderType.ToLower().IndexOf("AllevikLog4NetAppender".ToLower()) > -1)
            {
                appendName = LogName + "_AllevikLog4NetAppender";
                config = AllevikLog4NetAppenderTemplate
                    .Replace("{LogName}", LogName)
                    .Replace("{AppenderName}", appendName)
                    .Replace("{ConnectionType}", connType)
                    .Replace("{ConnectionString}", ConnectionString)
                    .Replace("{CommandText}", "")
                    .Replace("{Level}", Level)
                    .Replace("{LevelEvaluator}", LevelEvaluator)
                    .Replace("{MaxBufferSize}", MaxBufferSize)
                    .Replace("{MaxThread}", MaxThread)
                    .Replace("{BufferSize}", BufferSize)
                    .Replace("{Match}", Match);
            }
            else
            {
                appendName = LogName + "_AdoNetAppender";
                config = AdoNetAppenderTemplate
                    .Replace("{LogName}", LogName)
                    .Replace("{AppenderName}", appendName)
                    .Replace("{ConnectionType}", connType)
                    .Replace("{ConnectionString}", ConnectionString)
                    .Replace("{CommandText}", "")
                    .Replace("{Level}", Level)
                    .Replace("{LevelEvaluator}", LevelEvaluator)
                    .Replace("{BufferSize}", BufferSize);
            }

            // For the Oracle managed client, every "@" in the finished XML is turned into ":", the
            // connection string included.
            if (connType.Contains("ManagedDataAccess"))
            {
                config = config.Replace("@", ":");
            }

            append = appendName;

            return config;
        }

        /// <summary>
        /// Returns the rolling-file appender XML and its name. Example on Windows: FilePath
        /// "D:\logs", module "MyApp" and LogName "Order" give the file value
        /// "D:\logs\MyApp\Order\"; an empty FilePath gives "txtLog\Order\".
        /// </summary>
        private string getFileConfig(out string append)
        {
            string config = string.Empty;
            string appendName = string.Empty;
            string filePath = "";
            if (string.IsNullOrEmpty(FilePath))
                filePath = "txtLog" + System.IO.Path.DirectorySeparatorChar;
            else
            {
                System.IO.DirectoryInfo directionary = new System.IO.DirectoryInfo(FilePath);
                // A path whose drive or root is absent falls back to the relative folder, and in
                // that case no module folder is added.
                if (!directionary.Root.Exists)
                    filePath = "txtLog" + System.IO.Path.DirectorySeparatorChar;
                else
                {
                    // Writes the separator back into the FilePath property, so later calls find it
                    // already present and do not add a second one.
                    if (!FilePath.EndsWith(System.IO.Path.DirectorySeparatorChar))
                        FilePath += System.IO.Path.DirectorySeparatorChar;
                    if (string.IsNullOrEmpty(_moduleName))
                    {
                        lock (lockObject)
                        {
                            try
                            {
                                System.IO.FileInfo fileInfo = new System.IO.FileInfo(Assembly.GetEntryAssembly().Location);
                                // Keeps the entry file name up to its first dot, so
                                // "MyApp.Web.dll" gives "MyApp". Any exception here, such as from
                                // a null entry assembly, is swallowed and leaves the name empty.
                                _moduleName = fileInfo.Name.Split('.')[0];
                            }
                            catch { }
                        }
                    }
                    // Without a module name the logger folder goes straight under FilePath.
                    if (!string.IsNullOrEmpty(_moduleName))
                        filePath = FilePath + _moduleName + System.IO.Path.DirectorySeparatorChar;
                    else
                        filePath = FilePath;
                }
            }
            // Each logger gets its own subfolder named after LogName. The value ends in a
            // separator, so log4net treats it as a folder and appends the DatePattern-based file
            // name to it.
            filePath = filePath + LogName + System.IO.Path.DirectorySeparatorChar;
            appendName = LogName + "_FileAppender";
            config = FileAppenderTemplate
               .Replace("{FilePath}", filePath)
               .Replace("{LogName}", LogName)
               .Replace("{Level}", Level)
               .Replace("{BufferSize}", BufferSize)
               .Replace("{AppenderName}", appendName);

            append = appendName;

            return config;
        }
    }
}
