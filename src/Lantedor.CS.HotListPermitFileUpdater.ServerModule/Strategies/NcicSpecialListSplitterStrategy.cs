namespace Lantedor.CS.HotListPermitFileUpdater.ServerModule.Strategies
{
    /// <summary>
    /// NCIC extract: comma-delimited records whose first field is the file code.
    /// </summary>
    public class NcicSpecialListSplitterStrategy : DelimitedSpecialListSplitterStrategy
    {
        /// <summary>
        /// This list is comma-delimited with the file code in field 0, and its files are prefixed
        /// NCIC_.
        /// </summary>
        public NcicSpecialListSplitterStrategy() : base(',', 0, FileNamesPerFileCode("NCIC"))
        {
        }
    }
}
