/*
 * 419430400 bytes is 400 × 1024 × 1024, that is, 400 MiB.
 */
namespace Lantedor.CS.HotListPermitFileUpdater.Common.Globals
{
    public static class FileGlobals
	{
		#region Constants

		public const long MaxFileSizeInBytes = 419430400;

		#endregion Constants
	}
}
