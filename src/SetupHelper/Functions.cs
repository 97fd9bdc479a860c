/*
 * Helpers that let the custom actions log, read and write properties the same way whether they
 * hold an MSI Session or an ISuiteExtension COM object. Each helper tests the object's runtime
 * type and calls the matching API, and an object of neither type is ignored.
 */
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.Runtime.InteropServices;

namespace SetupHelper
{
    internal static class Functions
    {
        /// <summary>
        /// Return codes for the instance custom actions; the actions shown only ever return
        /// ErrorSuccess.
        /// </summary>
        internal const uint ErrorInstallFailure = 1603;
        internal const uint ErrorSuccess = 0;

        internal static void LogInfo(object sessionObject, string message)
        {
            (sessionObject as Session)?.Log(message);
            (sessionObject as ISuiteExtension)?.LogInfo(message);
        }

        internal static string GetProperty(object sessionObject, string propertyName)
        {
            // Stays empty when the object is neither a Session nor an ISuiteExtension.
            string propertyValue = string.Empty;
            if (sessionObject is Session session)
            {
                propertyValue = session[propertyName];
            }

            // Tested after Session, so for an object matching both types the suite value is the
            // one returned.
            if (sessionObject is ISuiteExtension suiteExtension)
            {
                propertyValue = suiteExtension.get_Property(propertyName);
            }

            return propertyValue;
        }

        internal static void SetProperty(object sessionObject, string propertyName, string propertyValue)
        {
            if (sessionObject is Session session)
            {
                session[propertyName] = propertyValue;
            }

            (sessionObject as ISuiteExtension)?.set_Property(propertyName, propertyValue);
        }
    }

    [Guid("BAFAEAED-08C6-4679-B94E-487A4D89DE63")]
    [TypeLibType(4288)]
    internal interface ISuiteExtension
    {
        [DispId(1)]
        string get_Attribute([MarshalAs(UnmanagedType.BStr)] string bstrName);

        [DispId(2)]
        void LogInfo([MarshalAs(UnmanagedType.BStr)] string bstr);

        /// <summary>
        /// Shares dispatch id 3 with set_Property, so both act as the read and the write of the
        /// same dispatch property.
        /// </summary>
        [DispId(3)]
        string get_Property([MarshalAs(UnmanagedType.BStr)] string bstrName);

        [DispId(3)]
        void set_Property([MarshalAs(UnmanagedType.BStr)] string bstrName, [MarshalAs(UnmanagedType.BStr)] string bstrValue);

        [DispId(4)]
        string FormatProperty([MarshalAs(UnmanagedType.BStr)] string bstrValue);

        [DispId(5)]
        string ResolveString([MarshalAs(UnmanagedType.BStr)] string bstrStringId);
    }
}
