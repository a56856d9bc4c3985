/*
 * Holds one support platform preset that is stored as JSON, shown under a localized display name
 * and turned into a semicolon-separated key=value string by AsProfileString. Json.NET builds it
 * through the parameterless constructor, which delegates to the full one with neutral values, and
 * then sets the marked properties, private setters included. Name is backed by the managed _name
 * property, which also drives DisplayName. CopyFieldsTo copies the other preset values onto
 * another instance of this type.
 */
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;

namespace Dental.Utils.Managing
{
    public class SupportPlatformPresetBase : PropertyChangedBase, IManagedData
    {
        [JsonIgnore]
        public UIPropertyC<string> DisplayName { get; }

        [JsonProperty]
        public ESupportPlatform Kind { get; private set; }

        [JsonProperty]
        public float Distance { get; set; }

        [JsonProperty]
        public float Margin { get; set; }

        [JsonProperty]
        public float Wall { get; set; }

        [JsonProperty]
        public float Thickness { get; set; }

        [JsonProperty]
        public float Scale { get; set; }

        #region JSON

        /// <summary>
        /// Passes an empty name, not built-in, unlocked, Undefined kind and zero for every size, so
        /// JSON fields that are absent keep these values.
        /// </summary>
        [JsonConstructor]
        public SupportPlatformPresetBase() : this(string.Empty, false, false, ESupportPlatform.Undefined, 0, 0, 0, 0, 0)
        { }

        #region ManagedProperties

        [JsonIgnore]
        private readonly Property<string> _name = new();

        #endregion

        #endregion

        public SupportPlatformPresetBase(string name, bool builtIn, bool locked, ESupportPlatform kind, float distance, float margin, float wall, float thickness, float scale)
        {
            _name.Set(name);

            BuiltIn = builtIn;
            Locked = locked;
            Kind = kind;
            Distance = distance;
            Margin = margin;
            Wall = wall;
            Thickness = thickness;
            Scale = scale;

            // Looks up a resource named by a fixed prefix plus the name, and falls back to the
            // plain name if there is none.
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
            sb.AppendFormat("SPlatformKind={0};", (int)Kind);
            // Values are written unscaled with invariant culture, so a Distance of 0.5 becomes
            // SPlatformDistance=0.5; in every locale, and Kind alone is written as its integer
            // value.
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "SPlatformDistance={0};", Distance);
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "SPlatformMargin={0};", Margin);
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "SPlatformWall={0};", Wall);
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "SPlatformThickness={0};", Thickness);
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "SPlatformScale={0};", Scale);
            return sb.ToString();
        }

        #region not properties

        protected override bool CopyFieldsTo(IPropertyChanged dst)
        {
            var changed = base.CopyFieldsTo(dst);

            if (dst is SupportPlatformPresetBase dst_)
            {
                dst_.Kind = Kind;
                dst_.Distance = Distance;
                dst_.Margin = Margin;
                dst_.Wall = Wall;
                dst_.Thickness = Thickness;
                dst_.Scale = Scale;
                dst_.BuiltIn = BuiltIn;
                dst_.Locked = Locked;
                // Counted as a change whenever dst is a support platform preset, whatever the
                // previous values were.
                changed = true;
            }

            return changed;
        }

        #endregion
    }
}
