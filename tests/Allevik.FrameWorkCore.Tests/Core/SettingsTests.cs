using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Allevik.Example;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Core
{
    [CollectionDefinition("settings alone", DisableParallelization = true)]
    public class AloneCollection { }

    /// <summary>
    /// The example host's appsettings.json and Allevik.FrameWorkCore.Config as the framework reads them.
    /// </summary>
    public class SettingsTests
    {
        [Fact]
        public void AppSettingsOfTheHost()
        {
            _ = ExampleHost.App;
            Assert.Equal("demo", ServerSetting.Current.SysId);
            Assert.Equal("http://127.0.0.1:5080", ServerSetting.Current.Urls);
            Assert.Equal("Allevik example", ServerSetting.AppSettings["TITLE"]);
            Assert.Null(ServerSetting.AppSettings["NoSuchKey"]);
            Assert.StartsWith("Server=127.0.0.1;Port=3306;Database=allevik;", ServerSetting.GlobalDbInfos["demodb"].ConnectionString);
            Assert.Null(ServerSetting.GlobalDbInfos["NoSuchDb"]);
        }

        [Theory]
        [InlineData("login", "http://127.0.0.1:5080/Login", true)]
        [InlineData("TMS", "http://127.0.0.1:5080/TMS", false)]
        [InlineData("NoSuchApi", null, false)]
        public void ApiUrlsWithEnableApi(string name, string url, bool enabled)
        {
            var api = AllevikFrameWorkCoreConfig.GetApiUrlEx(name);
            Assert.Equal(url, api.v1);
            Assert.Equal(enabled, api.v2);
        }

        [Fact]
        public void XmlSettings()
        {
            var login = AllevikFrameWorkCoreConfig.GetLoginSettings();
            Assert.Equal(TimeSpan.FromHours(8).Ticks, login.v1);
            Assert.Equal(TimeSpan.FromHours(1).Ticks, login.v2);
            Assert.Equal("http://127.0.0.1:5080/Login", AllevikFrameWorkCoreConfig.GetSSOLoginUrl());
            Assert.Equal(new[] { "http://127.0.0.1:5080", "http://localhost:5080" }, AllevikFrameWorkCoreConfig.GetCrossSiteWhiteList());
            var filter = AllevikFrameWorkCoreConfig.GetFtpFileFilter();
            Assert.Contains("xlsx", filter);
            Assert.DoesNotContain("exe", filter);

            // each DBSlave of the file: "Name,DBType,MasterIP" → its replica
            var slaves = XElement.Load(Path.Combine(AppContext.BaseDirectory, "Allevik.FrameWorkCore.Config")).Descendants("DBSlave")
                .ToDictionary(e => $"{e.Attribute("Name").Value},{e.Attribute("DBType").Value},{e.Attribute("MasterIP").Value}", e => e.Attribute("SlaveIP").Value);
            var config = AllevikFrameWorkCoreConfig.GetDbSlaveConfigInXml();
            Assert.Equal(slaves.Keys.OrderBy(k => k), config.Keys.OrderBy(k => k));
            Assert.All(config, c => Assert.Equal(new[] { slaves[c.Key] }, c.Value));
        }
    }

    /// <summary>
    /// Conf.ConfigType LocalPath: appsettings.json names the file that holds the settings. Runs alone: it moves the
    /// base directory and the global settings for a moment.
    /// </summary>
    [Collection("settings alone")]
    public class LocalPathSettingsTests
    {
        [Fact]
        public void SettingsFromTheLocalPath()
        {
            _ = ExampleHost.App;
            string dir = Directory.CreateTempSubdirectory("conf").FullName + Path.DirectorySeparatorChar;
            string shared = Path.Combine(dir, "shared.json");
            File.WriteAllText(dir + "appsettings.json", "{\"Conf\":{\"ConfigType\":\"LocalPath\",\"ConfigPath\":\"" + shared + "\"}}");
            File.WriteAllText(shared, "{\"AppInfos\":[{\"SysId\":\"shop\",\"Urls\":\"http://127.0.0.1:5999\"}],"
                + "\"ConnectionStrings\":[{\"Name\":\"ShopDb\",\"ConnectionString\":\"Server=shop\"}],\"AppSetting\":{\"Mode\":\"local\"}}");
            object baseDir = AppContext.GetData("APP_CONTEXT_BASE_DIRECTORY");
            try
            {
                AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY", dir);
                var (file, urls) = ServerSetting.LoadConfigFile("Shop");
                Assert.Equal((shared, "http://127.0.0.1:5999"), (file, urls));

                ServerSetting.Initlize(new ConfigurationBuilder().AddJsonFile(file).Build(), "Shop");
                Assert.Equal("shop", ServerSetting.Current.SysId);
                Assert.Equal("local", ServerSetting.AppSettings["mode"]);
                Assert.Equal("Server=shop", ServerSetting.GlobalDbInfos["shopdb"].ConnectionString);
            }
            finally
            {
                AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY", baseDir);
                ServerSetting.Initlize(ExampleHost.App.Configuration, Program.SysId);
                Directory.Delete(dir, true);
            }
        }
    }
}
