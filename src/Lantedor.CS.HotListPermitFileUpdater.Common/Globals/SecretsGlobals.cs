/*
 * Holds three fixed, get-only key strings, one each for the password, the SFTP password and the
 * SFTP certificate passphrase settings.
 */
namespace Lantedor.CS.HotListPermitFileUpdater.Common.Globals
{
	public static class SecretsGlobals
	{
		#region Properties

		public static string PasswordEncryptionPassphraseKey { get; } = "PasswordPassphrase";
		public static string SftpPasswordEncryptionPassphraseKey { get; } = "SftpPasswordPassphrase";
		public static string SftpCertificatePassphraseEncryptionPassphraseKey { get; } = "SftpCertificatePassphrasePassphrase";

		#endregion Properties
	}
}
