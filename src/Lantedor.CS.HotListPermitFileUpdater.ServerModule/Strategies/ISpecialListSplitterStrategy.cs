/*
 * Per-tag splitter contract: file names keyed by attribute, and a line transform that returns two
 * strings.
 */
using System;
using System.Collections.Generic;

namespace Lantedor.CS.HotListPermitFileUpdater.ServerModule.Strategies
{
    public interface ISpecialListSplitterStrategy
    {
        IDictionary<string, string> FileNamesPerFileAttributes { get; }

        ValueTuple<string, string> ProcessLine(string line);
    }
}
