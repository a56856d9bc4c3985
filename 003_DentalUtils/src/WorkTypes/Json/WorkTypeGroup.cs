/*
 * Configuration group of work types with a colour and an icon path. The icon path is serialized
 * through the private IconPathDataJson, whose getter passes the current IconPathData to
 * ExternalResourceHandler.Data.SetImagePath: it is kept inline or stored externally, with null
 * emitted. The JSON value read on load is kept raw, and IconPathData later resolves through
 * GetImagePath, which prefers that raw value. The copy constructor adapts the colour to the dark
 * theme, and GetWorkTypes yields ordered copies of this group's work types.
 */
#region Using Directives

using Dental.Utils.Core;
using Dental.Utils.MVVM;
using Dental.Utils.WorkTypes.ExternalResources;
using Microsoft.UI.Xaml;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

#endregion Using Directives

namespace Dental.Utils.WorkTypes.Json
{
    public class WorkTypeGroup : ConfigObject<string>
    {
        /// <summary>
        /// Raw icon path as read from JSON, interned to share identical strings.
        /// </summary>
        private string _iconPathDataJson;
        private string _iconPathData;
        private bool _hasTreatment;

        [JsonProperty]
        public ConfigObject<string> Color { get; set; } = new ConfigObject<string> { Value = "#FFFFFFFF" };

        [JsonProperty("IconPathData", ObjectCreationHandling = ObjectCreationHandling.Replace)]
        private string IconPathDataJson
        {
            // Reading this property, as the serializer does when saving, can schedule an external
            // write and return null when external saving is on.
            get => ExternalResourceHandler.Data.SetImagePath(GetType().Name, ShortName, nameof(IconPathData), IconPathData, _iconPathDataJson);
            set => _iconPathDataJson = StringInterner.Instance.Intern(value);
        }

        [JsonIgnore]
        public string IconPathData
        {
            get
            {
                if (_iconPathData == null)
                {
                    // Resolved once and cached; "  " is the fallback when neither the JSON nor the
                    // external store holds a path.
                    _iconPathData = ExternalResourceHandler.Data.GetImagePath(GetType().Name, ShortName, nameof(IconPathData), _iconPathDataJson, "  ");
                }
                return _iconPathData;
            }
            set => Set(ref _iconPathData, value);
        }

        /// <summary>
        /// A group can be saved once it has a short name.
        /// </summary>
        [JsonIgnore]
        public override bool IsReadyForSave => !string.IsNullOrEmpty(ShortName);

        [JsonIgnore]
        public Configuration Configuration { get; set; }

        [JsonIgnore]
        public bool HasTreatment
        {
            get => _hasTreatment;
            set => Set(ref _hasTreatment, value);
        }
        [JsonIgnore]
        public int OrderNr { get; set; } = 999;

        public WorkTypeGroup() { }

        public WorkTypeGroup(WorkTypeGroup source) : base(source)
        {
            var color = source.Color.Value;

            // Under the dark theme the copy gets a grayscale-inverted colour while the source
            // keeps its own.
            if (Themer.Instance.GetAppTheme() == ElementTheme.Dark)
            {
                color = color.InvertGrayscaleHexColor();
            }

            Color = new ConfigObject<string> { Value = color };
            // Copies both the raw JSON value and the resolved path; reading source.IconPathData
            // resolves it on the source if needed.
            IconPathDataJson = source._iconPathDataJson;
            IconPathData = source.IconPathData;
        }

        /// <summary>
        /// Copies the current path into the raw JSON field, which GetImagePath prefers over the
        /// external store.
        /// </summary>
        public void UpdateIconPathDataJson()
        {
            IconPathDataJson = IconPathData;
        }

        public IEnumerable<WorkType> GetWorkTypes()
        {
            // Needs Configuration set. Each matching work type is copied, given this Configuration
            // and an order number looked up by group and work type short names, then sorted by it.
            // The query runs lazily when enumerated.
            return Configuration.WorkTypes.Where(x => x.Group == Id).Select(x => new WorkType(x) { Configuration = Configuration, OrderNr = Configuration.Sortings.GetWorkTypeOrderNr(ShortName, x.ShortName) }).OrderBy(x => x.OrderNr);
        }

        public override void CopyTo(ConfigObject<string> destination)
        {
            base.CopyTo(destination);

            if (destination is WorkTypeGroup destinationWorkType)
            {
                Color.CopyTo(destinationWorkType.Color);
                // Unlike the copy constructor, the colour is copied without theme inversion.
                destinationWorkType.IconPathDataJson = _iconPathDataJson;
                destinationWorkType.IconPathData = IconPathData;
            }
        }

        public override void Reset()
        {
            base.Reset();

            Color.Value = "#FFFFFFFF";
            IconPathDataJson = null;
            IconPathData = null;
        }

        /// <summary>
        /// Clears both the raw and the cached icon path without touching the colour or other
        /// fields.
        /// </summary>
        public void ResetImage()
        {
            IconPathDataJson = null;
            IconPathData = null;
        }
    }
}
