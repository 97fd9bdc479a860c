using System;
using System.Collections.Generic;

namespace Lantedor.CS.HotListPermitFileUpdater.ServerModule.Strategies
{
    /// <summary>
    /// A special list whose records are delimited lines, one of whose fields is the record's category.
    /// </summary>
    public abstract class DelimitedSpecialListSplitterStrategy : ISpecialListSplitterStrategy
    {
        #region Fields

        private readonly char _delimiter;
        private readonly int _categoryFieldIndex;

        #endregion

        #region Constructor

        protected DelimitedSpecialListSplitterStrategy(char delimiter, int categoryFieldIndex, IDictionary<string, string> fileNamesPerFileAttributes)
        {
            _delimiter = delimiter;
            _categoryFieldIndex = categoryFieldIndex;
            // The copy matches categories ignoring case, so "v" selects the "V" file. A map with
            // two keys that differ only in case throws here.
            FileNamesPerFileAttributes = new Dictionary<string, string>(fileNamesPerFileAttributes, StringComparer.OrdinalIgnoreCase);
        }

        #endregion

        #region Properties

        public IDictionary<string, string> FileNamesPerFileAttributes { get; }

        #endregion

        #region Methods

        /// <summary>
        /// The files of a crime-information extract, per file code: stolen vehicle, stolen license plate, wanted person, missing person.
        /// </summary>
        protected static IDictionary<string, string> FileNamesPerFileCode(string listName)
        {
            // Each call builds a new map. For example, "NCIC" gives NCIC_StolenVehicles.txt for
            // code V.
            return new Dictionary<string, string>
            {
                { "V", listName + "_StolenVehicles.txt" },
                { "LP", listName + "_StolenPlates.txt" },
                { "W", listName + "_WantedPersons.txt" },
                { "M", listName + "_MissingPersons.txt" },
            };
        }

        public ValueTuple<string, string> ProcessLine(string line)
        {
            var fields = line.Split(_delimiter);
            // The field is trimmed, so "V ,ABC" on a comma gives "V". A line with no field at the
            // index gives an empty category.
            var fileAttribute = fields.Length > _categoryFieldIndex ? fields[_categoryFieldIndex].Trim() : string.Empty;
            // The whole line is written out unchanged, with its category field still in it.
            return (fileAttribute, line);
        }

        #endregion
    }
}
