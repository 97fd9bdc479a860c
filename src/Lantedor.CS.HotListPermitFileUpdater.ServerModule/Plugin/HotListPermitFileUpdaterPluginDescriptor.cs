/*
 * Describes the plugin to the host: a fixed identifier, a display name, a description and an empty
 * default configuration. The plugin class points to this type through its PluginProperty
 * attribute.
 */
using System;
using Lantedor.Sdk.Plugin;

namespace Lantedor.CS.HotListPermitFileUpdater.ServerModule.Plugin
{
    public class HotListPermitFileUpdaterPluginDescriptor : PluginDescriptor
    {
        #region Fields

        public static readonly Guid PluginIdentifier = new Guid("{DD99D308-EC75-43BA-A8BB-52BA01752D95}");

        #endregion

        #region Properties

        public override string Description => "HotList Permit File Updater Plugin";

        public override string Name => "HotList Permit File Updater";

        public override Guid PluginGuid => PluginIdentifier;

        public override string SpecificDefaultConfig => string.Empty;

        #endregion
    }
}
