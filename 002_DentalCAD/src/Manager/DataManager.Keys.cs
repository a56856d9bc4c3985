using System;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Xml.Serialization;
using Dental.VisLibPP;
using Dental.Utils.Core;
using Windows.Storage;
using System.IO;

namespace Dental.CAD.Manager
{
    /// <summary>
    /// These are keys for per-project data. New members go at the end, because inserting one shifts
    /// the numeric value of every member after it.
    /// </summary>
    public enum EDataManagerDataType
    {
        ProjectName,
        SelectedTeethMaster,
        FunctionalImpression,
        AllInOneScan,
        ModelAnalysisStepsActive,
        OriginalUpperJawHandle, // the large pocket for the upper jaw cannot be visualized properly and thus we keep a record of the original handle
        CorrectionAreaMethod,
        InsertionDirection_UpperJaw,
        InsertionDirection_LowerJaw,
        MinBaseThickness_UpperJaw,
        MinBaseThickness_LowerJaw,
        ToothSegmentationPolylineHandles,
        MillingDiameter_UpperJaw,
        MillingDiameter_LowerJaw,
        Undercuts_Angle_UpperJaw,
        Undercuts_Angle_LowerJaw,
        Undercuts_Offset_UpperJaw,
        Undercuts_Offset_LowerJaw,
        Undercuts_Undercut_UpperJaw,
        Undercuts_Undercut_LowerJaw,
        // the actual scan file for the upper and lower jaw, as opposed to the selected teethmaster 
        // because e.g. the situscan gets its own name for the scan file :)
        ScanFile_UpperJaw,
        ScanFile_LowerJaw,
        ScanFile_Vestibular,
        ScanFile_AllInOne,
        ScanFile_Facial,
        // Filenames (incl. path) for the calculated object in 
        // case the user switches from baltic to baltic plus 
        // and we do not want to calc the stuff again
        ConstructionFile_Filename_UpperJaw,
        ConstructionFile_Filename_LowerJaw,
        /// <summary>
        /// Obsolete with error=true keeps the member's slot, so later values keep their numbers,
        /// while any use of it fails to compile.
        /// </summary>
        [Obsolete("Should not be used - kept for historical reasons.", true)]
        UseMillingOBSOLETE,
        PocketInformation,
        /// <summary>
        /// This is also kept only to hold its position in the enum. Any reference to it is a
        /// compile error.
        /// </summary>
        [Obsolete("Should not be used - kept for historical reasons.", true)]
        ObjectListOBSOLETE, // Dictionary containing "mode" -> List of File handles which are relevant for the export
        MaterialProstheticGingiva_UpperJaw,
        MaterialProstheticMonoblock_UpperJaw,
        MaterialProstheticTooth_UpperJaw,
        MaterialProstheticGingiva_LowerJaw,
        MaterialProstheticMonoblock_LowerJaw,
        MaterialProstheticTooth_LowerJaw,
        Color_UpperJaw,
        Color_LowerJaw,
        SituScan_UpperJaw,
        // Base serving system (UPPER)
        ProstheticBaseThickness_UpperJaw,
        ProstheticBaseCervicalThickness_UpperJaw,
        ProstheticBaseMinThicknessUnderTeeth_UpperJaw,
        ProstheticBaseToothPocketOffsetAnterior_UpperJaw,
        ProstheticBaseToothPocketOffset_UpperJaw,
        ProstheticBaseMillingMachineAxes_UpperJaw, // this is a string, because it is in doubt whether 3D printer works with the same enum
        ProstheticBaseToothPocketMode_UpperJaw,
        PreparationType_UpperJaw,
        ProstheticMonoblockMode_UpperJaw,
        // Base serving system (LOWER)
        SituScan_LowerJaw,
        ProstheticBaseThickness_LowerJaw,
        ProstheticBaseCervicalThickness_LowerJaw,
        ProstheticBaseMinThicknessUnderTeeth_LowerJaw,
        ProstheticBaseToothPocketOffsetAnterior_LowerJaw,
        ProstheticBaseToothPocketOffset_LowerJaw,
        ProstheticBaseMillingMachineAxes_LowerJaw, // this is a string, because it is in doubt whether 3D printer works with the same enum
        ProstheticBaseToothPocketMode_LowerJaw,
        PreparationType_LowerJaw,
        ProstheticMonoblockMode_LowerJaw,
        // Chosen material identifiers
        Material_UpperJaw,
        Material_LowerJaw,
        // Baltic full-scale-milling parameters
        ProstheticBaseBottomMorphologicalClosureRadius_UpperJaw,
        ProstheticBaseBottomMorphologicalClosureRadius_LowerJaw,
        // Baltic precisionless parameters
        Undercuts_Smoothing_UpperJaw,
        Undercuts_Smoothing_LowerJaw,
        // Baltic custom tray offset parameter
        CustomTrayOffset_UpperJaw,
        CustomTrayOffset_LowerJaw,
        // Mode setting
        AdvancedModelAnalysis,
        // Materials chosen in the material expander, per jaw
        MaterialUpperColorSetGlobal,
        MaterialLowerColorSetGlobal,
        MaterialUpperGingivaAndBaseColorSetGlobal,
        MaterialLowerGingivaAndBaseColorSetGlobal,
        MaterialUpperToothColorSetGlobal,
        MaterialLowerToothColorSetGlobal,
        MaterialUpperMinimumThicknessSetGlobal,
        MaterialLowerMinimumThicknessSetGlobal,
        // Monoblock ratio choices
        MonoRatio,
        MonoColorRatio,
        // Export parameters kept per jaw (GetParameterDataFromSettings)
        AdvancedModelAnalysis_LowerJaw,
        AxialOffsetOpposingAreasFineSurface_UpperJaw,
        AxialOffsetOpposingAreasFineSurface_LowerJaw,
        AxialOffsetOpposingAreasRoughSurface_UpperJaw,
        AxialOffsetOpposingAreasRoughSurface_LowerJaw,
        CorrectOpposingAreasVolumetricDogLeash_UpperJaw,
        CorrectOpposingAreasVolumetricDogLeash_LowerJaw,
        FeatherEdges_UpperJaw,
        FeatherEdges_LowerJaw,
        JointSpace_UpperJaw,
        JointSpace_LowerJaw,
        MarginLineMode_UpperJaw,
        MarginLineMode_LowerJaw,
        CombinedHash
    }

    /// <summary>
    /// Numeric parameters in the parameter database are constructed of SetID + NumberID.
    /// The EParameterID encompasses individual NumberIDs, which are meaningful w.r.t. baltic.
    /// To achieve a certain baltic numeric parameter, look up the current SetID for the parameter context and add the desired number id.
    /// </summary>
    public enum ENumericParameterEnum
    {
        /// <summary>
        /// NULL is 0, so an unset or default value maps to no parameter.
        /// </summary>
        NULL,
        TargetVertexCount,

        // Occlusional Plane
        OcclusionalPlane_SliderForBackwards,
        OcclusionalPlane_SliderLeftRight,
        OcclusionalPlane_SliderUpDown,
        OcclusionalPlane_SliderLeftRightRotation,
        OcclusionalPlane_SliderUpDownRotation,
        OcclusionalPlane_SliderAroundRotation,
        OcclusionalPlane_BiteOpening,

        // Teeth Arrangement
        RapheMedianLimit_Slider,

        // Modelaxis Limits
        LabialSurfaceLimit_Slider,

        // Contour Line
        FrontalAlveolarPlane_Slider,

        /// <summary>
        /// These generic ids have no jaw suffix. The jaw is chosen through the SetID the id is
        /// added to, not by the id itself.
        /// </summary>
        Undercuts_Offset,
        Undercuts_Angle,
        Undercuts_Undercut,
        Undercuts_Smoothing,
        MillingDiameter,

        DentureBorder_BaseThickness,
        DentureBorder_PosteriorPalatalSealThickness,
        DentureBorder_ReliefAreas,
        DentureBorder_TorusPalatinum,
        CustomTrayOffset,

        TeethMaster_MoveForBackwards,
        TeethMaster_MoveLeftRight,
        TeethMaster_MoveUpDown,
        TeethMaster_RotateLeftRight,
        TeethMaster_RotateUpDown,
        TeethMaster_RotateAround,

        FreeForming_Add_Strength,
        FreeForming_Remove_Strength,
        FreeForming_Smooth_Strength,
        FreeForming_Flatten_Strength,
        FreeForming_BrushSize,
        FreeForming_TeethRemovalOffset,

        InsertionDirectionLimit,
        MorphologicalClosureRadius,
        MillingAngleLimit,

        FlipOKETFlag,

        /// <summary>
        /// These obsolete members are kept so that every NumberID after them keeps its value.
        /// Removing one would change the computed SetID + NumberID of all later parameters.
        /// </summary>
        [Obsolete("KEPT FOR HISTORICAL REASONS", true)]
        ConfigurableTeethmasterFlagOBSOLETE,

        [Obsolete("KEPT FOR HISTORICAL REASONS", true)]
        ReplaceMillingBlanksFlagOBSOLETE,

        // Facial Mesh
        FacialMeshOpacity
    }

    /// <summary>
    /// The byte backing keeps the value to one byte, so new members must stay within 0 to 255.
    /// </summary>
    public enum EReconstructionType: byte
    {
        NULL,
        BDS,
        Antagonist
    }

    /// <summary>
    /// The task of a condition field is to isolate meaningful name tags (= consistency in the data manager)
    /// </summary>
    public static class ConditionFields
    {
        /// <summary>
        /// Keys are all lowercase, so they must match exactly when looked up.
        /// </summary>
        public const string TIF = "tif";
        public const string ShowModelAnalysis = "showmodelanalysis";
        public const string UsesMilling = "usesmilling";
        public const string FunctionalImpression = "functionalimpression";
        public const string IsFunctionalImpressionInfoInDentalProject = "isfunctionalimpressioninfoindentalproject";
        public const string AntagonistUpperJaw = "antagonistupperjaw";
        public const string AntagonistLowerJaw = "antagonistlowerjaw";
        public const string AllInOneScan = "allinonescan";
        /// <summary>
        /// The constant's name differs from its key text. Look values up by this constant, not by a
        /// string made from the name.
        /// </summary>
        public const string FacialMesh = "facialscantexmesh";
        public const string DentureBorder = "dentureborder";

        public const string SolbeNorelection = "solbenorelection";

        // key fitting / key milling
        public const string KeySize = "bdkeysize";
        public const string KeyAlignmentSuccess = "keyalignmentsuccess";
        public const string AdvancedModelAnalysis = "advancedmodelanalysis";
        public const string ImportedDataOnce = "importeddataonce";
    }
}
