// Stand-in for the Lantedor SDK: the Config Tool's workspace, its config pages and the client module it loads.
using System;
using System.Windows;
using Lantedor.Sdk.Enums;
using Lantedor.Sdk.Workspace.Pages;

namespace Lantedor.Sdk.Workspace
{
    public class Workspace
    {
        public Workspace(IEngine sdk)
        {
            Sdk = sdk;
        }

        public IEngine Sdk { get; }

        public void Register(ConfigPage page)
        {
            page.Workspace = this;
            page.Initialize();
        }
    }
}

namespace Lantedor.Sdk.Workspace.Modules
{
    public abstract class Module
    {
        public Workspace Workspace { get; set; }

        public abstract void Load();
    }
}

namespace Lantedor.Sdk.Workspace.Pages
{
    public abstract class ConfigPage : DependencyObject
    {
        public UIElement View { get; protected set; }

        public bool IsDirty { get; protected set; }

        public bool IsVisible { get; protected set; }

        public Workspace Workspace { get; internal set; }

        protected abstract EntityType EntityType { get; }

        protected abstract Guid Entity { set; }

        protected abstract void Activate();

        protected abstract void Deactivate();

        protected internal abstract void Initialize();

        protected abstract void Refresh();

        protected abstract void Save();
    }
}
