/*
 * Custom actions that a Windows Installer setup calls to read and write installer properties.
 * CustomActionPlaceHolder takes an MSI Session, while the three instance methods take a COM
 * dispatch object, which GetExtensionFromDispatch casts to ISuiteExtension before any property is
 * touched. ExtractMajorMinorVersions splits ProductVersion into major, minor and build properties.
 * GetPreviousInstallationVersion stores the highest version among products related by upgrade
 * code, and GetPreviousInstallationPathSuite copies the install folder of a single related product
 * into two directory properties. The instance methods catch and log exceptions raised inside their
 * try blocks and return Functions.ErrorSuccess anyway, so such errors never fail the install.
 */
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace SetupHelper
{
    public class CustomActions
    {
        /// <summary>
        /// Runs against a Session and returns Failure only if writing to the session log throws;
        /// otherwise it logs and returns Success.
        /// </summary>
        [CustomAction]
        public static ActionResult CustomActionPlaceHolder(Session session)
        {
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            // This is just a place holder. If you do a find on the CustomActionPlaceHolder that is
            // how you'll find this place.
            try
            {
                session.Log("Begin CustomActionPlaceHolder...");
            }
            catch (Exception e)
            {
                Functions.LogInfo(session, "CustomActionPlaceHolder: failed with an exception: " + e.Message + ".");
                return ActionResult.Failure;
            }

            Functions.LogInfo(session, "CustomActionPlaceHolder: Successfully replaced the settings in appsettings.json file");
            return ActionResult.Success;
        }

        // VERSION AND DIRECTIONS related custom actions:
        public uint ExtractMajorMinorVersions(object pDispatch)
        {
            // Called before the try block, so a dispatch object that is not a COM object throws
            // out of this method instead of being logged.
            ISuiteExtension suiteExtension = GetExtensionFromDispatch(pDispatch);
            try
            {
                string productVersion = Functions.GetProperty(suiteExtension, "ProductVersion");
                Functions.LogInfo(suiteExtension, "ExtractMajorMinorVersions: DEBUG-> The ProductVersion is: '" + productVersion + "'");
                // An empty or whitespace version leaves all three version properties untouched and
                // only logs.
                if (!string.IsNullOrWhiteSpace(productVersion))
                {
                    var versionNumbers = productVersion.Split('.');
                    string majorVersionNumber = versionNumbers[0];
                    string minorVersionNumber = versionNumbers[1];
                    string buildVersionNumber = versionNumbers[2];

                    Functions.LogInfo(suiteExtension, "ExtractMajorMinorVersions: Major version is: " + majorVersionNumber + ", minor version is: " + minorVersionNumber + ", build version is: " + buildVersionNumber);
                    Functions.SetProperty(suiteExtension, "ProductMajorVersion", majorVersionNumber);
                    Functions.SetProperty(suiteExtension, "ProductMinorVersion", minorVersionNumber);
                    Functions.SetProperty(suiteExtension, "ProductBuildVersion", buildVersionNumber);
                }
                else
                {
                    Functions.LogInfo(suiteExtension, "ExtractMajorMinorVersions: DEBUG-> Could not find ProductVersion in the installer.");
                }
            }
            catch (Exception e)
            {
                Functions.LogInfo(suiteExtension, "ExtractMajorMinorVersions: DEBUG-> failed with an exception: " + e.Message + ".");
            }

            return Functions.ErrorSuccess;
        }

        public uint GetPreviousInstallationVersion(object pDispatch)
        {
            ISuiteExtension suiteExtension = GetExtensionFromDispatch(pDispatch);
            try
            {
                // A caller-set property can choose which upgrade code is searched; an empty value
                // falls back to the package's own UpgradeCode.
                string upgradeCode = Functions.GetProperty(suiteExtension, "GETPREVIOUSINSTALLATIONVERSION_UPGRADECODE");
                if (string.IsNullOrEmpty(upgradeCode))
                {
                    upgradeCode = Functions.GetProperty(suiteExtension, "UpgradeCode");
                }

                // This is the baseline every related version is compared against, so a non-null
                // but empty enumeration still sets OLD_PRODUCT_VERSION to "0.0.0".
                Version latestOlderVersion = new Version("0.0.0");
                var relatedOlderInstallations = ProductInstallation.GetRelatedProducts(upgradeCode);
                if (relatedOlderInstallations != null)
                {
                    foreach (ProductInstallation relatedOlderInstallation in relatedOlderInstallations)
                    {
                        Functions.LogInfo(suiteExtension, $"GetPreviousInstallationVersion: DEBUG-> Older version: '{relatedOlderInstallation.ProductVersion}' found.");

                        // Version compares numerically field by field, so 1.10.0 beats 1.9.5 where
                        // a plain string comparison would not.
                        if (relatedOlderInstallation.ProductVersion > latestOlderVersion)
                        {
                            latestOlderVersion = relatedOlderInstallation.ProductVersion;
                            Functions.LogInfo(suiteExtension, $"GetPreviousInstallationVersion: DEBUG->New latest older version '{latestOlderVersion}' found.");
                        }
                    }

                    Functions.SetProperty(suiteExtension, "OLD_PRODUCT_VERSION", latestOlderVersion.ToString());
                    Functions.LogInfo(suiteExtension, $"GetPreviousInstallationVersion: DEBUG-> OLD_PRODUCT_VERSION: '{latestOlderVersion}'");
                }
                else
                {
                    Functions.LogInfo(suiteExtension, "GetPreviousInstallationVersion: DEBUG-> No older version found.");
                }
            }
            catch (Exception e)
            {
                Functions.LogInfo(suiteExtension, "GetPreviousInstallationVersion: DEBUG-> failed with an exception: " + e.Message + ".");
            }

            return Functions.ErrorSuccess;
        }

        /// <summary>
        /// Copies the old install folder only when exactly one related product is installed and its
        /// InstallLocation exists as a directory.
        /// </summary>
        public uint GetPreviousInstallationPathSuite(object sessionObject)
        {
            //this function works for SUITE
            ISuiteExtension suiteExtension = GetExtensionFromDispatch(sessionObject);
            if (suiteExtension == null)
            {
                throw new ArgumentNullException(nameof(suiteExtension));
            }

            Functions.LogInfo(suiteExtension, "GetPreviousInstallationPathSuite: DEBUG-> GetPreviousInstallationPathSuite called");
            try
            {
                var upgradeCode = Functions.GetProperty(suiteExtension, "UpgradeCode");
                var installedProductsRelatedToUpgradeCode = ProductInstallation.GetRelatedProducts(upgradeCode).ToList();
                // Zero related products and several related products both take the else branch and
                // leave the directory properties unset.
                if (installedProductsRelatedToUpgradeCode.Count == 1)
                {
                    var productInstallation = installedProductsRelatedToUpgradeCode.ElementAt(0);
                    // Directory.Exists returns false for a null or empty path, so a product with
                    // no recorded location is skipped, and neither property is set nor any message
                    // logged.
                    if (System.IO.Directory.Exists(productInstallation.InstallLocation))
                    {
                        Functions.SetProperty(suiteExtension, "OLDDIR_PLUGIN", productInstallation.InstallLocation);
                        Functions.SetProperty(suiteExtension, "ISInstallDir_HotlistPermitUpdater", productInstallation.InstallLocation);
                        Functions.LogInfo(suiteExtension, "GetPreviousInstallationPathSuite: DEBUG->Older version found at: " + productInstallation.InstallLocation + ".");
                    }
                }
                else
                {
                    Functions.LogInfo(suiteExtension, "GetPreviousInstallationPathSuite: DEBUG->No older version found.");
                }
            }
            catch (Exception e)
            {
                Functions.LogInfo(suiteExtension, "GetPreviousInstallationPathSuite: DEBUG-> failed with an exception: " + e.Message + ".");
            }
            // Reached after the catch as well, so this line is logged even when the try block
            // failed.
            Functions.LogInfo(suiteExtension, "GetPreviousInstallationPathSuite succeeded...");
            return Functions.ErrorSuccess;
        }

        /// <summary>
        /// Accepts only COM objects and throws ContextMarshalException for anything else, then
        /// casts the object to ISuiteExtension.
        /// </summary>
        private ISuiteExtension GetExtensionFromDispatch(object suiteDispatch)
        {
            if (!Marshal.IsComObject(suiteDispatch))
            {
                throw new ContextMarshalException("Invalid dispatch object passed to CLR method");
            }

            return (ISuiteExtension)suiteDispatch;
        }
    }
}
