using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.FileEx;
using Allevik.FrameWorkCore.FileEx.AllevikFile;
using Allevik.FrameWorkCore.Utility;
using SCM.WMS7.DTO;
using Xunit;
using static Allevik.FrameWorkCore.Tests.Excel.ExcelTests;

namespace Allevik.FrameWorkCore.Tests.Excel
{
    /// <summary>
    /// The "_Error.xls" that TaskEx writes after an import, uploaded to the default file store (DefaultFTP) under Temp/.
    /// A class of its own, so that waiting for the removal runs beside the other tests.
    /// </summary>
    public class ErrorWorkbookTests
    {
        [Fact]
        public void ErrorWorkbookIsUploadedUnderTempAndRemovedAMinuteLater()
        {
            // An import run by TaskEx whose rows all fail: it writes their error workbook and keeps its path as the result.
            Login();
            var guid = TaskEx<Sales.Order>.Run(OrderList().ToArray(), o => new Result { IsSuccess = false, Ex = new Exception("库存不足:" + o.Code), ObjCxt = o, DataType = typeof(Sales.Order) }, taskNum: 1);
            var watch = Stopwatch.StartNew();
            string remote;
            while ((remote = TaskEx<Sales.Order>.GetAllResult(guid)) == null && watch.Elapsed.TotalSeconds < 20) Thread.Sleep(100);
            Assert.Matches("^Temp/[0-9a-f]{32}Sales\\.Order_Error\\.xls$", remote);
            var ftp = FtpInfo.GetDefault();
            var ds = Read(AllevikFtp.StaticDownLoadBytes(ftp, remote));

            // The rows with their messages right of the data; NotImport columns removed; child lists on a sheet of their own.
            var t = ds.Tables["Sales.Order"];
            Assert.Equal(new[] { "Code", "Qty", "Due" }, Header(t).Take(3));
            Assert.Equal(new[] { "007", "3", "2024-12-31 08:30", "", "库存不足:007" }, Row(t, 0));
            Assert.Equal(new[] { "A2", "12", "", "", "库存不足:A2" }, Row(t, 1));
            t = ds.Tables["Sales.OrderLine"];
            Assert.Equal(new[] { "Sku", "Price" }, Header(t).Take(2));
            Assert.Equal(new[] { "S1", "S2", "S3" }, t.Rows.Cast<DataRow>().Select(r => r[0]));

            // Removed 60 s later, the local copy and the uploaded one.
            var local = AppDomain.CurrentDomain.BaseDirectory + Path.GetFileName(remote);
            Assert.True(File.Exists(local));
            watch.Restart();
            using (var client = new AllevikFtp(ftp))
            {
                while ((File.Exists(local) || client.FileExists(remote)) && watch.Elapsed.TotalSeconds < 80) Thread.Sleep(1000);
                Assert.False(File.Exists(local));
                Assert.False(client.FileExists(remote));
            }
        }

        [Fact]
        public void ImportErrorsOfSettingTypesAreLaidOutByTheCachedSettings()
        {
            // Types of SCM.WMS7.DTO: the tenant's cached import settings give sheets and titles; rows are tied to their
            // items through BaseController's key helpers (the primary field AsnNo).
            var user = Login();
            var settings = AsnSettings("Y");
            settings.Single(q => q.ImportFieldID == "Eta").IsImport = "Y";
            CacheManager.GetCache().Set(user.TTID + user.WHID + "QtImportSetting", settings, DateTime.Now.AddMinutes(10));
            var heads = new[]
            {
                new AsnHead { AsnNo = "A1", Owner = "O1", Eta = new DateTime(2024, 12, 31, 8, 30, 0), Items = new List<AsnItem> { new AsnItem { AsnNo = "A1", Sku = "S1", Qty = 5 } } },
                new AsnHead { AsnNo = "A2", Owner = "O2", Items = new List<AsnItem> { new AsnItem { AsnNo = "A2", Sku = "S2", Qty = 1 }, new AsnItem { AsnNo = "A2", Sku = "S3", Qty = 2 } } }
            };
            var remote = OperExcel.WriteErrorExcel(heads.Select(h => (object)new List<object> { h, "货主不存在" }).ToList(), typeof(AsnHead));
            Assert.Matches("^Temp/[0-9a-f]{32}SCM\\.WMS7\\.DTO\\.AsnHead_Error\\.xls$", remote);
            var ds = Read(AllevikFtp.StaticDownLoadBytes(FtpInfo.GetDefault(), remote));

            Assert.Equal(new[] { "入库单", "明细" }, ds.Tables.Cast<DataTable>().Select(t => t.TableName));
            var t = ds.Tables["入库单"];
            Assert.Equal(new[] { "入库单号", "货主", "预计到达" }, Header(t).Take(3));
            Assert.Equal(new[] { "A1", "O1", "2024-12-31 08:30", "", "货主不存在" }, Row(t, 0));
            Assert.Equal(new[] { "A2", "O2", "", "", "货主不存在" }, Row(t, 1));
            t = ds.Tables["明细"];
            Assert.Equal(new[] { "物料", "单号", "数量" }, Header(t));
            Assert.Equal(new[] { "S1,A1,5", "S2,A2,1", "S3,A2,2" }, t.Rows.Cast<DataRow>().Select(r => string.Join(",", r.ItemArray)));
        }
    }
}
