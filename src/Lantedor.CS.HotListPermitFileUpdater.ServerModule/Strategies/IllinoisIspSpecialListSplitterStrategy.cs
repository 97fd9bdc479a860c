namespace Lantedor.CS.HotListPermitFileUpdater.ServerModule.Strategies
{
    /// <summary>
    /// Illinois State Police extract: comma-delimited records whose first field is the file code.
    /// </summary>
    public class IllinoisIspSpecialListSplitterStrategy : DelimitedSpecialListSplitterStrategy
    {
        /// <summary>
        /// This list is comma-delimited with the file code in field 0, and its files are prefixed
        /// ILISP_.
        /// </summary>
        public IllinoisIspSpecialListSplitterStrategy() : base(',', 0, FileNamesPerFileCode("ILISP"))
        {
        }
    }
}
