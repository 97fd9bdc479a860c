/*
 * xUnit tests of the Common library. A configuration saved into a role through DataManager must
 * load back unchanged and leave no transaction open. The regex validators must accept only their
 * own scheme and only names ending in .txt or .csv. The path splitter must separate the folder
 * from the file name. The SecureString helpers must round-trip and compare exactly.
 */
using System;
using Lantedor.CS.HotListPermitFileUpdater.Common;
using Lantedor.CS.HotListPermitFileUpdater.Common.CommonAPI;
using Lantedor.CS.HotListPermitFileUpdater.Common.Enums;
using Lantedor.CS.HotListPermitFileUpdater.Common.Helpers;
using Lantedor.CS.HotListPermitFileUpdater.Common.Validators;
using Lantedor.Sdk;
using Lantedor.Sdk.Entities;
using Xunit;

namespace HotListPermitFileUpdater.Tests
{
    public class CommonTests
    {
        [Fact]
        public void ConfigurationSavedIntoTheRoleIsReadBack()
        {
            var engine = new Engine();
            var role = new Role();
            // Fields are set away from their defaults, including a hot list entry, so the round
            // trip has more than defaults to preserve.
            var config = new Config { Url = "http://example.test/list.txt", ScheduleEvent = 3, TransferMethod = TransferMethod.Sftp, SpecialListTag = SpecialListTag.MULES, KeepBackup = true };
            config.HotListPermitList.Add(Guid.NewGuid());

            DataManager.SaveConfigUI(config, role, engine);
            var loaded = DataManager.LoadConfig(role, engine);

            // Comparing the serialized text checks every serialized field in one assertion.
            Assert.Equal(config.Serialize(), loaded.Serialize());
            Assert.Equal(SpecialListTag.MULES, loaded.SpecialListTag);
            // A transaction left open would make the next CreateTransaction on this engine throw.
            Assert.False(engine.TransactionManager.IsTransactionActive);
        }

        [Fact]
        public void HostPatternsAcceptOnlyTheirScheme()
        {
            Assert.True(RegexValidators.isUrlRegex("https://lists.example.com:8443/hot"));
            // Each pattern rejects another scheme even when the host part is valid.
            Assert.False(RegexValidators.isUrlRegex("ftp://lists.example.com"));
            Assert.True(RegexValidators.isFtpRegex("ftp://127.0.0.1:21/lists"));
            Assert.False(RegexValidators.isFtpRegex("sftp://127.0.0.1"));
            Assert.True(RegexValidators.isSftpRegex("sftp://lists.example.com:2222"));
            Assert.False(RegexValidators.isSftpRegex("https://lists.example.com"));
        }

        [Fact]
        public void OnlyTxtOrCsvNamesAreLists()
        {
            Assert.True(RegexValidators.IsTxtOrCsvRegex("hot_list-1.TXT"));
            Assert.True(RegexValidators.IsTxtOrCsvRegex("/home/lists/permits.csv"));
            // The extension has to end the name, so a double extension ending in .exe fails.
            Assert.False(RegexValidators.IsTxtOrCsvRegex("list.txt.exe"));
            // A bare extension with no name before the dot is rejected.
            Assert.False(RegexValidators.IsTxtOrCsvRegex(".txt"));
        }

        [Fact]
        public void PathSplitsIntoFolderAndFileName()
        {
            // The split is at the last separator, so the scheme, host and port remain in the
            // folder part.
            Assert.Equal(("http://host:80/dir", "list.txt"), PathSplitterHelper.SplitFilenameAndPath("http://host:80/dir/list.txt"));
            // Backslashes come back as forward slashes in the folder part.
            Assert.Equal(("C:/lists", "hot.csv"), PathSplitterHelper.SplitFilenameAndPath(@"C:\lists\hot.csv"));
        }

        [Fact]
        public void SecureStringsRoundTripAndCompare()
        {
            var secret = SecureStringHelper.StringToSecureString("p@ss");
            Assert.Equal("p@ss", SecureStringHelper.SecureStringToString(secret));
            Assert.True(SecureStringHelper.AreSecureStringsEqual(secret, SecureStringHelper.StringToSecureString("p@ss")));
            // The comparison is case-sensitive: "P@ss" differs from "p@ss".
            Assert.False(SecureStringHelper.AreSecureStringsEqual(secret, SecureStringHelper.StringToSecureString("P@ss")));
        }
    }
}
