namespace Dental.Utils.Core
{
    using System.Xml.Serialization;

    /// <summary>
    /// Sync with OLTeethParameterType enum in Feature_OpenLibrary
    /// </summary>
    public enum EParameterType
    {
        /// <summary>
        /// Each XmlEnum name equals its member name. Keeping the string lets a member be renamed
        /// without changing the XML.
        /// </summary>
        [XmlEnum(Name = "MinThickness")]
        MinThickness,
        [XmlEnum(Name = "MillingDiameter")]
        MillingDiameter,
        [XmlEnum(Name = "ProstheticBaseBottomBlockOutAngle")]
        ProstheticBaseBottomBlockOutAngle,
        [XmlEnum(Name = "ProstheticBaseBottomBlockOutOffset")]
        ProstheticBaseBottomBlockOutOffset,
        [XmlEnum(Name = "ProstheticBaseBottomMaxAllowedUndercut")]
        ProstheticBaseBottomMaxAllowedUndercut,
        [XmlEnum(Name = "ProstheticBaseBottomMorphologicalClosureRadius")]
        ProstheticBaseBottomMorphologicalClosureRadius,
        [XmlEnum(Name = "FreeformStrength")]
        FreeformStrength,
        [XmlEnum(Name = "FreeformBrushSize")]
        FreeformBrushSize,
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
        /// Unknown is not last: its ordinal falls between other members, while the XML name stays
        /// fixed.
        /// </summary>
        [XmlEnum(Name = "Unknown")]
        Unknown,
        [XmlEnum(Name = "CustomTrayOffset")]
        CustomTrayOffset,
    }
}
