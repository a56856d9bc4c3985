/*
 * Holds one carving preset that is stored as JSON, shown in the UI under a localized display name
 * and turned into a semicolon-separated key=value string by AsProfileString. Json.NET builds it
 * through the parameterless constructor, which delegates to the full constructor with neutral
 * values, and then overwrites the marked properties, including those with private setters. Name is
 * backed by the managed _name property, which also feeds DisplayName. CopyFieldsTo copies the
 * remaining preset values onto another instance of this type.
 */
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;

namespace Dental.Utils.Managing
{
    public class CarvingPresetBase : PropertyChangedBase, IManagedData
    {
        [JsonIgnore]
        public UIPropertyC<string> DisplayName { get; }

        [JsonProperty]
        public ECarving Kind { get; private set; }

        [JsonProperty]
        public float AnglePhase { get; set; }

        [JsonProperty]
        public float Area { get; set; }

        [JsonProperty]
        public float Percentage { get; set; }

        [JsonProperty]
        public float Height { get; set; }

        #region JSON

        /// <summary>
        /// Passes an empty name, not built-in, unlocked, Undefined kind and zero for every number,
        /// so any field missing from the JSON keeps these values.
        /// </summary>
        [JsonConstructor]
        public CarvingPresetBase() : this(string.Empty, false, false, ECarving.Undefined, 0, 0, 0, 0)
        { }

        #region ManagedProperties

        [JsonIgnore]
        private readonly Property<string> _name = new();

        #endregion

        #endregion

        public CarvingPresetBase(string name, bool builtIn, bool locked, ECarving kind, float anglePhase, float area, float percentage, float height)
        {
            _name.Set(name);

            BuiltIn = builtIn;
            Locked = locked;
            Kind = kind;
            AnglePhase = anglePhase;
            Area = area;
            Percentage = percentage;
            Height = height;

            // DisplayName follows _name: a resource key made of a fixed prefix plus the name is
            // tried first, and if no such resource string exists the raw name is shown.
            DisplayName = new(UID(nameof(DisplayName)), UIAutoCompute.Get(_name, n =>
            {
                string resource = "PrintStudio_Preset_" + n;
                return Resources.HasString(resource) ? Resources.GetString(resource) : n;
            }));

            AttachProperties(_name);
        }

        [JsonProperty]
        public bool BuiltIn { get; private set; }

        [JsonProperty]
        public bool Locked { get; private set; }

        [JsonProperty]
        public string Name
        {
            get => _name.Value;
            set => _name.Set(value);
        }

        public string AsProfileString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendFormat("CarvingKind={0};", (int)Kind);
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "CarvingAnglePhase={0};", AnglePhase);
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "CarvingArea={0};", Area);
            // Percentage and Height are written multiplied by 100, so a Percentage of 0.25 becomes
            // CarvingPercentage=25; invariant culture keeps a dot as the decimal separator in
            // every locale.
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "CarvingPercentage={0};", Percentage * 100.0f);
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "CarvingHeight={0};", Height * 100.0f);
            return sb.ToString();
        }

        #region not properties

        protected override bool CopyFieldsTo(IPropertyChanged dst)
        {
            var changed = base.CopyFieldsTo(dst);

            if (dst is CarvingPresetBase dst_)
            {
                dst_.Kind = Kind;
                dst_.AnglePhase = AnglePhase;
                dst_.Area = Area;
                dst_.Percentage = Percentage;
                dst_.Height = Height;
                dst_.BuiltIn = BuiltIn;
                dst_.Locked = Locked;
                // Reported as changed whenever dst is a carving preset, even if every value was
                // already equal.
                changed = true;
            }

            return changed;
        }

        #endregion
    }
}
