/*
 * Holds one support structure preset with diameters, depths, angles, crossbar distances, a weight
 * limit and a distribution method, stored as JSON and shown under a localized display name.
 * Json.NET creates it through the parameterless constructor, which delegates to the full
 * constructor, and then sets each marked property, including those with private setters. The name
 * lives in the protected managed property NameP, which also drives DisplayName and is reachable
 * from derived classes. AsProfileString emits a subset of the values under its own key names, and
 * CopyFieldsTo copies the preset values declared here onto another instance of this type.
 */
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;

namespace Dental.Utils.Managing
{
    public class SupportStructurePresetBase : PropertyChangedBase, IManagedData
    {
        /// <summary>
        /// Set only by the constructor or by deserialization, and true when the JSON omits it.
        /// </summary>
        [JsonProperty]
        public bool AvoidMesh { get; private set; }

        [JsonIgnore]
        public UIPropertyC<string> DisplayName { get; }

        [JsonProperty]
        public bool IsCurvePreset { get; private set; }

        [JsonProperty]
        public float MinDepth { get; set; }

        [JsonProperty]
        public float SupportAngle { get; set; }

        [JsonProperty]
        public bool SupportBase { get; set; }

        [JsonProperty]
        public uint SupportMaxWeight { get; set; }

        [JsonProperty]
        public float SupportD { get; set; }

        [JsonProperty]
        public float SupportMinD { get; set; }

        [JsonProperty]
        public float VerticalCrossbarDist { get; set; }

        [JsonProperty]
        public float CrossbarConnectR { get; set; }

        [JsonProperty]
        public float TotalTipLength { get; set; }

        [JsonProperty]
        public int ArealDistributionMethod { get; set; }

        [JsonProperty]
        public float MaxInclinationAngle { get; set; }

        [JsonProperty]
        public float DistanceInMethod { get; set; }

        #region JSON

        /// <summary>
        /// Arguments follow the full constructor's order: avoidMesh, the tenth argument, is true,
        /// every other flag is false and all numbers are zero.
        /// </summary>
        [JsonConstructor]
        public SupportStructurePresetBase() : this(string.Empty, false, false, false, 0, 0, 0, 0, 0, true, 0, false, 0, 0, 0, 0, 0)
        { }

        #region ManagedProperties

        [JsonIgnore]
        protected readonly Property<string> NameP = new();

        #endregion

        #endregion

        /// <summary>
        /// Parameters come in a different order from the property declarations, e.g.
        /// crossbarConnectR before vertCrossbarDist, so positional calls must follow this
        /// signature.
        /// </summary>
        public SupportStructurePresetBase(string name, bool builtIn, bool locked, bool isCurvePreset, float supportD, float supportMinD, float minDepth, float totalTipLength, float supportAngle, bool avoidMesh, uint supportMaxWeight, bool supportBase, float crossbarConnectR, float vertCrossbarDist, int arealDistributionMethod, float maxInclinationAngle, float distanceInMethod)
        {
            NameP.Set(name);

            BuiltIn = builtIn;
            Locked = locked;
            AvoidMesh = avoidMesh;
            MinDepth = minDepth;
            SupportAngle = supportAngle;
            SupportBase = supportBase;
            SupportMaxWeight = supportMaxWeight;
            SupportD = supportD;
            SupportMinD = supportMinD;
            TotalTipLength = totalTipLength;
            IsCurvePreset = isCurvePreset;
            VerticalCrossbarDist = vertCrossbarDist;
            CrossbarConnectR = crossbarConnectR;
            ArealDistributionMethod = arealDistributionMethod;
            MaxInclinationAngle = maxInclinationAngle;
            DistanceInMethod = distanceInMethod;

            // A resource key built from a fixed prefix plus the name is tried first, with the raw
            // name as the fallback.
            DisplayName = new(UID(nameof(DisplayName)), UIAutoCompute.Get(NameP, n =>
            {
                string resource = "PrintStudio_Preset_" + n;
                return Resources.HasString(resource) ? Resources.GetString(resource) : n;
            }));

            AttachProperties(NameP);
        }

        [JsonProperty]
        public bool BuiltIn { get; private set; }

        [JsonProperty]
        public bool Locked { get; private set; }

        [JsonProperty]
        public string Name
        {
            get => NameP.Value;
            set => NameP.Set(value);
        }

        /// <summary>
        /// Keys differ from property names: SupportAngle is written as MinInclinationAngle,
        /// SupportD as DiameterSupports, SupportMinD as DiameterTip, MinDepth as PenetrationDepth,
        /// CrossbarConnectR as HorizontalCrossbarDistance and DistanceInMethod as GridPatternSize.
        /// AvoidMesh, SupportBase and IsCurvePreset are not written.
        /// </summary>
        public string AsProfileString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendFormat("ArealDistributionMethod={0};", ArealDistributionMethod);
            // Float values use invariant culture and are not scaled, so a SupportD of 0.8 becomes
            // DiameterSupports=0.8; in any locale.
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "MinInclinationAngle={0};", SupportAngle);
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "DiameterSupports={0};", SupportD);
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "DiameterTip={0};", SupportMinD);
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "PenetrationDepth={0};", MinDepth);
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "TipLength={0};", TotalTipLength);
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "HorizontalCrossbarDistance={0};", CrossbarConnectR);
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "VerticalCrossbarDistance={0};", VerticalCrossbarDist);
            // The weight limit is an unsigned integer, so it is formatted without a culture
            // argument.
            sb.AppendFormat("MaximalWeightToSupport={0};", SupportMaxWeight);
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "MaxInclinationAngle={0};", MaxInclinationAngle);
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "GridPatternSize={0};", DistanceInMethod);
            return sb.ToString();
        }

        #region not properties

        protected override bool CopyFieldsTo(IPropertyChanged dst)
        {
            var changed = base.CopyFieldsTo(dst);

            if (dst is SupportStructurePresetBase dst_)
            {
                dst_.AvoidMesh = AvoidMesh;
                dst_.IsCurvePreset = IsCurvePreset;
                dst_.MinDepth = MinDepth;
                dst_.SupportAngle = SupportAngle;
                dst_.SupportBase = SupportBase;
                dst_.SupportMaxWeight = SupportMaxWeight;
                dst_.SupportD = SupportD;
                dst_.SupportMinD = SupportMinD;
                dst_.VerticalCrossbarDist = VerticalCrossbarDist;
                dst_.CrossbarConnectR = CrossbarConnectR;
                dst_.TotalTipLength = TotalTipLength;
                dst_.ArealDistributionMethod = ArealDistributionMethod;
                dst_.MaxInclinationAngle = MaxInclinationAngle;
                dst_.DistanceInMethod = DistanceInMethod;
                dst_.BuiltIn = BuiltIn;
                dst_.Locked = Locked;

                // Returned as changed whenever dst is a support structure preset, even if no value
                // differed.
                changed = true;
            }

            return changed;
        }

        #endregion
    }
}
