/*
 * Runs the client's start-up services (A/B group drawing, online prices, renew terms and SEM
 * attributes) against the vendor server fixture. It checks both the values they copy into
 * EasyPayHelper's static fields and the group files they keep on disk. Tests that need the server
 * unreachable or misbehaving point the fixture's proxy at another port and switch it back to
 * server.Port in finally. xUnit builds a new instance for each test and calls Dispose after it, so
 * the static fields are reset between tests.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ScreenRecorderPlus.Client.Classes;
using ScreenRecorderPlus.Client.Classes.ABTest;
using ScreenRecorderPlus.Client.Classes.ABTest.Price;
using ScreenRecorderPlus.Client.Classes.ABTest.SemData;
using ScreenRecorderPlus.Client.Classes.NetPowHelp;
using ScreenRecorderPlus.EasyPay;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using ScreenRecorderPlus.EasyPay.Configs;
using Xunit;

namespace ScreenRecorderPlus.Tests.ClientMain
{
    /// <summary>The client's start-up services (Classes/) against the vendor server stand-in.</summary>
    [Collection("VendorServer")]
    public class ClientServicesTests : System.IDisposable
    {
        /// <summary>
        /// Injected by xUnit; its Port is where the proxy is pointed back after a test has
        /// redirected it.
        /// </summary>
        private readonly VendorServerFixture server;

        public ClientServicesTests(VendorServerFixture server) => this.server = server;

        /// <summary>The groups, prices and terms are shared static state that other tests read.</summary>
        public void Dispose()
        {
            PaymentConfig.ServicesPlatform = default;
            EasyPayHelper.UsetRole = EasyPayHelper.AbRecordTrip = EasyPayHelper.AbOnceLimit = EasyPayHelper.AbOnceTest = null;
            EasyPayHelper.AbQHTest = EasyPayHelper.ABLenovoLimit = null;
            EasyPayHelper.ActiveModel = null;
            EasyPayHelper.AbPriceDic = null;
            EasyPayHelper.OnceRenow = null;
        }

        /// <summary>
        /// Full path of one saved group file inside the user-role folder.
        /// </summary>
        private static string GroupFile(string name) => PathUtils.CreatUserRoleFilePath(name, ABTest.userRoleFoderName);

        /// <summary>
        /// Deleting every saved group makes the next ABRouleConfig draw groups afresh instead of
        /// reading earlier ones.
        /// </summary>
        private static void ClearGroups()
        {
            foreach (var file in Directory.GetFiles(PathUtils.CreateFileDirectoryIfNeed(ABTest.userRoleFoderName)))
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ABGroupsAreDrawnKeptForTheNextStartAndCopiedIntoEasyPay()
        {
            // The role, QH test group and active model checked below are whatever the fixture
            // server serves for this platform.
            PaymentConfig.ServicesPlatform = PayServicesPlatform.Qhopper;
            ClearGroups();
            // Cleared first so the ActiveOpen check proves this run set the model.
            EasyPayHelper.ActiveModel = null;

            new ABTest().ABRouleConfig();

            string trip = File.ReadAllText(GroupFile(ABTest.userShowTripFileName));
            Assert.Contains(trip, new[] { "a", "b" });
            Assert.Equal(trip, EasyPayHelper.AbRecordTrip);
            Assert.Equal(File.ReadAllText(GroupFile(ABTest.userOnceTestFileName)), EasyPayHelper.AbOnceTest);
            Assert.Equal("b", EasyPayHelper.UsetRole);
            Assert.Equal("a", EasyPayHelper.AbQHTest);
            Assert.True(EasyPayHelper.ActiveModel.ActiveOpen);

            // With the file flipped to the other letter, a matching AbRecordTrip shows the saved
            // group was read back; a fresh draw would match only by chance.
            string other = trip == "a" ? "b" : "a";
            File.WriteAllText(GroupFile(ABTest.userShowTripFileName), other);
            new ABTest().ABRouleConfig();
            Assert.Equal(other, EasyPayHelper.AbRecordTrip);
        }

        [Fact]
        public async Task ADownloadCutOffMidwayLeavesNoHandleOnTheConfigFile()
        {
            // A proxy that answers the config request with the start of a longer body, then hangs up.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The server task reads the request head and writes a partial response; disposing the
            // client at the end of the lambda closes the connection.
            var serve = Task.Run(() =>
            {
                using var client = listener.AcceptTcpClient();
                var stream = client.GetStream();
                var reader = new StreamReader(stream);
                // Reads header lines up to the blank line that ends the request head; a null from
                // a closed stream also ends the loop.
                while (!string.IsNullOrEmpty(reader.ReadLine()))
                {
                }
                // Content-Length promises 100000 bytes but only a short start of the JSON follows,
                // so the client's read is cut off when the socket closes.
                stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: 100000\r\n\r\n{\"abUserRole\":"));
            });
            try
            {
                // Port 0 let the OS pick the listener's port, read back here from LocalEndpoint.
                VendorServerFixture.UseProxy(((IPEndPoint)listener.LocalEndpoint).Port);
                new ABTest().ABRouleConfig();
            }
            finally
            {
                VendorServerFixture.UseProxy(server.Port);
                listener.Stop();
            }
            // Awaiting the server task surfaces any exception thrown inside it.
            await serve;
            // Any descriptor linking under the config location would be a handle the failed
            // download left open.
            Assert.DoesNotContain(OpenFiles(), file => file.StartsWith(Path.GetFullPath(ABTest.locationPath)));
        }

        /// <summary>The files this process holds open, from /proc/self/fd.</summary>
        private static List<string> OpenFiles()
        {
            // Linux only: each entry in /proc/self/fd is a link to what that descriptor refers to.
            var files = new List<string>();
            foreach (var fd in new DirectoryInfo("/proc/self/fd").GetFiles())
            {
                try
                {
                    // LinkTarget is null for an entry that is not a link, stored as an empty
                    // string.
                    files.Add(fd.LinkTarget ?? "");
                }
                catch (IOException)
                {
                }
            }
            return files;
        }

        [Fact]
        public void GroupsAreDrawnByTheirWeights()
        {
            // Each ab_config entry maps one group to its weight; a zero-weight group must never be
            // drawn, and twenty draws make an occasional wrong pick very likely to show.
            var onlyB = new ABTestModel { ab_config = new List<Dictionary<string, string>> { new() { ["a"] = "0" }, new() { ["b"] = "1" } } };
            var onlyA = new ABTestModel { ab_config = new List<Dictionary<string, string>> { new() { ["a"] = "1" }, new() { ["b"] = "0" } } };
            for (int i = 0; i < 20; i++)
            {
                Assert.Equal("b", new ABTest().configeRoluTraffic(onlyB));
                Assert.Equal("a", new ABTest().configeRoluTraffic(onlyA));
            }
        }

        [Fact]
        public void WithTheServerDownTheSavedConfigGivesTheRoleAndTheRecordTripFallsBackToA()
        {
            PaymentConfig.ServicesPlatform = PayServicesPlatform.ScreenPlus;
            // A run with the server up leaves a config on disk for the offline run to read.
            new ABTest().ABRouleConfig();
            ClearGroups();
            // Presetting b and null shows the offline run sets both: the trip falls back to a, and
            // the role still comes from the saved config.
            EasyPayHelper.AbRecordTrip = "b";
            EasyPayHelper.UsetRole = null;
            try
            {
                VendorServerFixture.UseProxy(VendorServerFixture.FreePort());
                new ABTest().ABRouleConfig();
            }
            finally
            {
                VendorServerFixture.UseProxy(server.Port);
            }
            Assert.Equal("a", EasyPayHelper.AbRecordTrip);
            Assert.Equal("b", EasyPayHelper.UsetRole);
        }

        [Fact]
        public void OnlinePricesOverrideTheOpenProducts()
        {
            EasyPayHelper.AbPriceDic = null;
            new ABPrice().ABPriceConfig();
            // The year and permanent values come from the prices the fixture serves; sixMonth has
            // no online price and gives 0.
            Assert.Equal(98, ScreenRecorderPlus.EasyPay.Classes.Utils.ConfigOnLineValue("year"));
            Assert.Equal(158, ScreenRecorderPlus.EasyPay.Classes.Utils.ConfigOnLineValue("permanent", true));
            Assert.Equal(0, ScreenRecorderPlus.EasyPay.Classes.Utils.ConfigOnLineValue("sixMonth"));
        }

        [Fact]
        public void RenewTermsGoIntoOnceRenow()
        {
            EasyPayHelper.OnceRenow = null;
            new RenewConfig().ABRouleConfig();
            Assert.Equal("9.9", EasyPayHelper.OnceRenow.singleAmount);
            Assert.Equal("7", EasyPayHelper.OnceRenow.period);
            // A renew config that is not open and has no entries gives null.
            Assert.Null(new RenewConfig().analyRenewData("{\"renewType\":{\"isOpen\":\"0\",\"renew_config\":[]}}"));
        }

        [Fact]
        public void SemAttributesComeFromTheDownloadRecordAndPickTheAccount()
        {
            // The download record the SEM helpers read: the landing URL with its click and keyword
            // fields, and the installer's file name.
            string dir = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "RecorderInstaller");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "source.vid"), "{\"orginUrl\":\"https://www.example/qh-landing/?x=1\",\"qhclickid\":\"QH1\",\"keywordId\":\"k1\",\"planid\":\"p1\"}");
            File.WriteAllText(Path.Combine(dir, "DownExeName.txt"), "setup_qh.exe");
            try
            {
                PaymentConfig.ServicesPlatform = PayServicesPlatform.QH360_W;
                var model = NetPowAnalysisHelp.SendSEMAnalyData(BDConvertType.ExeDown, true);
                Assert.Equal("k1", model.keywordId);
                Assert.Equal("p1", model.planid);
                Assert.Equal("QH1", model.qhclickid);
                Assert.Equal("setup_qh.exe", model.downExeName);

                // Clearing config_sign makes CompletDownConfigFile fetch the download config
                // again; index 0 of the QH360 config is then the key and index 1 the secret.
                SemHelp.config_sign = null;
                SemHelp.CompletDownConfigFile();
                Assert.Equal("TEST_360_KEY", NetPowAnalysisHelp.GetQH360Config(0));
                Assert.Equal("TEST_360_SECRET", NetPowAnalysisHelp.GetQH360Config(1));
            }
            finally
            {
                // Deleted so no later test finds this download record.
                File.Delete(Path.Combine(dir, "source.vid"));
                File.Delete(Path.Combine(dir, "DownExeName.txt"));
            }
        }
    }
}
