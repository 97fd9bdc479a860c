/*
 * Case-insensitive pattern checks for HTTP(S), FTP and SFTP addresses and for .txt or .csv file
 * names. Each method passes its argument straight to Regex.IsMatch, which throws on null input.
 */
using System.Text.RegularExpressions;

namespace Lantedor.CS.HotListPermitFileUpdater.Common.Validators
{
	public static class RegexValidators
	{
		#region Fields

		/// <summary>
		/// The pattern is anchored only at the start, so text after the last segment is still
		/// accepted; a match needs a final segment that has no slash or whitespace.
		/// </summary>
		private static Regex _urlRegex = new Regex(@"^(http(s)?):\/\/([a-zA-Z0-9][.\-_~]?)+(:[0-9]{1,5})?(\/([a-zA-Z0-9][.\-_~\/]?)+)*\/?[^\s\/]+",
		  RegexOptions.IgnoreCase | RegexOptions.Compiled);

		/// <summary>
		/// Allows an optional third slash, and segments may not contain &lt;, &gt;, :, ", \, |, ?
		/// or *.
		/// </summary>
		private static Regex _ftpRegex = new Regex(@"^ftp:\/\/\/?(?>[^<>:""\\\/|?*]+\/?)*[^\s\/]+"
		  , RegexOptions.IgnoreCase | RegexOptions.Compiled);

		private static Regex _sftpRegex = new Regex(@"^sftp:\/\/\/?(?>[^<>:""\\\/|?*]+\/?)*[^\s\/]+"
		  , RegexOptions.IgnoreCase | RegexOptions.Compiled);
		/// <summary>
		/// Anchored only at the end: the name must end in .txt or .csv preceded by at least one
		/// letter, digit, hyphen or underscore, so "my file.csv" matches.
		/// </summary>
		private static Regex _txtOrCsvRegex = new Regex(@"([a-z0-9-_])+\.(?:txt|csv)$"
			, RegexOptions.IgnoreCase | RegexOptions.Compiled);

		#endregion Fields

		#region Methods

		public static bool isUrlRegex(string url)
		{
			return _urlRegex.IsMatch(url);
		}

		public static bool isFtpRegex(string url)
		{
			return _ftpRegex.IsMatch(url);
		}

		public static bool isSftpRegex(string url)
		{
			return _sftpRegex.IsMatch(url);
		}

		public static bool IsTxtOrCsvRegex(string filename)
		{
			return _txtOrCsvRegex.IsMatch(filename);
		}

		#endregion Methods
	}
}
