/*
 * Converts between SecureString and plain strings, and compares two SecureStrings by converting
 * both to plain text first.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;

namespace Lantedor.CS.HotListPermitFileUpdater.Common.Helpers
{
	public static class SecureStringHelper
	{
		#region Methods

		public static string SecureStringToString(SecureString value)
		{
			IntPtr valuePtr = IntPtr.Zero;
			try
			{
				valuePtr = Marshal.SecureStringToBSTR(value);
				return Marshal.PtrToStringBSTR(valuePtr);
			}
			finally
			{
				// Runs even if the conversion throws, so the unmanaged BSTR copy is always
				// released.
				Marshal.FreeBSTR(valuePtr);
			}
		}

		public static SecureString StringToSecureString(string value)
		{
			// NetworkCredential builds its SecurePassword from the plain string; the user name is
			// irrelevant.
			return new NetworkCredential("", value).SecurePassword;
		}

		public static bool AreSecureStringsEqual(SecureString value1, SecureString value2)
		{
			var value1Str = SecureStringToString(value1);
			var value2Str = SecureStringToString(value2);
			// string.Equals is an ordinal, case-sensitive comparison.
			return value1Str.Equals(value2Str);
		}

		#endregion Methods
	}
}
