/*
 * Runs the product, label-template, upload, version and device-report calls of two helper classes
 * against an in-process back end. It checks both the models they return and the empty or null
 * answers they give once that back end is stopped. xUnit creates a new instance of the class, and
 * so a new server, for every test, and calls Dispose after each one.
 */
using RenviRo;
using RenviRo.Tools;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace RenviRo.Tests
{
    // The stand-in back end (stubs/BackendServer) runs in-process on a free loopback port; Global.projUrl points at it.
    // All cases that set Global.projUrl are in this one class, so they never run in parallel.
    public class BackendTests : IDisposable
    {
        private readonly BackendServer.Server server = new BackendServer.Server();
        private readonly ObmetiaBackstageSelectHelper helper = new ObmetiaBackstageSelectHelper();

        public BackendTests()
        {
            // Binding to port 0 makes the system pick an unused port. The listener is stopped at
            // once so the back end can then bind that same port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            server.Start(port);
            // The helpers reach the back end through this static URL, so it must name the new port
            // before any test body runs.
            Global.projUrl = "http://127.0.0.1:" + port + "/";
        }

        public void Dispose()
        {
            server.Stop();
        }

        [Fact]
        public void ProductListGroupsAndTemplatesComeBackAsModels()
        {
            // The calls follow the lookup order: product, then its label groups, then the
            // templates of one group. That template's MaterialUrl must serve label JSON, shown by
            // the pageStyle key. An unknown product gives an empty list rather than null.
            Assert.Contains(helper.GetProductList(), p => p.productNum == "YCN-M02" && p.supportHeatSensitive);
            var group = helper.GetWebLable("YCN-M02").Find(g => g.LableName == "通用");
            Assert.True(group.Level == 0 && group.LableSpec.Contains("web"));
            var template = Assert.Single(helper.GetWebLableDetail(group.LableId, "YCN-M02"));
            Assert.EndsWith(".json", template.MaterialUrl.ToString());
            Assert.Contains("\"pageStyle\"", new WebClient { Encoding = Encoding.UTF8 }.DownloadString(template.MaterialUrl.ToString()));
            Assert.Empty(helper.GetWebLable("QY-OTHER"));
        }

        [Fact]
        public void UploadsComeBackAtTheirUrlAndTheDeviceReportIsTaken()
        {
            byte[] image = { 0x89, 0x50, 0x4E, 0x47, 0, 1, 2, 255 };
            // The bytes include 0 and 255 so the round trip shows the upload is kept byte for
            // byte. UploadImage returns the URL it can be fetched from.
            Assert.Equal(image, new WebClient().DownloadData(helper.UploadImage(image, "shot.png")));
            string json = "{\"data\":{\"screenshot\":\"data:image/png;base64,AAEC\"},\"version\":\"1.0.0\"}";
            Assert.Equal(json, new WebClient { Encoding = Encoding.UTF8 }.DownloadString(helper.UploadLable(json, "YCN-M02", "标签1")));
            // After UploadLable, the product is expected to list a group named 上传.
            Assert.Contains(helper.GetWebLable("YCN-M02"), g => g.LableName == "上传");
            Assert.True(new QuinBackstageSelectHelper().UploadDeviceInfo("true"));
        }

        [Fact]
        public void VersionAnswersSayWhetherTheBackEndHasANewerOne()
        {
            var app = helper.GetAppInfo("0.9.0.0");
            Assert.Equal("1.0.0.0", app.Version);
            Assert.StartsWith(Global.projUrl, app.DownloadUrl);
            Assert.Null(helper.GetAppInfo("1.0.0.0"));
            Assert.True(helper.GetFirmwareInfo("SN1", "V0.9").IsUpdate);
            Assert.False(helper.GetFirmwareInfo("SN1", "V1.0").IsUpdate);
        }

        [Fact]
        public void BackEndStoppedGivesEmptyAnswers()
        {
            // Stopping the server first makes every call meet a closed port. Each helper must then
            // answer with an empty list, null, an empty string or false instead of throwing.
            server.Stop();
            Assert.Empty(helper.GetProductList());
            Assert.Empty(helper.GetWebLable("QY-M210B"));
            Assert.Empty(helper.GetWebLableDetail("通用", "QY-M210B"));
            Assert.Null(helper.GetFirmwareInfo("SN1", "V0.9"));
            Assert.Null(helper.GetAppInfo("0.9.0.0"));
            Assert.Equal("", helper.UploadImage(new byte[] { 1 }, "a.png"));
            Assert.Equal("", helper.UploadLable("{}", "QY-M210B", "a"));
            Assert.False(new QuinBackstageSelectHelper().UploadDeviceInfo("false"));
        }
    }
}
