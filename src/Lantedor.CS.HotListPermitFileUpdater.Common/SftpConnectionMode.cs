/*
 * Implicit values 0, 1 and 2; Config stores these members by name.
 */
namespace Lantedor.CS.HotListPermitFileUpdater.Common
{
    public enum SftpConnectionMode
    {
        UsernamePassword,
        UsernameCertificate,
        UsernamePasswordAndCertificate,
    }
}
