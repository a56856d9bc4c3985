using System;
using System.Collections.ObjectModel;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;

namespace Dental.Utils.Portal
{
    /// <summary>
    /// An order placed on a portal project: the project it belongs to, its type, the project,
    /// construction-info and model files, the articles per CAD file and the additional files.
    /// Opt-in serialization: only members marked JsonProperty are written.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Order : PropertyChangedBase, IDifferential
    {
        public Order()
        {
            ID = new(UID(nameof(ID)));
            // Null when the order has no project of its own; callers then use the order ID.
            ProjectID = new(UID(nameof(ProjectID)));
            OrderType = new(UID(nameof(OrderType)));
            Deleted = new(UID(nameof(Deleted)));
            ProjectFile = new(UID(nameof(ProjectFile)));
            ConstructionInfo = new(UID(nameof(ConstructionInfo)));
            ModelInfo = new(UID(nameof(ModelInfo)));
        }

        public bool IsDeleted() => Deleted.Value;

        [JsonProperty] public UIPropertyS<Guid> ID { get; }
        [JsonProperty] public UIPropertyN<Guid> ProjectID { get; }
        [JsonProperty] public UIPropertyS<EProjectOrderType> OrderType { get; }
        [JsonProperty] public UIPropertyS<bool> Deleted { get; }

        /// <summary>The project file, construction info and model info files sent with the order.</summary>
        [JsonProperty] public UIPropertyC<File> ProjectFile { get; }
        [JsonProperty] public UIPropertyC<File> ConstructionInfo { get; }
        [JsonProperty] public UIPropertyC<File> ModelInfo { get; }

        /// <summary>The articles ordered for each CAD file; the CAD file is null for articles on the whole order.</summary>
        [JsonProperty] public CompatibleObservableCollection<Tuple<OrderCadFile, ObservableCollection<OrderArticle>>> Articles { get; } = new();

        /// <summary>Additional files by ID and file name.</summary>
        [JsonProperty] public CompatibleObservableCollection<Tuple<Guid, string>> AdditionalFiles { get; } = new();
    }
}
