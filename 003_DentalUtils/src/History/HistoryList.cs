using System;
using System.Collections.Generic;

namespace Dental.Utils.History
{
    /// <summary>
    /// The history data file of a scene: the format version, the scene name, the saved state of the
    /// data manager and the steps and tool actions in the order they were done.
    /// </summary>
    public class HistoryList
    {
        public HistoryList(int version)
        {
            Version = version;
        }

        /// <summary>
        /// Older files are brought up to the current version by the history migrator.
        /// </summary>
        public int Version { get; set; }

        public string? Name { get; set; }

        public string? Data { get; set; }

        /// <summary>
        /// Starts empty, so a migrated list can be filled entry by entry.
        /// </summary>
        public List<HistoryObject> HistoryObjects { get; set; } = new();
    }

    /// <summary>
    /// One entry of a history list: a step (isStep) or a tool action, whose state is kept in the
    /// file numbered FileIndex.
    /// </summary>
    public class HistoryObject
    {
        public string? Title { get; set; }

        public string? StepDisplayInformation { get; set; }

        public string? BreadcrumbDisplayInformation { get; set; }

        public DateTime TimestampUTC { get; set; }

        public bool isStep { get; set; }

        /// <summary>
        /// Set for tool actions only.
        /// </summary>
        public string? Id { get; set; }

        /// <summary>
        /// 0 or less: no state file belongs to the entry.
        /// </summary>
        public int FileIndex { get; set; }

        public bool IsSnapShot { get; set; }
    }
}
