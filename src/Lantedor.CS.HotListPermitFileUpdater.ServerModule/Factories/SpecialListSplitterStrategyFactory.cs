/*
 * Returns a new splitter strategy for a special-list tag, with one concrete class for each of the
 * five listed tags. Each call builds a fresh instance, so strategies share no state between
 * splits.
 */
using System;
using Lantedor.CS.HotListPermitFileUpdater.Common.Enums;
using Lantedor.CS.HotListPermitFileUpdater.ServerModule.Strategies;

namespace Lantedor.CS.HotListPermitFileUpdater.ServerModule.Factories;

public static class SpecialListSplitterStrategyFactory
{
    public static ISpecialListSplitterStrategy Create(SpecialListTag specialListTag)
    {
        switch (specialListTag)
        {
            case SpecialListTag.NCIC:
                return new NcicSpecialListSplitterStrategy();
            case SpecialListTag.TAGRDR:
                return new TagRdrSpecialListSplitterStrategy();
            case SpecialListTag.TCIC:
                return new TcicSpecialListSplitterStrategy();
            case SpecialListTag.MULES:
                return new MulesSpecialListSplitterStrategy();
            case SpecialListTag.ILISP:
                return new IllinoisIspSpecialListSplitterStrategy();
            default:
                // Any other tag value lands here, such as an integer cast to the enum with no case
                // above, and fails before any splitting starts.
                throw new ArgumentOutOfRangeException(nameof(specialListTag), specialListTag, null);
        }
    }
}
