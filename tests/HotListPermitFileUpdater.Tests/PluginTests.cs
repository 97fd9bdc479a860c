/*
 * Drives the hot list plugin end to end through HostedPlugin: each test builds a Config for HTTP,
 * FTP or SFTP against servers named by environment variables, raises the schedule event, then
 * checks the written list file, the raised events and the warning flag. Failure cases, an HTTP
 * reset mid-transfer, backups, configuration reloads, the restricted password and special-list
 * splitting reuse the same path. A second class checks that the splitter factory maps each tag to
 * its strategy.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Lantedor.CS.HotListPermitFileUpdater.Common;
using Lantedor.CS.HotListPermitFileUpdater.Common.Enums;
using Lantedor.CS.HotListPermitFileUpdater.Common.Globals;
using Lantedor.CS.HotListPermitFileUpdater.Common.Helpers;
using Lantedor.CS.HotListPermitFileUpdater.ServerModule.Factories;
using Lantedor.CS.HotListPermitFileUpdater.ServerModule.Strategies;
using Xunit;
using static HotListPermitFileUpdater.Tests.HostedPlugin;

namespace HotListPermitFileUpdater.Tests
{
    public class PluginTests
    {
        /// <summary>
        /// Two lines of 12 characters each, 24 in all; the split test relies on the V and W
        /// prefixes landing in different category files.
        /// </summary>
        private const string Content = "V,ABC123,TX\nW,XYZ789,OK\n";

        /// <summary>
        /// The URL is the HLP_HTTP_URL base joined to the served file name with a slash.
        /// </summary>
        private static Config Http(string file) => new Config { TransferMethod = TransferMethod.Http, Url = Env("HLP_HTTP_URL") + "/" + file };

        private static Config Ftp(string file, string password) => new Config { TransferMethod = TransferMethod.Ftp, Url = Env("HLP_FTP_URL") + "/" + file, Username = Env("HLP_FTP_USER"), Password = password };

        /// <summary>
        /// The remote path is joined onto HLP_FILES_DIR, so the SFTP server reads the same folder
        /// ServeList writes to; password and key may be null in failure cases.
        /// </summary>
        private static Config Sftp(string file, SftpConnectionMode mode, string password, string key) => new Config
        {
            TransferMethod = TransferMethod.Sftp, SftpConnectionMode = mode, SftpHost = Env("HLP_SFTP_HOST"), SftpPath = Path.Combine(Env("HLP_FILES_DIR"), file),
            SftpUsername = Env("HLP_SFTP_USER"), SftpPassword = password, SftpCertificatePath = key,
        };

        /// <summary>
        /// Success means the file holds exactly Content, the events are exactly one SuccessEvent
        /// (array equality) and no warning was set.
        /// </summary>
        private static void AssertDownloaded(Config config)
        {
            using var host = new HostedPlugin(config);
            host.RaiseSchedule();
            Assert.Equal(Content, File.ReadAllText(config.HotListPermitPath));
            Assert.Equal(new[] { SuccessEvent }, host.RaisedEvents);
            Assert.False(host.HasWarning);
        }

        [Fact]
        public void HttpDownloadWritesTheListAndRaisesSuccess() => AssertDownloaded(Http(ServeList(Content)));

        [Fact]
        public void FtpDownloadWritesTheListAndRaisesSuccess() => AssertDownloaded(Ftp(ServeList(Content), Env("HLP_FTP_PASSWORD")));

        /// <summary>
        /// Every mode gets both the password and the key, so each case differs only in what the
        /// mode makes the plugin use.
        /// </summary>
        [Theory]
        [InlineData(SftpConnectionMode.UsernamePassword)]
        [InlineData(SftpConnectionMode.UsernameCertificate)]
        [InlineData(SftpConnectionMode.UsernamePasswordAndCertificate)]
        public void SftpDownloadWritesTheListAndRaisesSuccess(SftpConnectionMode mode) => AssertDownloaded(Sftp(ServeList(Content), mode, Env("HLP_SFTP_PASSWORD"), Env("HLP_SFTP_KEY")));

        /// <summary>
        /// Serves an empty list, then grows it to one byte over FileGlobals.MaxFileSizeInBytes so
        /// the size limit is exceeded by the smallest amount.
        /// </summary>
        private static string OversizeList()
        {
            var name = ServeList("");
            using (var file = File.OpenWrite(Path.Combine(Env("HLP_FILES_DIR"), name))) file.SetLength(FileGlobals.MaxFileSizeInBytes + 1);
            return name;
        }

        /// <summary>
        /// Cases are lambdas so each list is served only when its case runs, not when xUnit
        /// enumerates the data; they cover wrong extensions, a missing file, oversize files, a URL
        /// scheme that does not match the method, a wrong password, an absent key file and a host
        /// given with a scheme.
        /// </summary>
        public static TheoryData<Func<Config>> FailingConfigurations => new TheoryData<Func<Config>>
        {
            () => Http(ServeList(Content).Replace(".txt", ".exe")),
            () => Http("missing-list.txt"),
            () => Http(OversizeList()),
            () => new Config { TransferMethod = TransferMethod.Http, Url = "gopher://127.0.0.1/list.txt" },
            () => Ftp(ServeList(Content).Replace(".txt", ".doc"), Env("HLP_FTP_PASSWORD")),
            () => new Config { TransferMethod = TransferMethod.Ftp, Url = "http://127.0.0.1/list.txt" },
            () => Ftp(ServeList(Content), "wrong-password"),
            () => Sftp(ServeList(Content), SftpConnectionMode.UsernamePassword, "wrong-password", null),
            () => Sftp(ServeList(Content), SftpConnectionMode.UsernameCertificate, null, "/nonexistent/id_key"),
            () => Sftp(ServeList(Content).Replace(".txt", ".bin"), SftpConnectionMode.UsernamePassword, Env("HLP_SFTP_PASSWORD"), null),
            () => Sftp(OversizeList(), SftpConnectionMode.UsernamePassword, Env("HLP_SFTP_PASSWORD"), null),
            () => new Config { TransferMethod = TransferMethod.Sftp, SftpHost = "ftp://127.0.0.1", SftpPath = "list.txt" },
        };

        /// <summary>
        /// Each failing configuration must yield exactly one FailEvent and set the warning.
        /// </summary>
        [Theory]
        [MemberData(nameof(FailingConfigurations))]
        public void FailureRaisesTheFailEventWithAWarning(Func<Config> config)
        {
            using var host = new HostedPlugin(config());
            host.RaiseSchedule();
            Assert.Equal(new[] { FailEvent }, host.RaisedEvents);
            Assert.True(host.HasWarning);
        }

        [Fact]
        public void HttpTransferResetPartwayKeepsTheFormerList()
        {
            // Port 0 lets the OS choose a free loopback port, read back later from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var server = Task.Run(() =>
            {
                for (var request = 0; request < 2; request++) // the HEAD check, then the download
                {
                    using var client = listener.AcceptTcpClient();
                    var reader = new StreamReader(client.GetStream());
                    // The request line tells the download (GET) apart from the other request.
                    var download = reader.ReadLine().StartsWith("GET");
                    // Skips the headers up to the blank line that ends them.
                    while (reader.ReadLine() != "") { }
                    // The header promises 100000 bytes but the body is Content repeated 1000
                    // times, 24000 bytes, and the non-GET answer has no body at all.
                    var answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 100000\r\nConnection: close\r\n\r\n" + (download ? string.Concat(Enumerable.Repeat(Content, 1000)) : ""));
                    client.GetStream().Write(answer, 0, answer.Length);
                    // A linger of zero seconds makes Close abortive, so the client sees the
                    // connection reset rather than a clean end.
                    if (download) { client.LingerState = new LingerOption(true, 0); client.Client.Close(); } // a reset before the whole length came
                }
            });
            try
            {
                var config = new Config { TransferMethod = TransferMethod.Http, Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/list.txt" };
                using var host = new HostedPlugin(config);
                // Written before the schedule so the test can show a failed transfer leaves the
                // existing list untouched.
                File.WriteAllText(config.HotListPermitPath, "former list");
                host.RaiseSchedule();
                Assert.Equal(new[] { FailEvent }, host.RaisedEvents);
                Assert.Equal("former list", File.ReadAllText(config.HotListPermitPath));
                // Confirms both requests reached the server within five seconds.
                Assert.True(server.Wait(5000));
            }
            finally
            {
                // In finally so the port is released even when an assertion fails.
                listener.Stop();
            }
        }

        [Fact]
        public void KeepBackupCopiesTheFormerListBeforeTheDownload()
        {
            var config = Http(ServeList(Content));
            config.KeepBackup = true;
            using var host = new HostedPlugin(config);
            File.WriteAllText(config.HotListPermitPath, "former list");
            host.RaiseSchedule();
            // The backup sits beside the list with a name starting "list.txt " and ending ".bak";
            // Single also asserts there is exactly one.
            var backup = Directory.GetFiles(host.Folder, "list.txt *.bak").Single();
            Assert.Equal("former list", File.ReadAllText(backup));
            Assert.Equal(Content, File.ReadAllText(config.HotListPermitPath));
        }

        [Fact]
        public void ConfigurationIsReadAgainOnlyWhenAnotherApplicationChangedTheRole()
        {
            using var host = new HostedPlugin(Http(ServeList(Content)));
            // Only the stored XML changes; the running plugin keeps its loaded configuration until
            // an invalidation makes it read this again.
            host.Role.EntityMappings[0].XmlInfo = new Config().Serialize(); // no schedule event any more

            // After invalidation with true the earlier configuration is still in effect, so the
            // schedule yields a success.
            host.Engine.InvalidateEntity(host.Role.Guid, true);
            host.RaiseSchedule();
            Assert.Equal(new[] { SuccessEvent }, host.RaisedEvents);

            // With false the emptied configuration is expected to be read, so no further success
            // is recorded.
            host.Engine.InvalidateEntity(host.Role.Guid, false);
            host.RaiseSchedule();
            Assert.Equal(new[] { SuccessEvent }, host.RaisedEvents);
        }

        [Fact]
        public void RestrictedPasswordWinsOverThePlaintextOne()
        {
            using var host = new HostedPlugin(Ftp(ServeList(Content), "wrong-password"));
            // The plaintext password is wrong, so a success shows the value under
            // PasswordEncryptionPassphraseKey is the one used.
            host.Role.RestrictedConfiguration.SetPrivateValue(SecretsGlobals.PasswordEncryptionPassphraseKey, SecureStringHelper.StringToSecureString(Env("HLP_FTP_PASSWORD")));
            host.RaiseSchedule();
            Assert.Equal(new[] { SuccessEvent }, host.RaisedEvents);
        }

        [Fact]
        public void SuccessfulDownloadSplitsASpecialListIntoFreshFiles()
        {
            // Adds a header line, a line with the unknown prefix X and a plate line to the two
            // standard lines.
            var config = Http(ServeList("HDR,EXTRACT\n" + Content + "X,UNKNOWN\nLP,PLT1,NM\n"));
            config.SpecialListTag = SpecialListTag.NCIC;
            using var host = new HostedPlugin(config);
            // A stale category file checks that files are rewritten even when no line belongs to
            // them.
            File.WriteAllText(Path.Combine(host.Folder, "NCIC_MissingPersons.txt"), "stale");
            host.RaiseSchedule();
            string Read(string name) => File.ReadAllText(Path.Combine(host.Folder, name)).Replace("\r", "");
            Assert.Equal("V,ABC123,TX\n", Read("NCIC_StolenVehicles.txt"));
            Assert.Equal("W,XYZ789,OK\n", Read("NCIC_WantedPersons.txt"));
            Assert.Equal("LP,PLT1,NM\n", Read("NCIC_StolenPlates.txt"));
            Assert.Equal("", Read("NCIC_MissingPersons.txt"));
            Assert.Equal(6, Directory.GetFiles(host.Folder).Length); // the list, its .tmp download and its four category files: none for HDR or X
        }

        [Fact]
        public void SplitThatCannotOpenACategoryFileClosesTheOthers()
        {
            var config = Http(ServeList(Content));
            config.SpecialListTag = SpecialListTag.NCIC;
            using var host = new HostedPlugin(config);
            // A directory with the file's name makes opening that category file fail.
            Directory.CreateDirectory(Path.Combine(host.Folder, "NCIC_WantedPersons.txt")); // the third category file can't be opened
            host.RaiseSchedule();
            // Opening with FileShare.None throws if the splitter still holds this earlier file
            // open.
            File.Open(Path.Combine(host.Folder, "NCIC_StolenVehicles.txt"), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }
    }

    public class SpecialListSplitterTests
    {
        [Theory]
        [InlineData(SpecialListTag.NCIC, typeof(NcicSpecialListSplitterStrategy))]
        [InlineData(SpecialListTag.TAGRDR, typeof(TagRdrSpecialListSplitterStrategy))]
        [InlineData(SpecialListTag.TCIC, typeof(TcicSpecialListSplitterStrategy))]
        [InlineData(SpecialListTag.MULES, typeof(MulesSpecialListSplitterStrategy))]
        [InlineData(SpecialListTag.ILISP, typeof(IllinoisIspSpecialListSplitterStrategy))]
        public void FactoryCreatesTheTagsStrategy(SpecialListTag tag, Type strategyType)
        {
            Assert.IsType(strategyType, SpecialListSplitterStrategyFactory.Create(tag));
        }

        [Fact]
        public void NoneHasNoStrategy()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => SpecialListSplitterStrategyFactory.Create(SpecialListTag.None));
        }

        [Fact]
        public void TagReaderListIsSplitByItsAlarmField()
        {
            var strategy = SpecialListSplitterStrategyFactory.Create(SpecialListTag.TAGRDR);
            // ProcessLine returns the category and the line; the line comes back unchanged,
            // surrounding spaces included.
            var (category, line) = strategy.ProcessLine("ABC123,TX, wanted ");
            Assert.Equal("TAGRDR_Wanted.txt", strategy.FileNamesPerFileAttributes[category]);
            Assert.Equal("ABC123,TX, wanted ", line);
            // A line without the alarm field maps to a category that has no file name.
            Assert.False(strategy.FileNamesPerFileAttributes.ContainsKey(strategy.ProcessLine("ABC123").Item1));
        }
    }
}
