/*
 * Holds the per-case denture configuration for both jaws as a JSON-serialized singleton and
 * derives from it which teeth the 3D view may move, pocket ranges, material keys and occlusal
 * correction areas. The private constructor hands lambdas to D3DApp that read the current base and
 * teeth configuration on every call, so later changes to those properties reach the renderer
 * without registering again. Restoring goes through BeforeDeserializingAsync, which puts
 * configuration values back to defaults, and AfterDeserializingAsync, which migrates legacy teeth
 * values and reapplies the flag rules. EnsureBaseConfigConstrains and EnsureTeethConfigConstraints
 * keep base and teeth choices consistent, and the teeth rules read the base result, so they run in
 * that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;

using Dental.CAD.History;
using Dental.CAD.Manager;
using Dental.CAD.Models;
using Dental.CAD.Tools;
using Dental.CAD.ViewModels.Expands;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Graphics;
using Dental.Utils.History;
using Dental.Utils.Logic;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib.Renderer;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Newtonsoft.Json;

namespace Dental.CAD.Logic.Baltic
{
    /// <summary>
    /// OptIn means Newtonsoft.Json writes and reads only members marked [JsonProperty]. The
    /// computed tooth arrays and the Is... flags below are therefore never serialized.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Singleton]
    public class BalticCore : SerializedPropertyChangedBase, IHistoryProvider
    {
        /// <summary>
        /// Key under which the instance's JSON is stored in the tool-state dictionary, also
        /// returned by ID().
        /// </summary>
        public const string TagBalticCoreData = "BalticCoreData";

        #region Old serialized Properties
        /// <summary>
        /// Still registered in the constructor and reset to false in BeforeDeserializingAsync.
        /// </summary>
        [JsonProperty] public readonly Property<bool> TeethCollisionRemoved = new Property<bool>(null);
        /// <summary>
        /// Unlike TeethCollisionRemoved, this is not among the values reset in
        /// BeforeDeserializingAsync.
        /// </summary>
        [JsonProperty] public readonly Property<int> TeethCollisionRemovalJaw = new Property<int>(null);
        #endregion

        #region Properties
        /// <summary>
        /// Point lists are registered through AttachCollections and are not cleared by
        /// BeforeDeserializingAsync. The lambda passed in builds a zero vector.
        /// </summary>
        [JsonProperty] public readonly ManagedList<Vector3> UpperPoints = new ManagedList<Vector3>(() => new Vector3());
        [JsonProperty] public readonly ManagedList<Vector3> LowerPoints = new ManagedList<Vector3>(() => new Vector3());
        [JsonProperty] public readonly ManagedList<Vector3> NeutralPoints = new ManagedList<Vector3>(() => new Vector3());
        [JsonProperty] public readonly ManagedList<Vector3> BasicModelAnalysisPoints = new ManagedList<Vector3>(() => new Vector3());
        [JsonProperty] public readonly Property<SoftwareImageF> OcclusionCollisionLowerMap = new Property<SoftwareImageF>(null);
        [JsonProperty] public readonly Property<SoftwareImageF> OcclusionCollisionUpperMap = new Property<SoftwareImageF>(null);
        /// <summary>
        /// Null stands for no stored transform, which is distinct from an identity matrix.
        /// </summary>
        [JsonProperty] public readonly Property<Matrix4x4?> OcclusionCollisionLowerMatrix = new Property<Matrix4x4?>(null);
        [JsonProperty] public readonly Property<Matrix4x4?> OcclusionCollisionUpperMatrix = new Property<Matrix4x4?>(null);
        [JsonProperty] public readonly Property<bool> OcclusionCollisionRemoved = new Property<bool>(null);
        [JsonProperty] public readonly Property<string> OcclusionCollisionTeethmaster = new Property<string>(null);
        [JsonProperty] public readonly Property<bool> OcclusionCollisionRemove = new Property<bool>(false);
        [JsonProperty] public readonly Property<bool> OcclusionCollisionCut = new Property<bool>(false);
        [JsonProperty] public readonly Property<bool> UI_OcclusionCollision_IsDynamic = new Property<bool>(false);
        [JsonProperty] public readonly Property<string> UI_OcclusionCollision_VisualizationType = new Property<string>(null);
        [JsonProperty] public readonly Property<float> UI_OcclusionCollision_Blending = new Property<float>(50);
        [JsonProperty] public readonly Property<bool> UI_OcclusionCollision_RemoveCollisions = new Property<bool>(false);
        [JsonProperty] public readonly Property<bool?> UI_OcclusionCollision_ShowArticulator = new Property<bool?>(false);
        [JsonProperty] public readonly Property<bool> UI_OcclusionCollision_RemoveOcclusionFromLowerOverride = new Property<bool>(true);
        [JsonProperty] public readonly Property<bool> NoUpperMillingBlank = new Property<bool>(null);
        [JsonProperty] public readonly Property<bool> NoUpperLoad = new Property<bool>(null);
        [JsonProperty] public readonly Property<bool> NoUpperConfigurableLoad = new Property<bool>(null);
        /// <summary>
        /// EnsureBaseConfigConstrains rewrites this from the No* flags and UpperMovedRange. The
        /// constructor's D3DApp lambdas and the Fixed and Retained arrays read it at call time.
        /// </summary>
        [JsonProperty] public readonly Property<EBaseConfiguration> UpperBaseConfiguration = new Property<EBaseConfiguration>(null);
        [JsonProperty] public readonly Property<ETeethConfiguration> UpperTeethConfiguration = new Property<ETeethConfiguration>(null);
        /// <summary>
        /// EnsureBaseConfigConstrains fills this from Teeth.MaxNumberModifiedUpperTooth. Any value
        /// above 3 pushes a MilledConfigurableLoad base to MilledGeneric.
        /// </summary>
        [JsonProperty] public readonly Property<int> UpperMovedRange = new Property<int>(null);
        [JsonProperty] public readonly Property<bool> PocketedUpper = new Property<bool>(null);
        [JsonProperty] public readonly Property<PocketInformation> PocketsUpper = new Property<PocketInformation>(null);
        /// <summary>
        /// Null after the reset in BeforeDeserializingAsync. It holds true or false once
        /// EnsureTeethConfigConstraints has run with an ArticulatorExpand.
        /// </summary>
        [JsonProperty] public readonly Property<bool?> CutCollisionsFromUpper = new Property<bool?>(null);
        [JsonProperty] public readonly Property<bool> NoLowerMillingBlank = new Property<bool>(null);
        [JsonProperty] public readonly Property<bool> NoLowerLoad = new Property<bool>(null);
        [JsonProperty] public readonly Property<bool> NoLowerConfigurableLoad = new Property<bool>(null);
        [JsonProperty] public readonly Property<EBaseConfiguration> LowerBaseConfiguration = new Property<EBaseConfiguration>(null);
        [JsonProperty] public readonly Property<ETeethConfiguration> LowerTeethConfiguration = new Property<ETeethConfiguration>(null);
        [JsonProperty] public readonly Property<int> LowerMovedRange = new Property<int>(null);
        [JsonProperty] public readonly Property<bool> PocketedLower = new Property<bool>(null);
        [JsonProperty] public readonly Property<PocketInformation> PocketsLower = new Property<PocketInformation>(null);
        [JsonProperty] public readonly Property<bool?> CutCollisionsFromLower = new Property<bool?>(null);
        [JsonProperty] public readonly Property<List<List<byte>>> _facialMesh = new Property<List<List<byte>>>(null);
        [JsonProperty] private readonly Property<SoftwareImageBase<int>> _facialTexture = new Property<SoftwareImageBase<int>>(null);
        /// <summary>
        /// Serialized, but not passed to AttachProperties in the constructor, and the same holds
        /// for SolbeNorizeL and SolbeNorhape.
        /// </summary>
        [JsonProperty] public readonly Property<string> SolbeNorizeU = new Property<string>(null);
        [JsonProperty] public readonly Property<string> SolbeNorizeL = new Property<string>(null);
        [JsonProperty] public readonly Property<string> SolbeNorhape = new Property<string>(null);
        [JsonProperty] public readonly Property<PayPerUseHash> PayPerUseHash = new Property<PayPerUseHash>(null);
        [JsonProperty] public readonly Property<bool> CutUpperJaw = new Property<bool>(null);
        [JsonProperty] public readonly Property<bool> CutLowerJaw = new Property<bool>(null);
        /// <summary>
        /// This is a plain list rather than a Property. Each entry pairs a list of points with a
        /// vector that GetOcclusalCorrectionAreas transforms as a direction. It is set to null
        /// before deserializing.
        /// </summary>
        [JsonProperty]
        public List<Tuple<List<Vector3>, Vector3>> OcclusalCorrectionAreas { get; set; }
        #endregion

        /// <summary>
        /// Private, so Nested is the only place the object is created. Its side effects on D3DApp
        /// happen once, when the singleton is first built.
        /// </summary>
        private BalticCore()
        {

            // Side values up to 2 are treated as the upper jaw and higher ones as the lower jaw.
            // Only a MilledConfigurableLoad base allows movement, with a range of 3. Every other
            // base gives 0.
            D3DApp.GetMoveableRangeBySide = (int side) =>
            {
                return side <= 2 ?
                UpperBaseConfiguration.Value == EBaseConfiguration.MilledConfigurableLoad ?
                    3 : 0
                    :
                LowerBaseConfiguration.Value == EBaseConfiguration.MilledConfigurableLoad ?
                    3 : 0;
            };

            // Pocket range per side is 8 for a MilledLoad base with prefabricated teeth and 3 for
            // MilledConfigurableLoad with prefabricated teeth. Anything else gives 0. Example:
            // lower base MilledConfigurableLoad with lower teeth Milled gives 0, because
            // IsLowerPremanufactured also requires PremanufacturedTeeth.
            D3DApp.GetIndividualPocketsRangeBySide = (int side) =>
            {
                return side <= 2 ?
                    UpperBaseConfiguration.Value == EBaseConfiguration.MilledLoad && IsUpperPremanufactured ?
                        8
                        :
                    UpperBaseConfiguration.Value == EBaseConfiguration.MilledConfigurableLoad && IsUpperPremanufactured ?
                        3 : 0
                    :
                    LowerBaseConfiguration.Value == EBaseConfiguration.MilledLoad && IsLowerPremanufactured ?
                        8
                        :
                    LowerBaseConfiguration.Value == EBaseConfiguration.MilledConfigurableLoad && IsLowerPremanufactured ?
                        3 : 0;
            };

            // These pass the getters, not a snapshot. Each call rebuilds the array from the
            // configuration as it is at that moment.
            D3DApp.GetUpperRetainedTeeth = () => UpperRetainedTeeth;
            D3DApp.GetLowerRetainedTeeth = () => LowerRetainedTeeth;
            // Reads DataManager condition flags. It splits upper and lower by the same side <= 2
            // rule as the lambdas above.
            D3DApp.IsAntagonistSide = (int side) => side <= 2 ? DataManager.Instance.GetConditionValue("antagonistupperjaw") : DataManager.Instance.GetConditionValue("antagonistlowerjaw");

            // Registers the properties with the base class. OcclusalCorrectionAreas and the three
            // Solbe... properties are not in this list.
            AttachProperties(
                TeethCollisionRemovalJaw,
                OcclusionCollisionLowerMap,
                OcclusionCollisionUpperMap,
                OcclusionCollisionLowerMatrix,
                OcclusionCollisionUpperMatrix,
                OcclusionCollisionTeethmaster,
                OcclusionCollisionRemove,
                OcclusionCollisionCut,
                UI_OcclusionCollision_Blending,
                UI_OcclusionCollision_IsDynamic,
                UI_OcclusionCollision_RemoveCollisions,
                UI_OcclusionCollision_ShowArticulator,
                UI_OcclusionCollision_VisualizationType,
                UI_OcclusionCollision_RemoveOcclusionFromLowerOverride,
                NoUpperMillingBlank,
                NoUpperLoad,
                NoUpperConfigurableLoad,
                UpperBaseConfiguration,
                UpperTeethConfiguration,
                UpperMovedRange,
                PocketedUpper,
                PocketsUpper,
                CutCollisionsFromUpper,
                NoLowerMillingBlank,
                NoLowerLoad,
                NoLowerConfigurableLoad,
                LowerBaseConfiguration,
                LowerTeethConfiguration,
                LowerMovedRange,
                PocketedLower,
                PocketsLower,
                CutCollisionsFromLower,
                TeethCollisionRemoved,
                OcclusionCollisionRemoved,
                CutUpperJaw,
                CutLowerJaw,
                _facialMesh,
                _facialTexture,
                PayPerUseHash
            );

            // The four point lists are registered as collections, separately from the properties.
            AttachCollections(
                UpperPoints,
                LowerPoints,
                NeutralPoints,
                BasicModelAnalysisPoints
            );
        }

        #region Serialization / Deserialization
        /// <summary>
        /// Puts the jaw configuration, pockets, cut flags and correction areas back to defaults
        /// before new data is read. Any value the incoming data does not set stays at these
        /// defaults rather than at the previous case's value. The point lists, occlusion maps and
        /// matrices, and UI_ properties are not reset here.
        /// </summary>
        public override async Task BeforeDeserializingAsync(bool flag)
        {
            await base.BeforeDeserializingAsync(flag);

            NoUpperMillingBlank.Set(false);
            NoUpperLoad.Set(false);
            NoUpperConfigurableLoad.Set(false);
            UpperBaseConfiguration.Set(EBaseConfiguration.NoSelection);
            UpperTeethConfiguration.Set(ETeethConfiguration.NoSelection);
            UpperMovedRange.Set(0);
            PocketedUpper.Set(false);
            // Each jaw gets a new, empty PocketInformation rather than null. If the loaded data
            // adds no pockets, GetPocketsInfo then combines two empty objects.
            PocketsUpper.Set(new PocketInformation());
            // Null means no cut decision yet. EnsureTeethConfigConstraints later replaces it with
            // true or false.
            CutCollisionsFromUpper.Set(null);
            NoLowerMillingBlank.Set(false);
            NoLowerLoad.Set(false);
            NoLowerConfigurableLoad.Set(false);
            LowerBaseConfiguration.Set(EBaseConfiguration.NoSelection);
            LowerTeethConfiguration.Set(ETeethConfiguration.NoSelection);
            LowerMovedRange.Set(0);
            PocketedLower.Set(false);
            PocketsLower.Set(new PocketInformation());
            CutCollisionsFromLower.Set(null);
            PayPerUseHash.Set(null);
            TeethCollisionRemoved.Set(false);
            OcclusionCollisionRemoved.Set(false);
            // OcclusalCorrectionAreas is an auto-property, so it is cleared by assignment instead
            // of Set.
            OcclusalCorrectionAreas = null;
            CutUpperJaw.Set(false);
            CutLowerJaw.Set(false);
        }

        public override async Task AfterDeserializingAsync()
        {
            await base.AfterDeserializingAsync();

            // Legacy values Premanufactured and PremanufacturedAll both map to
            // PremanufacturedTeeth. That is the only prefabricated value the rest of this class
            // checks.
            if (UpperTeethConfiguration.Value == ETeethConfiguration.Premanufactured
                || UpperTeethConfiguration.Value == ETeethConfiguration.PremanufacturedAll)
            {
                UpperTeethConfiguration.Set(ETeethConfiguration.PremanufacturedTeeth);
            }

            if (LowerTeethConfiguration.Value == ETeethConfiguration.Premanufactured
                || LowerTeethConfiguration.Value == ETeethConfiguration.PremanufacturedAll)
            {
                LowerTeethConfiguration.Set(ETeethConfiguration.PremanufacturedTeeth);
            }

            // With null, EnsureBaseConfigConstrains applies only the No* flag rules.
            // EnsureTeethConfigConstraints changes nothing, because its whole body requires a
            // non-null argument.
            EnsureBaseConfigConstrains(null);
            EnsureTeethConfigConstraints(null);
        }

        #endregion

        #region Ensures
        /// <summary>
        /// Corrects each jaw's base configuration. The first four rules per jaw depend only on the
        /// flags. With a Teeth object, it also records the moved range and uses that range to pick
        /// or change the base. Rules run in sequence, and each one sees the results of the earlier
        /// ones.
        /// </summary>
        public void EnsureBaseConfigConstrains(Teeth t)
        {
            // If both NoUpperLoad and NoUpperConfigurableLoad are set, this line and the next undo
            // each other: MilledLoad becomes MilledConfigurableLoad, then MilledLoad again. The
            // third line catches that case and ends at MilledGeneric.
            if (NoUpperLoad.Value && UpperBaseConfiguration.Value == EBaseConfiguration.MilledLoad) UpperBaseConfiguration.Set(EBaseConfiguration.MilledConfigurableLoad);
            if (NoUpperConfigurableLoad.Value && UpperBaseConfiguration.Value == EBaseConfiguration.MilledConfigurableLoad) UpperBaseConfiguration.Set(EBaseConfiguration.MilledLoad);
            if (NoUpperLoad.Value && NoUpperConfigurableLoad.Value && (UpperBaseConfiguration.Value == EBaseConfiguration.MilledLoad || UpperBaseConfiguration.Value == EBaseConfiguration.MilledConfigurableLoad)) UpperBaseConfiguration.Set(EBaseConfiguration.MilledGeneric);
            // No milling blank rules out both load bases, whatever the load flags say.
            if (NoUpperMillingBlank.Value && (UpperBaseConfiguration.Value == EBaseConfiguration.MilledLoad || UpperBaseConfiguration.Value == EBaseConfiguration.MilledConfigurableLoad)) UpperBaseConfiguration.Set(EBaseConfiguration.MilledGeneric);

            // Same four rules, in the same order, for the lower jaw.
            if (NoLowerLoad.Value && LowerBaseConfiguration.Value == EBaseConfiguration.MilledLoad) LowerBaseConfiguration.Set(EBaseConfiguration.MilledConfigurableLoad);
            if (NoLowerConfigurableLoad.Value && LowerBaseConfiguration.Value == EBaseConfiguration.MilledConfigurableLoad) LowerBaseConfiguration.Set(EBaseConfiguration.MilledLoad);
            if (NoLowerLoad.Value && NoLowerConfigurableLoad.Value && (LowerBaseConfiguration.Value == EBaseConfiguration.MilledLoad || LowerBaseConfiguration.Value == EBaseConfiguration.MilledConfigurableLoad)) LowerBaseConfiguration.Set(EBaseConfiguration.MilledGeneric);
            if (NoLowerMillingBlank.Value && (LowerBaseConfiguration.Value == EBaseConfiguration.MilledLoad || LowerBaseConfiguration.Value == EBaseConfiguration.MilledConfigurableLoad)) LowerBaseConfiguration.Set(EBaseConfiguration.MilledGeneric);

            // The range-based rules run only when a Teeth object is given.
            if (t != null)
            {
                var upperRange = t.MaxNumberModifiedUpperTooth.Value;
                var lowerRange = t.MaxNumberModifiedLowerTooth.Value;

                UpperMovedRange.Set(upperRange);

                // Default choice when nothing is selected. Without flags, range 0 gives MilledLoad
                // and range 2 gives MilledConfigurableLoad. Range 5 gives MilledConfigurableLoad
                // here and becomes MilledGeneric two lines below. NoUpperMillingBlank gives
                // MilledGeneric. NoUpperConfigurableLoad gives MilledLoad, or MilledGeneric when
                // NoUpperLoad is also set.
                if (UpperBaseConfiguration.Value == EBaseConfiguration.NoSelection) UpperBaseConfiguration.Set(NoUpperMillingBlank.Value ? EBaseConfiguration.MilledGeneric : (NoUpperConfigurableLoad.Value || upperRange == 0) ? NoUpperLoad.Value ? EBaseConfiguration.MilledGeneric : EBaseConfiguration.MilledLoad : EBaseConfiguration.MilledConfigurableLoad);
                // A MilledLoad base is kept only while the range is 0. Any larger range changes it
                // to MilledConfigurableLoad, or to MilledGeneric if that is ruled out. Example:
                // NoUpperConfigurableLoad with range 1 goes from MilledLoad to MilledGeneric.
                if (upperRange > 0 && UpperBaseConfiguration.Value == EBaseConfiguration.MilledLoad) UpperBaseConfiguration.Set(NoUpperConfigurableLoad.Value ? EBaseConfiguration.MilledGeneric : EBaseConfiguration.MilledConfigurableLoad);
                // MilledConfigurableLoad takes at most 3, matching the 3 that
                // GetMoveableRangeBySide reports. Range 3 keeps it, and range 4 or more falls back
                // to MilledGeneric.
                if (upperRange > 3 && UpperBaseConfiguration.Value == EBaseConfiguration.MilledConfigurableLoad) UpperBaseConfiguration.Set(EBaseConfiguration.MilledGeneric);

                LowerMovedRange.Set(lowerRange);

                // Same selection and corrections for the lower jaw, driven by lowerRange.
                if (LowerBaseConfiguration.Value == EBaseConfiguration.NoSelection) LowerBaseConfiguration.Set(NoLowerMillingBlank.Value ? EBaseConfiguration.MilledGeneric : (NoLowerConfigurableLoad.Value || lowerRange == 0) ? NoLowerLoad.Value ? EBaseConfiguration.MilledGeneric : EBaseConfiguration.MilledLoad : EBaseConfiguration.MilledConfigurableLoad);
                if (lowerRange > 0 && LowerBaseConfiguration.Value == EBaseConfiguration.MilledLoad) LowerBaseConfiguration.Set(NoLowerConfigurableLoad.Value ? EBaseConfiguration.MilledGeneric : EBaseConfiguration.MilledConfigurableLoad);
                if (lowerRange > 3 && LowerBaseConfiguration.Value == EBaseConfiguration.MilledConfigurableLoad) LowerBaseConfiguration.Set(EBaseConfiguration.MilledGeneric);
            }
        }

        /// <summary>
        /// Decides per jaw whether occlusion collisions are cut from it, then picks or adjusts the
        /// teeth configuration to match. It reads the base configuration, so it depends on
        /// EnsureBaseConfigConstrains having run first. A null argument leaves everything
        /// unchanged.
        /// </summary>
        public void EnsureTeethConfigConstraints(ArticulatorExpand e)
        {
            if (e != null)
            {
                // Collisions are removed from at most one jaw, chosen by RemoveFromLower. Removal
                // happens only when it is switched on and NoCollisions is not true, and a null
                // NoCollisions counts as false. Example: removal on, RemoveFromLower false and
                // NoCollisions null give removeFromUpper true and removeFromLower false.
                var removeFromUpper = e.RemoveOcclusionCollision.Value && !e.RemoveFromLower.Value && !e.NoCollisions.Value.GetValueOrDefault();
                var removeFromLower = e.RemoveOcclusionCollision.Value && e.RemoveFromLower.Value && !e.NoCollisions.Value.GetValueOrDefault();

                // Load bases never get collisions cut, so the switch to Milled teeth below never
                // applies to them.
                if (UpperBaseConfiguration.Value == EBaseConfiguration.MilledLoad || UpperBaseConfiguration.Value == EBaseConfiguration.MilledConfigurableLoad) removeFromUpper = false;
                if (LowerBaseConfiguration.Value == EBaseConfiguration.MilledLoad || LowerBaseConfiguration.Value == EBaseConfiguration.MilledConfigurableLoad) removeFromLower = false;

                // Always stores a definite true or false, replacing the null set before
                // deserializing.
                CutCollisionsFromUpper.Set(removeFromUpper);

                // Fills an unset teeth choice only once a base is chosen. It picks Milled when
                // collisions are cut and PremanufacturedTeeth otherwise.
                if (UpperBaseConfiguration.Value != EBaseConfiguration.NoSelection && UpperTeethConfiguration.Value == ETeethConfiguration.NoSelection)
                {
                    UpperTeethConfiguration.Set(removeFromUpper ? ETeethConfiguration.Milled : ETeethConfiguration.PremanufacturedTeeth);
                }
                // When collisions are cut, an existing prefabricated choice is switched to Milled.
                if (removeFromUpper && UpperTeethConfiguration.Value == ETeethConfiguration.PremanufacturedTeeth) UpperTeethConfiguration.Set(ETeethConfiguration.Milled);

                // Lower jaw, same steps in the same order.
                CutCollisionsFromLower.Set(removeFromLower);

                if (LowerBaseConfiguration.Value != EBaseConfiguration.NoSelection && LowerTeethConfiguration.Value == ETeethConfiguration.NoSelection)
                {
                    LowerTeethConfiguration.Set(removeFromLower ? ETeethConfiguration.Milled : ETeethConfiguration.PremanufacturedTeeth);
                }
                if (removeFromLower && LowerTeethConfiguration.Value == ETeethConfiguration.PremanufacturedTeeth) LowerTeethConfiguration.Set(ETeethConfiguration.Milled);

            }
        }

        #endregion

        /// <summary>
        /// Teeth the 3D view may not move on the upper jaw. retainedPairs counts the retained pairs from the
        /// back (7s first), and every pair below retainedPairs is fixed. For example, MilledConfigurableLoad
        /// with prefabricated teeth gives retainedPairs 3: the 7, 6 and 5 pairs are retained and the 4 to 1
        /// pairs are fixed. retainedPairs 8 fixes nothing.
        /// </summary>
        public eDentalObject[] UpperFixed
        {
            get
            {
                var upperFixed = new List<eDentalObject>();

                int retainedPairs;
                // PremanufacturedAll needs a Printed or MilledGeneric base, and
                // IsUpperPremanufactured needs a load base, so at most one of these branches
                // applies.
                if (IsUpperPremanufacturedAll)
                {
                    retainedPairs = 8;
                }
                else if (IsUpperPremanufactured)
                {
                    switch (UpperBaseConfiguration.Value)
                    {
                        // MilledLoad with prefabricated teeth gives 0, the same as
                        // non-prefabricated teeth.
                        case EBaseConfiguration.MilledLoad:
                            retainedPairs = 0;
                            break;
                        case EBaseConfiguration.MilledConfigurableLoad:
                            retainedPairs = 3;
                            break;
                        default:
                            retainedPairs = 8;
                            break;
                    }
                }
                else
                {
                    // Non-prefabricated teeth, or no base chosen, give 0. All fourteen teeth from
                    // UL7 and UR7 to UL1 and UR1 are then fixed.
                    retainedPairs = 0;
                }

                // Each test adds one left and right pair, 7s first. Values 7 and 8 both fix
                // nothing because no test goes past 7, and the 8s are never in either array.
                if (retainedPairs < 1)
                {
                    upperFixed.Add(ToothNumber.UL7);
                    upperFixed.Add(ToothNumber.UR7);
                }
                if (retainedPairs < 2)
                {
                    upperFixed.Add(ToothNumber.UL6);
                    upperFixed.Add(ToothNumber.UR6);
                }
                if (retainedPairs < 3)
                {
                    upperFixed.Add(ToothNumber.UL5);
                    upperFixed.Add(ToothNumber.UR5);
                }
                if (retainedPairs < 4)
                {
                    upperFixed.Add(ToothNumber.UL4);
                    upperFixed.Add(ToothNumber.UR4);
                }
                if (retainedPairs < 5)
                {
                    upperFixed.Add(ToothNumber.UL3);
                    upperFixed.Add(ToothNumber.UR3);
                }
                if (retainedPairs < 6)
                {
                    upperFixed.Add(ToothNumber.UL2);
                    upperFixed.Add(ToothNumber.UR2);
                }
                if (retainedPairs < 7)
                {
                    upperFixed.Add(ToothNumber.UL1);
                    upperFixed.Add(ToothNumber.UR1);
                }

                return upperFixed.ToArray();
            }
        }

        /// <summary>
        /// The exact complement of UpperFixed over the pairs 7 down to 1. The retainedPairs calculation must
        /// stay the same in both properties, or some teeth would be neither fixed nor retained, or
        /// both.
        /// </summary>
        public eDentalObject[] UpperRetainedTeeth
        {
            get
            {
                List<eDentalObject> upperFixed = [];

                // Same calculation as UpperFixed with every test inverted. The two arrays together
                // hold each of the fourteen upper teeth exactly once.
                int retainedPairs;
                if (IsUpperPremanufacturedAll)
                {
                    retainedPairs = 8;
                }
                else if (IsUpperPremanufactured)
                {
                    switch (UpperBaseConfiguration.Value)
                    {
                        case EBaseConfiguration.MilledLoad:
                            retainedPairs = 0;
                            break;
                        case EBaseConfiguration.MilledConfigurableLoad:
                            retainedPairs = 3;
                            break;
                        default:
                            retainedPairs = 8;
                            break;
                    }
                }
                else
                {
                    retainedPairs = 0;
                }

                // Example: retainedPairs 3 adds UL7, UR7, UL6, UR6, UL5 and UR5, which is six
                // teeth. UpperFixed then holds the other eight.
                if (retainedPairs >= 1)
                {
                    upperFixed.Add(ToothNumber.UL7);
                    upperFixed.Add(ToothNumber.UR7);
                }
                if (retainedPairs >= 2)
                {
                    upperFixed.Add(ToothNumber.UL6);
                    upperFixed.Add(ToothNumber.UR6);
                }
                if (retainedPairs >= 3)
                {
                    upperFixed.Add(ToothNumber.UL5);
                    upperFixed.Add(ToothNumber.UR5);
                }
                if (retainedPairs >= 4)
                {
                    upperFixed.Add(ToothNumber.UL4);
                    upperFixed.Add(ToothNumber.UR4);
                }
                if (retainedPairs >= 5)
                {
                    upperFixed.Add(ToothNumber.UL3);
                    upperFixed.Add(ToothNumber.UR3);
                }
                if (retainedPairs >= 6)
                {
                    upperFixed.Add(ToothNumber.UL2);
                    upperFixed.Add(ToothNumber.UR2);
                }
                if (retainedPairs >= 7)
                {
                    upperFixed.Add(ToothNumber.UL1);
                    upperFixed.Add(ToothNumber.UR1);
                }

                return [.. upperFixed];
            }
        }

        /// <summary>
        /// Lower-jaw counterpart of UpperFixed, using the same retainedPairs table.
        /// </summary>
        public eDentalObject[] LowerFixed
        {
            get
            {
                var lowerFixed = new List<eDentalObject>();

                // Mirrors the upper branches, using the lower Is... flags and
                // LowerBaseConfiguration.
                int retainedPairs;
                if (IsLowerPremanufacturedAll)
                {
                    retainedPairs = 8;
                }
                else if (IsLowerPremanufactured)
                {
                    switch (LowerBaseConfiguration.Value)
                    {
                        case EBaseConfiguration.MilledLoad:
                            retainedPairs = 0;
                            break;
                        case EBaseConfiguration.MilledConfigurableLoad:
                            retainedPairs = 3;
                            break;
                        default:
                            retainedPairs = 8;
                            break;
                    }
                }
                else
                {
                    retainedPairs = 0;
                }

                // MilledLoad with prefabricated lower teeth gives 0, so all fourteen from LL7 and
                // LR7 to LL1 and LR1 are added here.
                if (retainedPairs < 1)
                {
                    lowerFixed.Add(ToothNumber.LL7);
                    lowerFixed.Add(ToothNumber.LR7);
                }
                if (retainedPairs < 2)
                {
                    lowerFixed.Add(ToothNumber.LL6);
                    lowerFixed.Add(ToothNumber.LR6);
                }
                if (retainedPairs < 3)
                {
                    lowerFixed.Add(ToothNumber.LL5);
                    lowerFixed.Add(ToothNumber.LR5);
                }
                if (retainedPairs < 4)
                {
                    lowerFixed.Add(ToothNumber.LL4);
                    lowerFixed.Add(ToothNumber.LR4);
                }
                if (retainedPairs < 5)
                {
                    lowerFixed.Add(ToothNumber.LL3);
                    lowerFixed.Add(ToothNumber.LR3);
                }
                if (retainedPairs < 6)
                {
                    lowerFixed.Add(ToothNumber.LL2);
                    lowerFixed.Add(ToothNumber.LR2);
                }
                if (retainedPairs < 7)
                {
                    lowerFixed.Add(ToothNumber.LL1);
                    lowerFixed.Add(ToothNumber.LR1);
                }

                return lowerFixed.ToArray();
            }
        }

        /// <summary>
        /// Complement of LowerFixed. It must use the same retainedPairs calculation.
        /// </summary>
        public eDentalObject[] LowerRetainedTeeth
        {
            get
            {
                var lowerFixed = new List<eDentalObject>();

                int retainedPairs;
                if (IsLowerPremanufacturedAll)
                {
                    retainedPairs = 8;
                }
                else if (IsLowerPremanufactured)
                {
                    switch (LowerBaseConfiguration.Value)
                    {
                        case EBaseConfiguration.MilledLoad:
                            retainedPairs = 0;
                            break;
                        case EBaseConfiguration.MilledConfigurableLoad:
                            retainedPairs = 3;
                            break;
                        default:
                            retainedPairs = 8;
                            break;
                    }
                }
                else
                {
                    retainedPairs = 0;
                }

                // Inverted tests of LowerFixed. With retainedPairs 8, all fourteen lower teeth are
                // retained and LowerFixed is empty.
                if (retainedPairs >= 1)
                {
                    lowerFixed.Add(ToothNumber.LL7);
                    lowerFixed.Add(ToothNumber.LR7);
                }
                if (retainedPairs >= 2)
                {
                    lowerFixed.Add(ToothNumber.LL6);
                    lowerFixed.Add(ToothNumber.LR6);
                }
                if (retainedPairs >= 3)
                {
                    lowerFixed.Add(ToothNumber.LL5);
                    lowerFixed.Add(ToothNumber.LR5);
                }
                if (retainedPairs >= 4)
                {
                    lowerFixed.Add(ToothNumber.LL4);
                    lowerFixed.Add(ToothNumber.LR4);
                }
                if (retainedPairs >= 5)
                {
                    lowerFixed.Add(ToothNumber.LL3);
                    lowerFixed.Add(ToothNumber.LR3);
                }
                if (retainedPairs >= 6)
                {
                    lowerFixed.Add(ToothNumber.LL2);
                    lowerFixed.Add(ToothNumber.LR2);
                }
                if (retainedPairs >= 7)
                {
                    lowerFixed.Add(ToothNumber.LL1);
                    lowerFixed.Add(ToothNumber.LR1);
                }

                return [.. lowerFixed];
            }
        }

        /// <summary>
        /// Data from DataManager wins outright when it holds any pocket, and the per-jaw properties
        /// are then ignored. Otherwise, both null gives an empty object. One null returns the other
        /// stored object itself, so changes to it affect the property value.
        /// </summary>
        public PocketInformation GetPocketsInfo()
        {
            var pocketsInfo = GetOldPocketsInfo();
            if (pocketsInfo != null) return pocketsInfo;
            var upper = PocketsUpper.Value;
            var lower = PocketsLower.Value;
            if (upper == null && lower == null) return new PocketInformation();
            if (upper == null) return lower;
            if (lower == null) return upper;
            // When both jaws have data, a new object holds upper pockets first, then lower. The
            // per-jaw lists are not extended, but the pocket entries are shared.
            var combined = new PocketInformation();
            combined.Pockets.AddRange(upper.Pockets);
            combined.Pockets.AddRange(lower.Pockets);
            return combined;
        }

        /// <summary>
        /// Reads the PocketInformation JSON held by DataManager. A result with no pockets is
        /// treated like no result and returns null, which tells GetPocketsInfo to use the per-jaw
        /// properties.
        /// </summary>
        public PocketInformation GetOldPocketsInfo()
        {
            var pocketsInfo = JsonConvert.DeserializeObject<PocketInformation>(DataManager.Instance.GetData(EDataManagerDataType.PocketInformation));
            if (pocketsInfo != null && pocketsInfo.Pockets.Any()) return pocketsInfo;
            return null;
        }

        /// <summary>
        /// Generic milled and printed bases map to a fixed key built from base and teeth type. Any
        /// other base, including the load bases and NoSelection, takes the upper-jaw material
        /// string from DataManager. A teeth value with no case, such as NoSelection, returns the
        /// empty string. Example: MilledGeneric with Milled teeth gives MILL_BASE_MILL_TEETH, while
        /// MilledLoad gives the DataManager value.
        /// </summary>
        public string GetUpperMaterial()
        {
            var material = string.Empty;
            switch (UpperBaseConfiguration.Value)
            {
                case EBaseConfiguration.MilledGeneric:
                    switch (UpperTeethConfiguration.Value)
                    {
                        case ETeethConfiguration.Printed:
                            material = "MILL_BASE_PRINT_TEETH";
                            break;

                        case ETeethConfiguration.Milled:
                            material = "MILL_BASE_MILL_TEETH";
                            break;

                        case ETeethConfiguration.PremanufacturedTeeth:
                            material = "MILL_BASE_PREFAB_TEETH";
                            break;
                    }
                    break;

                case EBaseConfiguration.Printed:
                    switch (UpperTeethConfiguration.Value)
                    {
                        case ETeethConfiguration.Printed:
                            material = "PRINT_BASE_PRINT_TEETH";
                            break;

                        case ETeethConfiguration.Milled:
                            material = "PRINT_BASE_MILL_TEETH";
                            break;

                        case ETeethConfiguration.PremanufacturedTeeth:
                            material = "PRINT_BASE_PREFAB_TEETH";
                            break;
                    }
                    break;

                default:
                    material = DataManager.Instance.GetData(EDataManagerDataType.Material_UpperJaw);
                    break;
            }
            return material;
        }

        /// <summary>
        /// Lower-jaw version of GetUpperMaterial, with the same keys and Material_LowerJaw as the
        /// fallback.
        /// </summary>
        public string GetLowerMaterial()
        {
            var material = string.Empty;
            switch (LowerBaseConfiguration.Value)
            {
                case EBaseConfiguration.MilledGeneric:
                    switch (LowerTeethConfiguration.Value)
                    {
                        case ETeethConfiguration.Printed:
                            material = "MILL_BASE_PRINT_TEETH";
                            break;

                        case ETeethConfiguration.Milled:
                            material = "MILL_BASE_MILL_TEETH";
                            break;

                        case ETeethConfiguration.PremanufacturedTeeth:
                            material = "MILL_BASE_PREFAB_TEETH";
                            break;
                    }
                    break;

                case EBaseConfiguration.Printed:
                    switch (LowerTeethConfiguration.Value)
                    {
                        case ETeethConfiguration.Printed:
                            material = "PRINT_BASE_PRINT_TEETH";
                            break;

                        case ETeethConfiguration.Milled:
                            material = "PRINT_BASE_MILL_TEETH";
                            break;

                        case ETeethConfiguration.PremanufacturedTeeth:
                            material = "PRINT_BASE_PREFAB_TEETH";
                            break;
                    }
                    break;

                default:
                    material = DataManager.Instance.GetData(EDataManagerDataType.Material_LowerJaw);
                    break;
            }
            return material;
        }

        /// <summary>
        /// This key and the two below are constants that do not depend on the configuration.
        /// </summary>
        public string GetMonoblockKey()
        {
            return "MaterialProstheticMonoblock";
        }

        public string GetGingivaKey()
        {
            return "MaterialProstheticGingiva";
        }

        public string GetToothKey()
        {
            return "MaterialProstheticTooth";
        }

        /// <summary>
        /// Returns the stored areas mapped by m only when areas exist, the mask passes
        /// Tools.IsCoverCut, and the jaw chosen by mask.IsUpper() has a load base. Points use
        /// Vector3.Transform, which applies translation. The direction uses TransformNormal, which
        /// ignores translation and does not rescale to unit length.
        /// </summary>
        public List<Tuple<List<Vector3>, Vector3>> GetOcclusalCorrectionAreas(eDentalObject mask, Matrix4x4 m)
        {
            var src = OcclusalCorrectionAreas;
            var conf = mask.IsUpper() ? UpperBaseConfiguration : LowerBaseConfiguration;
            if (src != null && Tools.Tools.IsCoverCut(mask) && (conf.Value == EBaseConfiguration.MilledLoad || conf.Value == EBaseConfiguration.MilledConfigurableLoad))
            {
                return src.Select(area => new Tuple<List<Vector3>, Vector3>(area.Item1.Select(pt => Vector3.Transform(pt, m)).ToList(), Vector3.TransformNormal(area.Item2, m))).ToList();
            }
            // Any other case returns an empty list, never null. Each call builds new lists, so the
            // stored areas are never changed.
            return [];
        }

        /// <summary>
        /// True only for a load base, MilledLoad or MilledConfigurableLoad, with
        /// PremanufacturedTeeth. It gates the pocket range and the partial retained-pair counts.
        /// </summary>
        public bool IsUpperPremanufactured
        {
            get => (UpperBaseConfiguration.Value == EBaseConfiguration.MilledLoad || UpperBaseConfiguration.Value == EBaseConfiguration.MilledConfigurableLoad) && UpperTeethConfiguration.Value == ETeethConfiguration.PremanufacturedTeeth;
        }

        public bool IsLowerPremanufactured
        {
            get => (LowerBaseConfiguration.Value == EBaseConfiguration.MilledLoad || LowerBaseConfiguration.Value == EBaseConfiguration.MilledConfigurableLoad) && LowerTeethConfiguration.Value == ETeethConfiguration.PremanufacturedTeeth;
        }

        /// <summary>
        /// Generic milled or printed bases with prefabricated teeth. Here retainedPairs becomes 8, so no
        /// tooth is fixed.
        /// </summary>
        public bool IsUpperPremanufacturedAll
        {
            get => (UpperBaseConfiguration.Value == EBaseConfiguration.Printed || UpperBaseConfiguration.Value == EBaseConfiguration.MilledGeneric) && UpperTeethConfiguration.Value == ETeethConfiguration.PremanufacturedTeeth;
        }

        /// <summary>
        /// A NoSelection base satisfies neither this nor IsLowerPremanufactured, so it counts as
        /// non-prefabricated with retainedPairs 0.
        /// </summary>
        public bool IsLowerPremanufacturedAll
        {
            get => (LowerBaseConfiguration.Value == EBaseConfiguration.Printed || LowerBaseConfiguration.Value == EBaseConfiguration.MilledGeneric) && LowerTeethConfiguration.Value == ETeethConfiguration.PremanufacturedTeeth;
        }

        /// <summary>
        /// The static field is initialized once by the runtime, no later than the first read of
        /// Instance, even with concurrent readers. That also runs the constructor's D3DApp wiring.
        /// </summary>
        private class Nested
        {
            internal static readonly BalticCore SingletonInstance = new BalticCore();
        }
        public static BalticCore Instance
        {
            get
            {
                return Nested.SingletonInstance;
            }
        }
        /// <summary>
        /// Serializes Instance rather than this. With the private constructor, they are the same
        /// object.
        /// </summary>
        public System.String Serialize() => JsonConvert.SerializeObject(Instance);
        /// <summary>
        /// Loads the JSON into the existing singleton instead of creating a new object, so the
        /// D3DApp lambdas keep reading the same properties.
        /// </summary>
        public async Task DeserializeAsync(System.String content)
        {
            await Instance.PopulateAsync(content);
        }
        public System.String ID() => TagBalticCoreData;
        /// <summary>
        /// A null dictionary is replaced with a new one, which the ref parameter hands back to the
        /// caller. The JSON is stored under TagBalticCoreData through AddOrReplaceNoCase.
        /// </summary>
        public static void Serialize(ref System.Collections.Generic.Dictionary<System.String, System.Object> dict)
        {
            if (dict == null) { dict = []; }
            dict.AddOrReplaceNoCase(TagBalticCoreData, JsonConvert.SerializeObject(Instance));
        }
        public static async Task DeserializeAsync(Messages.RestoreToolStateMessage e)
        {
            // If ParseSafely leaves balticData null, it becomes an empty string before being
            // passed to DeserializeAsync.
            e.ParseSafely(TagBalticCoreData, out string balticData); balticData ??= string.Empty;
            await Instance.DeserializeAsync(balticData);
        }
        /// <summary>
        /// Cleanup is delegated to the base class's ResetAllPropertiesAsync.
        /// </summary>
        public Task CleanUpAsync() => ResetAllPropertiesAsync();
        public void RewriteFuture() { }
    }
}
