/*
 * Special list tags with explicit values; 4 is not assigned.
 */
namespace Lantedor.CS.HotListPermitFileUpdater.Common.Enums
{
    public enum SpecialListTag
    {
        None = 0,
        NCIC = 1,
        TAGRDR = 2,
        TCIC = 3,
        MULES = 5,
        ILISP = 6,
    }
}
