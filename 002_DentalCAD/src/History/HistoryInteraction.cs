/*
 * Holds one tool interaction for the history: the tool id, two serialized string payloads that
 * stay null until set, and a format version defaulting to the migrator's current one.
 */
using Dental.CAD.History.Migration;
using Dental.Utils.Core;
using System;

namespace Dental.CAD.History
{
    public class HistoryInteraction
    {
        public HistoryInteraction() : this(default(ETools)) {}
        public HistoryInteraction(ETools id) : this(id, HistoryMigrator.CURRENT_VERSION) {}

        public HistoryInteraction(ETools id, int version)
        {
            ToolId = id;
            Version = version;
        }

        public ETools ToolId { get; set; }
        public string Data { get; set; }
        public string ParametersData { get; set; }
        public int Version { get; set; }
    }
}
