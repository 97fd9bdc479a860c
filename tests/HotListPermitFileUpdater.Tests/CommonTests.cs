using System;
using Lantedor.CS.HotListPermitFileUpdater.Common;
using Lantedor.CS.HotListPermitFileUpdater.Common.CommonAPI;
using Lantedor.CS.HotListPermitFileUpdater.Common.Enums;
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
            var config = new Config { Url = "http://example.test/list.txt", ScheduleEvent = 3, TransferMethod = TransferMethod.Sftp, SpecialListTag = SpecialListTag.MULES, KeepBackup = true };
            config.HotListPermitList.Add(Guid.NewGuid());

            DataManager.SaveConfigUI(config, role, engine);
            var loaded = DataManager.LoadConfig(role, engine);

            Assert.Equal(config.Serialize(), loaded.Serialize());
            Assert.Equal(SpecialListTag.MULES, loaded.SpecialListTag);
            Assert.False(engine.TransactionManager.IsTransactionActive);
        }
    }
}
