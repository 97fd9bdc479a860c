using System.Collections.Generic;

namespace Lantedor.CS.HotListPermitFileUpdater.ServerModule.Strategies
{
    /// <summary>
    /// Tag reader list: comma-delimited records plate,state,alarm, whose third field is the alarm (STOLEN, WANTED, AMBER).
    /// </summary>
    public class TagRdrSpecialListSplitterStrategy : DelimitedSpecialListSplitterStrategy
    {
        /// <summary>
        /// The category is field 2, so "ABC123,IL,stolen" goes to TAGRDR_Stolen.txt. A line with
        /// fewer than three fields is dropped.
        /// </summary>
        public TagRdrSpecialListSplitterStrategy()
            : base(',', 2, new Dictionary<string, string>
            {
                { "STOLEN", "TAGRDR_Stolen.txt" },
                { "WANTED", "TAGRDR_Wanted.txt" },
                { "AMBER", "TAGRDR_AmberAlert.txt" },
            })
        {
        }
    }
}
