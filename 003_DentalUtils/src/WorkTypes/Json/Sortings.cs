/*
 * Keeps a persisted, three-level ordering of work-type groups, work types within a group, and
 * materials within a work type, all matched by ShortName. The Get methods walk the levels with
 * FirstOrDefault and fall back to 999 when any level is missing, so unknown entries sort after
 * known ones. The Update methods take a sequence in its new display order and write positions 0,
 * 1, 2 and so on into matching entries, adding any entry that is missing. UpdateMaterialOrders
 * only numbers materials once the group and work type are already recorded; otherwise it just
 * creates the missing parent and returns.
 */
using Dental.Utils.MVVM;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Dental.Utils.WorkTypes.Json
{
    /// <summary>
    /// Root of the ordering tree, serialized with the group list under the JSON key "Groups".
    /// </summary>
    public class Sortings
    {
        #region StorageMembers

        /// <summary>
        /// Starts as an empty list so lookups and Adds work before any JSON is loaded; a null from
        /// JSON would replace it.
        /// </summary>
        private List<SortedWorkTypeGroup> _sortedWorkTypeGroups = new List<SortedWorkTypeGroup>();

        #endregion

        #region PublicProperties

        [JsonProperty("Groups")]
        public List<SortedWorkTypeGroup> SortedWorkTypeGroups
        {
            get { return _sortedWorkTypeGroups; }
            set { _sortedWorkTypeGroups = value; }
        }

        #endregion
        #region GetOrderNr

        /// <summary>
        /// Returns the stored position of the group with this ShortName, or 999 if none is
        /// recorded.
        /// </summary>
        public int GetGroupOrderNr(string groupName)
        {
            var group = SortedWorkTypeGroups.FirstOrDefault(x => x.ShortName == groupName);
            if (group != null)
            {
                return group.OrderNr;
            }
            // 999 is the shared "unsorted" value, matching the default OrderNr of new Sorted*
            // entries.
            return 999;
        }
        /// <summary>
        /// Needs both the group and the work type inside it to be recorded; a miss at either level
        /// yields 999.
        /// </summary>
        public int GetWorkTypeOrderNr(string groupName, string workTypeName)
        {
            var group = SortedWorkTypeGroups.FirstOrDefault(x => x.ShortName == groupName);
            if (group != null)
            {
                var workType = group.SortedWorkTypes.FirstOrDefault(x => x.ShortName == workTypeName);
                if (workType != null)
                {
                    return workType.OrderNr;
                }
            }
            return 999;
        }
        /// <summary>
        /// Same walk one level deeper; for example, a known group and work type but unknown
        /// material still gives 999.
        /// </summary>
        public int GetMaterialOrderNr(string groupName, string workTypeName, string materialName)
        {
            var group = SortedWorkTypeGroups.FirstOrDefault(x => x.ShortName == groupName);
            if (group != null)
            {
                var workType = group.SortedWorkTypes.FirstOrDefault(x => x.ShortName == workTypeName);
                if (workType != null)
                {
                    var material = workType.Materials.FirstOrDefault(x => x.ShortName == materialName);
                    if (material != null)
                    {
                        return material.OrderNr;
                    }
                }
            }
            return 999;
        }

        #endregion

        #region UpdateOrderNr

        /// <summary>
        /// Renumbers groups by their position in the given sequence. For example, with input [A, B]
        /// and only B stored at 5, A is added with 0 and B becomes 1. Stored groups absent from the
        /// input keep their old number.
        /// </summary>
        public void UpdateWorkTypeGroupOrders(IEnumerable<WorkTypeGroup> workTypeGroups)
        {
            int orderNr = 0;
            foreach (var group in workTypeGroups)
            {
                var existingGroup = SortedWorkTypeGroups.FirstOrDefault(x => x.ShortName == group.ShortName);
                if (existingGroup != null)
                {
                    existingGroup.OrderNr = orderNr;
                }
                else
                {
                    // A new group starts with an empty SortedWorkTypes list from its field
                    // initializer.
                    existingGroup = new SortedWorkTypeGroup { ShortName = group.ShortName, OrderNr = orderNr };
                    SortedWorkTypeGroups.Add(existingGroup);
                }
                orderNr++;
            }
        }
        /// <summary>
        /// Renumbers the work types of one group by their position in the given sequence, adding
        /// missing ones.
        /// </summary>
        public void UpdateWorkTypeOrders(string groupName, IEnumerable<WorkType> workTypes)
        {
            var existingGroup = SortedWorkTypeGroups.FirstOrDefault(x => x.ShortName == groupName);
            if (existingGroup == null)
            {
                // A group created here gets 999, so it sorts last until UpdateWorkTypeGroupOrders
                // assigns it a position.
                existingGroup = new SortedWorkTypeGroup { ShortName = groupName, OrderNr = 999 };
                SortedWorkTypeGroups.Add(existingGroup);
            }


            int orderNr = 0;
            foreach (var workType in workTypes)
            {
                var existingWorkType = existingGroup.SortedWorkTypes.FirstOrDefault(x => x.ShortName == workType.ShortName);
                if (existingWorkType == null)
                {
                    existingWorkType = new SortedWorkType { ShortName = workType.ShortName, OrderNr = orderNr };
                    existingGroup.SortedWorkTypes.Add(existingWorkType);
                }
                else
                {
                    existingWorkType.OrderNr = orderNr;
                }

                orderNr++;
            }

        }
        /// <summary>
        /// Renumbers materials of one work type by their position in the sequence. When
        /// importedOrdering is true, a material is only numbered if it is already stored or
        /// associated with the matching work type in cfg; skipped ones consume no number. For
        /// example, with [m1, m2, m3] and m2 neither stored nor associated, m1 gets 0, m3 gets 1
        /// and m2 is not added.
        /// </summary>
        public void UpdateMaterialOrders(string groupName, string workTypeName, IEnumerable<Material> materials, Configuration cfg = null, bool importedOrdering = false)
        {
            var existingGroup = SortedWorkTypeGroups.FirstOrDefault(x => x.ShortName == groupName);
            if (existingGroup == null)
            {
                existingGroup = new SortedWorkTypeGroup { ShortName = groupName, OrderNr = 999 };
                SortedWorkTypeGroups.Add(existingGroup);
                // Returns after creating the group, so no materials are numbered on this call.
                return;
            }

            var existingWorkType = existingGroup.SortedWorkTypes.FirstOrDefault(x => x.ShortName == workTypeName);
            if (existingWorkType == null)
            {
                existingWorkType = new SortedWorkType { ShortName = workTypeName, OrderNr = 999 };
                existingGroup.SortedWorkTypes.Add(existingWorkType);
                // Returns after creating the work type; a later call is needed to number its
                // materials.
                return;
            }

            //Material overrides in config
            var CurrentWorkType = cfg?.WorkTypes.FirstOrDefault(a => a.ShortName == workTypeName);

            // With cfg null, CurrentWorkType stays null and, under importedOrdering, only already
            // stored materials are numbered.
            int orderNr = 0;
            foreach (var material in materials)
            {
                var existingMaterial = existingWorkType.Materials.FirstOrDefault(x => x.ShortName == material.ShortName);
                // The association check calls GetMaterialsAssociated(cfg) again for each material
                // that is neither stored nor excluded by the flag.
                if (!importedOrdering || existingMaterial != null || (CurrentWorkType != null && CurrentWorkType.GetMaterialsAssociated(cfg).Any(a => a.ShortName == material.ShortName)))
                {
                    if (existingMaterial == null)
                    {
                        existingMaterial = new SortedMaterial { ShortName = material.ShortName, OrderNr = orderNr };
                        existingWorkType.Materials.Add(existingMaterial);
                    }
                    else
                    {
                        existingMaterial.OrderNr = orderNr;
                    }
                    // Increments only for numbered materials, keeping the positions contiguous.
                    orderNr++;
                }
            }
        }

        #endregion
    }
    /// <summary>
    /// One group's stored position plus its work types, serialized with the list under the key
    /// "WorkTypes".
    /// </summary>
    public class SortedWorkTypeGroup
    {
        [JsonProperty]
        public string ShortName { get; set; }
        /// <summary>
        /// Uses the same 999 default as the other levels when OrderNr is missing from JSON.
        /// </summary>
        [JsonProperty("WorkTypes")]
        public List<SortedWorkType> SortedWorkTypes
        {
            get { return _sortedWorkTypes; }
            set { _sortedWorkTypes = value; }
        }
        [JsonProperty]
        public int OrderNr { get; set; } = 999;

        #region StorageMembers
        private List<SortedWorkType> _sortedWorkTypes = new List<SortedWorkType>();
        #endregion
    }
    /// <summary>
    /// One work type's stored position plus the ordering of its materials.
    /// </summary>
    public class SortedWorkType
    {
        [JsonProperty]
        public string ShortName { get; set; }
        [JsonProperty]
        public List<SortedMaterial> Materials
        {
            get { return _materials; }
            set { _materials = value; }
        }
        [JsonProperty]
        public int OrderNr { get; set; } = 999;

        #region StorageMembers
        private List<SortedMaterial> _materials = new List<SortedMaterial>();

        #endregion

    }
    /// <summary>
    /// Leaf of the ordering tree: a material ShortName and its position.
    /// </summary>
    public class SortedMaterial
    {
        [JsonProperty]
        public string ShortName { get; set; }
        [JsonProperty]
        public int OrderNr { get; set; } = 999;


    }

}
