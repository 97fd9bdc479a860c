using Lantedor.CS.HotListPermitFileUpdater.ClientModule.ConfigurationControls;
using Lantedor.Sdk.Workspace.Modules;

namespace Lantedor.CS.HotListPermitFileUpdater.ClientModule
{
    /// <summary>
    /// The client module that the Config Tool loads: it registers the plug-in's config page.
    /// </summary>
    public class HotListPermitFileUpdaterModule : Module
    {
        #region Methods

        /// <summary>
        /// Each load registers a new config page instance with the workspace.
        /// </summary>
        public override void Load()
        {
            Workspace.Register(new HotListPermitFileUpdaterPropConfigPage());
        }

        #endregion
    }
}
