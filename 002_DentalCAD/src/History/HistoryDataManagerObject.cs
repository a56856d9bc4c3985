/*
 * Pairs a serialized data string with its format version; new instances default to the migrator's
 * current version and an empty, non-null Data.
 */
using Dental.CAD.History.Migration;
using System;

namespace Dental.CAD.History
{
    public class HistoryDataManagerObject
    {
        public HistoryDataManagerObject() : this(HistoryMigrator.CURRENT_VERSION) {}

        public HistoryDataManagerObject(int version)
        {
            Version = version;
            Data = string.Empty;
        }

        public int Version { get; set; }
        public string Data { get; set; }
    }
}
