// Stand-in for Microsoft.Deployment.WindowsInstaller, which wraps msi.dll of Windows Installer.
// A Session exists only inside a running install: here the host creates it, its log is the console,
// and the installed products are those that the host registers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Deployment.WindowsInstaller
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CustomActionAttribute : Attribute
    {
    }

    public enum ActionResult
    {
        /// <summary>
        /// Only two results here; the library's ActionResult also has others, such as UserExit and
        /// SkipRemainingActions.
        /// </summary>
        Success,
        Failure,
    }

    public class Session
    {
        private readonly Dictionary<string, string> m_properties = new Dictionary<string, string>();

        public string this[string property]
        {
            get => m_properties.TryGetValue(property, out var value) ? value : string.Empty;
            set => m_properties[property] = value;
        }

        public void Log(string msg)
        {
            Console.WriteLine(msg);
        }
    }

    public class ProductInstallation
    {
        private static readonly List<(string UpgradeCode, ProductInstallation Product)> s_installedProducts = new List<(string, ProductInstallation)>();

        private ProductInstallation(Version productVersion, string installLocation)
        {
            ProductVersion = productVersion;
            InstallLocation = installLocation;
        }

        public Version ProductVersion { get; }

        public string InstallLocation { get; }

        public static IEnumerable<ProductInstallation> GetRelatedProducts(string upgradeCode)
        {
            return s_installedProducts.Where(installed => string.Equals(installed.UpgradeCode, upgradeCode, StringComparison.OrdinalIgnoreCase)).Select(installed => installed.Product).ToList();
        }

        /// <summary>Host: records a product as installed under an upgrade code.</summary>
        public static void Register(string upgradeCode, Version productVersion, string installLocation)
        {
            s_installedProducts.Add((upgradeCode, new ProductInstallation(productVersion, installLocation)));
        }
    }
}
