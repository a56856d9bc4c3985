/*
 * Holds the custom-tray design state for both jaws as one shared object reached through Instance:
 * the border polylines, thickness, spacer offsets, index lists, stop-area polylines and label
 * frames. Only fields marked JsonProperty take part in JSON, and the constructor registers each of
 * them with the base class. Saving puts the JSON into a tool-state dictionary under
 * TagCustomTrayCoreData. Restoring reads it back and populates the same instance, after
 * BeforeDeserializingAsync has emptied the collections and set both border polylines to Null.
 * TransformUpper and TransformLower apply a matrix to one jaw's label frame.
 */
using Dental.CAD.Logic;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.History;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.VisLibPP.Core;
using Dental.VisLib;
using Newtonsoft.Json;
using System.Numerics;
using System.Threading.Tasks;
using Dental.CAD.Messages;
using Dental.CAD.History;

namespace Dental.CAD.Logic.CuTr
{
    [Singleton]
    [JsonObject(MemberSerialization.OptIn)]
    public class CustomTrayCore : SerializedPropertyChangedBase, IHistoryProvider
    {
        public const float SamenessR = 3f;
        public const float RemappingR = 0.1f;

        [JsonProperty]
        public readonly AsyncProperty<eDentalObject> UpperBaseDentureBorderPolyline;

        [JsonProperty]
        public readonly AsyncProperty<eDentalObject> LowerBaseDentureBorderPolyline;

        [JsonProperty]
        public readonly Property<float> UpperThickness;

        [JsonProperty]
        public readonly Property<float> LowerThickness;
        
        [JsonProperty]
        public readonly Property<float> UpperDigitalSpacerOffset;

        [JsonProperty]
        public readonly Property<float> LowerDigitalSpacerOffset;

        [JsonProperty]
        public readonly CompatibleCollection<int> OriginalUpperIndices = [];

        [JsonProperty]
        public readonly CompatibleCollection<int> OriginalLowerIndices = [];

        [JsonProperty]
        public readonly CompatibleCollection<int> RemappedUpperIndices = [];

        [JsonProperty]
        public readonly CompatibleCollection<int> RemappedLowerIndices = [];

        [JsonProperty]
        public readonly CompatibleCollection<eDentalObject> UpperStopAreaPolylines = [];

        [JsonProperty]
        public readonly CompatibleCollection<eDentalObject> LowerStopAreaPolylines = [];

        [JsonProperty]
        public readonly Property<Vector3> UpperLabelPosition = new();

        [JsonProperty]
        public readonly Property<Vector3> UpperLabelXExtent = new();

        [JsonProperty]
        public readonly Property<Vector3> UpperLabelYExtent = new();

        [JsonProperty]
        public readonly Property<Vector3> LowerLabelPosition = new();

        [JsonProperty]
        public readonly Property<Vector3> LowerLabelXExtent = new();

        [JsonProperty]
        public readonly Property<Vector3> LowerLabelYExtent = new();

        CustomTrayCore()
        {
            // The delegate reads the field only when it is called, so the callback can refer to
            // the property that this same statement is still assigning.
            UpperBaseDentureBorderPolyline = new AsyncProperty<eDentalObject>(new AsyncPropertyCA<eDentalObject>(
                Dental.VisLib.Extensions.GetCoreObjectPropertyCallback(delegate { return UpperBaseDentureBorderPolyline; }))) { Uncopyable = true };
            LowerBaseDentureBorderPolyline = new AsyncProperty<eDentalObject>(new AsyncPropertyCA<eDentalObject>(
                Dental.VisLib.Extensions.GetCoreObjectPropertyCallback(delegate { return LowerBaseDentureBorderPolyline; }))) { Uncopyable = true };
            UpperThickness = new Property<float>();
            LowerThickness = new Property<float>();
            UpperDigitalSpacerOffset = new Property<float>();
            LowerDigitalSpacerOffset = new Property<float>();

            // Each JsonProperty field is passed to one of these two calls, so a new field should
            // be added to the matching list to be attached like the others.
            AttachProperties(UpperBaseDentureBorderPolyline, LowerBaseDentureBorderPolyline, UpperThickness, LowerThickness,
                UpperDigitalSpacerOffset, LowerDigitalSpacerOffset, UpperLabelPosition, UpperLabelXExtent, UpperLabelYExtent,
                LowerLabelPosition, LowerLabelXExtent, LowerLabelYExtent);
            AttachCollections(OriginalUpperIndices, OriginalLowerIndices, RemappedUpperIndices, RemappedLowerIndices,
                UpperStopAreaPolylines, LowerStopAreaPolylines);
        }

        public void TransformUpper(Matrix4x4 m)
        {
            // Vector3.Transform includes the matrix translation, so the label anchor moves with
            // the jaw; a pure translation by (5,0,0) takes (1,2,3) to (6,2,3).
            UpperLabelPosition.Set(Vector3.Transform(UpperLabelPosition.Value, m));
            // TransformNormal ignores translation, so the extents stay direction-and-length
            // vectors; under the same translation, an extent of (1,0,0) is unchanged.
            UpperLabelXExtent.Set(Vector3.TransformNormal(UpperLabelXExtent.Value, m));
            UpperLabelYExtent.Set(Vector3.TransformNormal(UpperLabelYExtent.Value, m));
        }

        public void TransformLower(Matrix4x4 m)
        {
            LowerLabelPosition.Set(Vector3.Transform(LowerLabelPosition.Value, m));
            LowerLabelXExtent.Set(Vector3.TransformNormal(LowerLabelXExtent.Value, m));
            LowerLabelYExtent.Set(Vector3.TransformNormal(LowerLabelYExtent.Value, m));
        }

        public override async Task BeforeDeserializingAsync(bool flag)
        {
            await base.BeforeDeserializingAsync(flag);

            // Emptying the lists before population lets the restored data start from empty lists
            // rather than mix with the current session's entries.
            UpperStopAreaPolylines.Clear();
            LowerStopAreaPolylines.Clear();
            OriginalUpperIndices.Clear();
            OriginalLowerIndices.Clear();
            RemappedUpperIndices.Clear();
            RemappedLowerIndices.Clear();
            await UpperBaseDentureBorderPolyline.SetAsync(eDentalObject.Null, false);
            await LowerBaseDentureBorderPolyline.SetAsync(eDentalObject.Null, false);
        }

        /// <summary>
        /// This serializes the singleton rather than this, which is the same object because the
        /// constructor is private.
        /// </summary>
        public string Serialize() => JsonConvert.SerializeObject(Instance);

        public async Task DeserializeAsync(string content)
        {
            await Instance.PopulateAsync(content);
        }

        public const string TagCustomTrayCoreData = "CustomTrayCoreData";
        /// <summary>
        /// Returns the same tag that the static Serialize and DeserializeAsync use as their
        /// dictionary key.
        /// </summary>
        public string ID() => TagCustomTrayCoreData;

        public static void Serialize(ref Dictionary<string, object>? dict)
        {
            // Because dict is passed by ref, a null dictionary is replaced by a new one that the
            // caller receives.
            dict ??= [];
            dict.AddOrReplaceNoCase(TagCustomTrayCoreData, JsonConvert.SerializeObject(Instance));
        }

        public static async Task DeserializeAsync(RestoreToolStateMessage e)
        {
            e.ParseSafely(TagCustomTrayCoreData, out string data);
            // A missing or null entry is turned into an empty string and still passed on to
            // population.
            data ??= string.Empty;
            await Instance.DeserializeAsync(data);
        }

        /// <summary>
        /// Cleanup is left entirely to the base class reset of the attached properties.
        /// </summary>
        public Task CleanUpAsync() => ResetAllPropertiesAsync();

        public void RewriteFuture() { }

        /// <summary>
        /// The private constructor and nested holder make this the only instance of the class.
        /// </summary>
        public static CustomTrayCore Instance => Nested.SingletonInstance;

        private class Nested
        {
            internal static readonly CustomTrayCore SingletonInstance = new CustomTrayCore();
        }
    }
}
