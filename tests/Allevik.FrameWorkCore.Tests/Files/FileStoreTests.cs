using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Allevik.FrameWorkCore.FileEx;
using Allevik.FrameWorkCore.FileEx.AllevikFile;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Files
{
    /// <summary>
    /// The file store (AllevikFtp) on each back end, against the servers of .ci/services.sh; OSS against its stand-in.
    /// </summary>
    public class FileStoreTests
    {
        private static readonly string Oss = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "oss");

        public static byte[] Png(int w, int h)
        {
            using (var b = new Bitmap(w, h))
            using (var ms = new MemoryStream())
            {
                using (var g = Graphics.FromImage(b)) g.Clear(Color.SteelBlue);
                b.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        private static ClientInfo Info(string kind)
        {
            switch (kind)
            {
                case "ftp": return new ClientInfo { Ip = "127.0.0.1:2121", UserName = "ftpuser", PassWord = "ftppwd", RootFoler = "/tmp/allevik/ftp" };
                case "ftppool": return new ClientInfo { Ip = "127.0.0.1:2121", UserName = "ftpuser", PassWord = "ftppwd", RootFoler = "/tmp/allevik/ftp", UseConnectPool = true };
                case "ftps": return new ClientInfo { Ip = "127.0.0.1:2990", UserName = "ftpuser", PassWord = "ftppwd", RootFoler = "/tmp/allevik/ftps", ClientType = FileClientType.Ftps, SslTslNone = SslTslNone.Tsl };
                case "sftp": return new ClientInfo { Ip = "127.0.0.1:2222", UserName = "sftpuser", PassWord = "sftppwd", RootFoler = "/home/sftpuser", ClientType = FileClientType.Sftp };
                case "sftpkey": return new ClientInfo { Ip = "127.0.0.1:2222", UserName = "sftpuser", PassWord = "sftppwd", RootFoler = "/home/sftpuser", ClientType = FileClientType.Sftp, IsPrivateKeyValid = true, PrivateKeyFile = "/tmp/allevik/sftp_key" };
                // Type left at Ftp: a host holding "aliyun" picks OSS; the root is the bucket.
                default: return new ClientInfo { Ip = "oss-test.aliyuncs.com", UserName = "key", PassWord = "secret", RootFoler = "bucket" };
            }
        }

        /// <summary>
        /// Every job of the file store; disk is the folder the server keeps the root in, to show the path is rooted once.
        /// </summary>
        [Theory]
        [InlineData("ftp", "/tmp/allevik/ftp")]
        [InlineData("ftppool", "/tmp/allevik/ftp")]
        [InlineData("ftps", "/tmp/allevik/ftps")]
        [InlineData("sftp", "/home/sftpuser")]
        [InlineData("sftpkey", "/home/sftpuser")]
        [InlineData("oss", "oss")]
        public void StoreJobs(string kind, string disk)
        {
            if (disk == "oss") disk = Path.Combine(Oss, "oss-test.aliyuncs.com", "bucket");
            var info = Info(kind);
            string folder = "store" + kind + Guid.NewGuid().ToString("N").Substring(0, 6), png = folder + "/p.png";
            byte[] data = Png(280, 100);
            string local = Path.Combine(Path.GetTempPath(), folder, "l.png");
            using (var ftp = new AllevikFtp(info))
            {
                Assert.True(ftp.UpLoad(new MemoryStream(data), "p.png", folder));
                Assert.True(File.Exists(Path.Combine(disk, folder, "p.png")));
                Assert.True(ftp.FileExists(png) && ftp.DirectoryExists(folder));
                using (var t = Image.FromStream(ftp.DownLoad(folder + "/p_t.png")))
                    Assert.Equal(new Size(140, 50), t.Size);
                Assert.Equal(data, ftp.DownLoadBytes(png));
                Assert.True(ftp.DownLoad(png, local));
                Assert.Equal(data, File.ReadAllBytes(local));
                Assert.True(ftp.CreateFolder(folder + "/sub/deep"));
                // OSS keeps no folders
                Assert.Equal(new[] { "p.png", "p_t.png", "sub/" }.Take(kind == "oss" ? 2 : 3),
                    ftp.GetFiles(folder).Select(f => f.Name + (f.IsDirectory ? "/" : "")).OrderBy(n => n, StringComparer.Ordinal));
                // A name with ';' is listed whole, with its time
                Assert.True(ftp.UpLoad(new MemoryStream(data), "n;1.txt", folder + "/sub"));
                FileStruct named = ftp.GetFiles(folder + "/sub").Single(f => !f.IsDirectory);
                Assert.Equal("n;1.txt", named.Name);
                Assert.NotEqual(DateTime.MinValue, named.CreateTime);
                Assert.True(ftp.Delete(folder + "/sub", "n;1.txt"));
                Assert.True(ftp.Delete(folder, "p_t.png"));
                Assert.False(ftp.FileExists(folder + "/p_t.png"));
            }
            AllevikFtp.StaticUpload(info, local, "q.txt", folder + "/u/v", false);
            Assert.True(AllevikFtp.MoveFile(info, folder + "/u/v/q.txt", folder + "/sub/r.txt"));
            Assert.Equal(data, AllevikFtp.StaticDownLoadBytes(info, folder + "/sub/r.txt"));
            using (var s = AllevikFtp.StaticDownLoadStream(info, folder + "/sub/r.txt")) Assert.Equal(data.Length, s.Length);
            AllevikFtp.StaticDelete(info, folder + "/sub/r.txt");
            AllevikFtp.StaticDelete(info, png);
            Assert.False(File.Exists(Path.Combine(disk, folder, "p.png")));
            Assert.Empty(Directory.GetFiles(Path.Combine(disk, folder), "*", SearchOption.AllDirectories));
            Directory.Delete(Path.GetDirectoryName(local), true);
        }

        /// <summary>
        /// An OSS listing of the root holds its keys, and one past a thousand keys holds them all.
        /// </summary>
        [Fact]
        public void OssListsTheRootAndPastAThousandKeys()
        {
            var info = new ClientInfo { Ip = "oss-list.aliyuncs.com", UserName = "key", PassWord = "secret", RootFoler = "bucket" };
            string bucket = Path.Combine(Oss, info.Ip, info.RootFoler);
            if (Directory.Exists(bucket)) Directory.Delete(bucket, true);
            Directory.CreateDirectory(Path.Combine(bucket, "many"));
            File.WriteAllText(Path.Combine(bucket, "top.txt"), "x");
            for (int i = 0; i < 1001; i++) File.WriteAllText(Path.Combine(bucket, "many", "f" + i + ".txt"), "x");
            using (var ftp = new AllevikFtp(info))
            {
                Assert.Contains(ftp.GetFiles(""), f => f.Name == "top.txt");
                Assert.Equal(1001, ftp.GetFiles("many").Length);
            }
        }

        /// <summary>
        /// A pooled client goes back under the key it is taken by, also for Ip "host:port": the second store gets the
        /// first one's open connection, so its TLS setting, which a new connection to port 2121 fails on, is never tried.
        /// </summary>
        [Fact]
        public void PoolReusesConnection()
        {
            using (new AllevikFtp(Info("ftppool"))) { }
            var tls = Info("ftppool");
            tls.SslTslNone = SslTslNone.Tsl;
            using (var ftp = new AllevikFtp(tls)) Assert.True(ftp.DirectoryExists(""));
        }

        /// <summary>
        /// DefaultFTP (App.config) picks FTP and its root: an error workbook goes up and is removed as OperExcel and
        /// CommonUdfButtonJob do it.
        /// </summary>
        [Fact]
        public void DefaultFtpUploadAndDelete()
        {
            var info = FtpInfo.GetDefault();
            Assert.Equal(FileClientType.Ftp, info.ClientType);
            string local = Path.GetTempFileName(), remote = AllevikFtp.TempFilePath + "/store" + Guid.NewGuid().ToString("N") + "_Error.xls";
            File.WriteAllText(local, "x");
            AllevikFtp.StaticUpload(info, local, remote, "", true);
            Assert.True(File.Exists("/tmp/allevik/ftp/" + remote));
            AllevikFtp.StaticDelete(FtpInfo.GetDefault(), remote);
            Assert.False(File.Exists("/tmp/allevik/ftp/" + remote));
        }

        /// <summary>
        /// The type is parsed case-sensitively (else Ftp); port 2048 or an "aliyun" host forces OSS; LocalDir has no client.
        /// </summary>
        [Fact]
        public void BackEndChoice()
        {
            Assert.Equal(FileClientType.Sftp, FielClientTypeParser.Parser("Sftp"));
            Assert.Equal(FileClientType.Ftp, FielClientTypeParser.Parser("sftp"));
            var info = new ClientInfo { Ip = "127.0.0.1:2048", UserName = "key", PassWord = "secret", RootFoler = "bucket", ClientType = FileClientType.Sftp };
            using (var ftp = new AllevikFtp(info))
                Assert.True(ftp.UpLoad(new MemoryStream(new byte[] { 1 }), "b.txt", "choice"));
            Assert.Equal(FileClientType.AliyunOss, info.ClientType);
            Assert.True(File.Exists(Path.Combine(Oss, "127.0.0.1", "bucket", "choice", "b.txt")));
            Assert.Throws<NotSupportedException>(() => new AllevikFtp(new ClientInfo { Ip = "dir", ClientType = FileClientType.LocalDir }));
        }

        /// <summary>
        /// Uploads are checked against &lt;UploadFileFilter&gt; of the XML config ("doc" is only in the built-in list).
        /// </summary>
        [Theory]
        [InlineData("A.TXT", true)]
        [InlineData("a.doc", false)]
        [InlineData("a.exe", false)]
        [InlineData("noext", false)]
        public void UploadFilter(string name, bool allowed)
        {
            using (var ftp = new AllevikFtp(Info("oss")))
            {
                if (allowed) Assert.True(ftp.UpLoad(new MemoryStream(new byte[] { 1 }), name, "filter"));
                else Assert.Throws<Exception>(() => ftp.UpLoad(new MemoryStream(new byte[] { 1 }), name, "filter"));
            }
        }

        /// <summary>
        /// SftpHelper, the second SFTP client, with password and key (each call connects and disconnects).
        /// </summary>
        [Fact]
        public void SftpHelperJobs()
        {
            var sftp = new SftpHelper("127.0.0.1:2222", "sftpuser", "sftppwd", "/tmp/allevik/sftp_key");
            string dir = "/home/sftpuser/key" + Guid.NewGuid().ToString("N").Substring(0, 6), local = Path.GetTempFileName();
            sftp.Mkdir(dir);
            Assert.True(sftp.DirExist(dir) && sftp.PutContent("内容", dir + "/a.txt", System.Text.Encoding.UTF8));
            Assert.True(sftp.Move(dir + "/a.txt", dir + "/b.txt"));
            Assert.Equal(new object[] { "b.txt" }, sftp.GetFileList(dir).ToArray());
            sftp.Get(dir + "/b.txt", local);
            Assert.Equal("内容", File.ReadAllText(local));
            Assert.True(sftp.Delete(dir + "/b.txt"));
            Assert.Empty(sftp.GetFileList(dir, ".txt"));
        }
    }
}
