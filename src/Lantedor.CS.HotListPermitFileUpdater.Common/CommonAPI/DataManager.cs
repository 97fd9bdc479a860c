/*
 * Stores a role's Config as XML in the role's first entity mapping and reads it back from there.
 * SaveConfigUI replaces all of the role's mappings inside an SDK transaction, so LoadConfig later
 * finds the saved XML at index 0.
 */
using Lantedor.Sdk;
using Lantedor.Sdk.Entities;

namespace Lantedor.CS.HotListPermitFileUpdater.Common.CommonAPI
{
    public class DataManager
    {

        #region Methods

        public static Config LoadConfig(Role role, IEngine sdk)
        {
            // A role with a null or empty mapping list yields null rather than a default Config,
            // and only the first mapping is ever read.
            if (role.EntityMappings != null && role.EntityMappings.Count > 0)
            {
                return Config.Deserialize(role.EntityMappings[0].XmlInfo);
            }
            return null;
        }

        public static void SaveConfigUI(Config config, Role role, IEngine sdk)
        {
            var map = new EntityMapping
            {
                XmlInfo = config.Serialize(),
                LocalEntityId = role.Guid,
                RoleId = role.Guid
            };

            var entityMaps = new System.Collections.Generic.List<EntityMapping> { map };

            sdk.TransactionManager.CreateTransaction();
            // The whole list is replaced, so any earlier mappings on the role are dropped when the
            // transaction commits.
            role.EntityMappings = entityMaps;
            sdk.TransactionManager.CommitTransaction(true);

            role.SpecificConfiguration = "test";
        }

        #endregion Methods
    }
}
