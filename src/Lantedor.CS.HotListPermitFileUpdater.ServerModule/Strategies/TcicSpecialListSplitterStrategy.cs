namespace Lantedor.CS.HotListPermitFileUpdater.ServerModule.Strategies
{
    /// <summary>
    /// TCIC extract: pipe-delimited records whose first field is the file code.
    /// </summary>
    public class TcicSpecialListSplitterStrategy : DelimitedSpecialListSplitterStrategy
    {
        /// <summary>
        /// This list is pipe-delimited with the file code in field 0, and its files are prefixed
        /// TCIC_.
        /// </summary>
        public TcicSpecialListSplitterStrategy() : base('|', 0, FileNamesPerFileCode("TCIC"))
        {
        }
    }
}
