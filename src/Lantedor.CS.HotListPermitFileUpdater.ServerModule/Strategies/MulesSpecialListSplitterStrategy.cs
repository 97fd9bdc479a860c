namespace Lantedor.CS.HotListPermitFileUpdater.ServerModule.Strategies
{
    /// <summary>
    /// MULES extract: pipe-delimited records whose first field is the file code.
    /// </summary>
    public class MulesSpecialListSplitterStrategy : DelimitedSpecialListSplitterStrategy
    {
        /// <summary>
        /// This list is pipe-delimited with the file code in field 0, and its files are prefixed
        /// MULES_.
        /// </summary>
        public MulesSpecialListSplitterStrategy() : base('|', 0, FileNamesPerFileCode("MULES"))
        {
        }
    }
}
