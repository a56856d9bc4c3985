/*
 * Parameter kinds, numbered implicitly from MinThickness as 0 to UndercutsUndercut as 63. Each
 * member's XmlEnum name equals its identifier, so XmlSerializer writes and reads these names as
 * text. A member can be renamed in code without changing the XML, as long as its XmlEnum name
 * stays. Text that matches no XmlEnum name makes deserialization fail rather than fall back to
 * Unknown.
 */
namespace Dental.Utils.Core
{
    using System.Xml.Serialization;

    /// <summary>
    /// Sync with OLTeethParameterType enum in Feature_OpenLibrary
    /// </summary>
    public enum EParameterType
    {
        /// <summary>
        /// MinThickness is 0, so a field never assigned reads as MinThickness, not Unknown.
        /// </summary>
        [XmlEnum(Name = "MinThickness")]
        MinThickness,
        [XmlEnum(Name = "MillingDiameter")]
        MillingDiameter,
        /// <summary>
        /// Matching of the XML text is case-sensitive, so a value spelled with a lower-case first
        /// letter would not parse.
        /// </summary>
        [XmlEnum(Name = "ProstheticBaseBottomBlockOutAngle")]
        ProstheticBaseBottomBlockOutAngle,
        [XmlEnum(Name = "ProstheticBaseBottomBlockOutOffset")]
        ProstheticBaseBottomBlockOutOffset,
        [XmlEnum(Name = "ProstheticBaseBottomMaxAllowedUndercut")]
        ProstheticBaseBottomMaxAllowedUndercut,
        [XmlEnum(Name = "ProstheticBaseBottomMorphologicalClosureRadius")]
        ProstheticBaseBottomMorphologicalClosureRadius,
        /// <summary>
        /// FreeformStrength is 6 and FreeformStrengthForHugeMeshes is 12; they are separate members
        /// with separate XML names.
        /// </summary>
        [XmlEnum(Name = "FreeformStrength")]
        FreeformStrength,
        [XmlEnum(Name = "FreeformBrushSize")]
        FreeformBrushSize,
        /// <summary>
        /// MillingMachineAxes is 8; ProstheticBaseMillingMachineAxes at 28 is a different value.
        /// </summary>
        [XmlEnum(Name = "MillingMachineAxes")]
        MillingMachineAxes,
        [XmlEnum(Name = "ProstheticBaseThickness")]
        ProstheticBaseThickness,
        [XmlEnum(Name = "ProstheticBaseCervicalThickness")]
        ProstheticBaseCervicalThickness,
        [XmlEnum(Name = "ProstheticBaseMorphologicalClosureRadius")]
        ProstheticBaseMorphologicalClosureRadius,
        [XmlEnum(Name = "FreeformStrengthForHugeMeshes")]
        FreeformStrengthForHugeMeshes,
        [XmlEnum(Name = "FreeformBrushSizeForHugeMeshes")]
        FreeformBrushSizeForHugeMeshes,
        [XmlEnum(Name = "DistanceToGingiva")]
        DistanceToGingiva,
        [XmlEnum(Name = "BlockoutMode")]
        BlockoutMode,
        [XmlEnum(Name = "MillingMode")]
        MillingMode,
        [XmlEnum(Name = "ProstheticBaseToothPocketOffset")]
        ProstheticBaseToothPocketOffset,
        [XmlEnum(Name = "ProstheticBaseToothPocketInsertionDirectionAngleLimit")]
        ProstheticBaseToothPocketInsertionDirectionAngleLimit,
        [XmlEnum(Name = "ProstheticToothMinThickness")]
        ProstheticToothMinThickness,
        [XmlEnum(Name = "ProstheticToothRotationLockDepth")]
        ProstheticToothRotationLockDepth,
        [XmlEnum(Name = "ProstheticToothRotationLockWidth")]
        ProstheticToothRotationLockWidth,
        [XmlEnum(Name = "ProstheticToothRotationLockRatio")]
        ProstheticToothRotationLockRatio,
        [XmlEnum(Name = "ProstheticToothAddRotationLock")]
        ProstheticToothAddRotationLock,
        [XmlEnum(Name = "ProstheticToothEnforceNesting")]
        ProstheticToothEnforceNesting,
        [XmlEnum(Name = "SituScan")]
        SituScan,
        [XmlEnum(Name = "ProstheticBaseMinThicknessUnderTeeth")]
        ProstheticBaseMinThicknessUnderTeeth,
        [XmlEnum(Name = "ProstheticBaseToothPocketOffsetAnterior")]
        ProstheticBaseToothPocketOffsetAnterior,
        [XmlEnum(Name = "ProstheticBaseMillingMachineAxes")]
        ProstheticBaseMillingMachineAxes,
        [XmlEnum(Name = "ProstheticBaseToothPocketMode")]
        ProstheticBaseToothPocketMode,
        [XmlEnum(Name = "PreparationType")]
        PreparationType,
        [XmlEnum(Name = "ProstheticMonoblockMode")]
        ProstheticMonoblockMode,
        /// <summary>
        /// Unknown is 32 and sits mid-list, so it is neither the default value nor the highest.
        /// </summary>
        [XmlEnum(Name = "Unknown")]
        Unknown,
        /// <summary>
        /// CustomTrayOffset is 33. From AbutmentType at 34 onward, members run in alphabetical
        /// order. Inserting a member alphabetically would still renumber everything after it, so
        /// values stored as numbers stay valid only when members are appended.
        /// </summary>
        [XmlEnum(Name = "CustomTrayOffset")]
        CustomTrayOffset,
        [XmlEnum(Name = "AbutmentType")]
        AbutmentType,
        [XmlEnum(Name = "AdvancedModelAnalysis")]
        AdvancedModelAnalysis,
        [XmlEnum(Name = "AssemblyType")]
        AssemblyType,
        [XmlEnum(Name = "AxialOffsetOpposingAreasFineSurface")]
        AxialOffsetOpposingAreasFineSurface,
        [XmlEnum(Name = "AxialOffsetOpposingAreasRoughSurface")]
        AxialOffsetOpposingAreasRoughSurface,
        [XmlEnum(Name = "BaseThickness")]
        BaseThickness,
        [XmlEnum(Name = "Color")]
        Color,
        [XmlEnum(Name = "CorrectOpposingAreasVolumetricDogLeash")]
        CorrectOpposingAreasVolumetricDogLeash,
        [XmlEnum(Name = "FeatherEdges")]
        FeatherEdges,
        [XmlEnum(Name = "InsertionDirectionUCAngle")]
        InsertionDirectionUCAngle,
        [XmlEnum(Name = "InsertionDirectionUCBlockout")]
        InsertionDirectionUCBlockout,
        [XmlEnum(Name = "InsertionDirectionUCOffset")]
        InsertionDirectionUCOffset,
        [XmlEnum(Name = "JointSpace")]
        JointSpace,
        [XmlEnum(Name = "MarginLineMode")]
        MarginLineMode,
        [XmlEnum(Name = "Material")]
        Material,
        [XmlEnum(Name = "MaterialProstheticGingiva")]
        MaterialProstheticGingiva,
        [XmlEnum(Name = "MaxOffsetOnTiltedImplants")]
        MaxOffsetOnTiltedImplants,
        [XmlEnum(Name = "MilledBridgeThickness")]
        MilledBridgeThickness,
        [XmlEnum(Name = "MillingDepth")]
        MillingDepth,
        [XmlEnum(Name = "MinBaseThickness")]
        MinBaseThickness,
        [XmlEnum(Name = "MinExtrusionLength")]
        MinExtrusionLength,
        [XmlEnum(Name = "MinServiceCuspThickness")]
        MinServiceCuspThickness,
        [XmlEnum(Name = "ModellationHelp")]
        ModellationHelp,
        [XmlEnum(Name = "PostProcessingBorderThicknessCEREC")]
        PostProcessingBorderThicknessCEREC,
        [XmlEnum(Name = "PostProcessingOverhangThicknessCEREC")]
        PostProcessingOverhangThicknessCEREC,
        /// <summary>
        /// The underscore is part of both the identifier and the XML text.
        /// </summary>
        [XmlEnum(Name = "TeethLineFit_FitDegree")]
        TeethLineFit_FitDegree,
        [XmlEnum(Name = "ToothNumberingOffset")]
        ToothNumberingOffset,
        [XmlEnum(Name = "UndercutsAngle")]
        UndercutsAngle,
        [XmlEnum(Name = "UndercutsOffset")]
        UndercutsOffset,
        /// <summary>
        /// UndercutsUndercut is 63, the highest value; a member appended after it gets 64.
        /// </summary>
        [XmlEnum(Name = "UndercutsUndercut")]
        UndercutsUndercut,
    }
}
