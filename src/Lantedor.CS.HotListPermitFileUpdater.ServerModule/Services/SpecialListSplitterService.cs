/*
 * Splits a downloaded special list into one file per category, using the strategy built for the
 * list's tag. Each line's category selects an output file through the strategy's map. Lines whose
 * category is not in the map are counted and left out. The output files go in the list's own
 * folder and are overwritten on every split.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lantedor.CS.HotListPermitFileUpdater.Common.Enums;
using Lantedor.CS.HotListPermitFileUpdater.ServerModule.Factories;
using Lantedor.Sdk.Diagnostics.Logging.Core;

namespace Lantedor.CS.HotListPermitFileUpdater.ServerModule.Services
{
    public class SpecialListSplitterService
    {
        #region Methods

        /// <summary>
        /// Splits the downloaded list into one file per category, beside the list; the files are written anew.
        /// </summary>
        public void Split(SpecialListTag specialListTag, string hotListPermitPath, Logger logger)
        {
            // The None tag means no splitting, so no output file is created or emptied.
            if (specialListTag == SpecialListTag.None)
            {
                return;
            }

            var strategy = SpecialListSplitterStrategyFactory.Create(specialListTag);
            // For a list path of C:\lists\hot.txt with the NCIC tag, this gives C:\lists, and the
            // files are written there, such as C:\lists\NCIC_StolenVehicles.txt.
            var folderPath = Path.GetDirectoryName(Path.GetFullPath(hotListPermitPath));
            var writers = new Dictionary<string, StreamWriter>();
            var skippedLines = 0;
            try
            {
                // Distinct stops two categories that share a file name from opening it twice,
                // which Add would reject.
                foreach (var fileName in strategy.FileNamesPerFileAttributes.Values.Distinct())
                {
                    // Passing false truncates the file, so every mapped file is rewritten, even
                    // one that gets no lines.
                    writers.Add(fileName, new StreamWriter(Path.Combine(folderPath, fileName), false));
                }

                foreach (var line in File.ReadLines(hotListPermitPath))
                {
                    var (fileAttribute, lineToWrite) = strategy.ProcessLine(line);
                    // In the delimited strategies the map ignores case, so "lp" matches "LP". A
                    // line too short to hold the category field yields an empty category and is
                    // skipped.
                    if (strategy.FileNamesPerFileAttributes.TryGetValue(fileAttribute, out var fileName))
                    {
                        writers[fileName].WriteLine(lineToWrite);
                    }
                    else
                    {
                        skippedLines++;
                    }
                }
            }
            finally
            {
                // Closes every writer opened so far, even when opening or reading throws; in that
                // case the exception propagates and no summary is logged.
                foreach (var writer in writers.Values)
                {
                    writer.Dispose();
                }
            }

            logger.TraceInformation("The " + specialListTag + " list " + hotListPermitPath + " has been split into " + string.Join(", ", writers.Keys) + " in " + folderPath + ". Lines without a known category left out : " + skippedLines);
        }

        #endregion Methods
    }
}
