using System;

namespace Dental.VisLibPP.Core
{
    /// <summary>
    /// Packs an object identifier into 64 bits: the type in the top byte, property flags below it,
    /// location flags in bits 32 to 39, an index in bits 16 to 31 and a sub-index in the low 16
    /// bits.
    /// </summary>
    [Flags]
    public enum eDentalObject : ulong
    {
        Null = 0UL,

        TypeMask = 0xFF00_0000_0000_0000,
        PropertyMask = 0x00FF_FF00_0000_0000,
        /// <summary>
        /// Covers bits 32 to 39, where the Upper, Lower, Left, Right and Front, Back, Inner, Outer
        /// flags sit.
        /// </summary>
        LocationMask = 0x00FF_00000000,
        /// <summary>
        /// Covers bits 16 to 31, where the per-type index counted in IndexStep units is stored.
        /// </summary>
        IndexMask = 0xFFFF_0000,
        /// <summary>
        /// Low 16 bits, left free for a sub-index such as a point number within a polyline.
        /// </summary>
        SubIndexMask = 0x00000000_FFFF,

        /// <summary>
        /// Type bits may be combined, as PolylinePoint shows, so test them with the mask rather
        /// than by equality.
        /// </summary>
        Point = 0b00000001UL << 56,
        Polyline = 0b00000010UL << 56,
        Mesh = 0b00000100UL << 56,
        Plane = 0b00001000UL << 56,
        TexMesh = 0b00010000UL << 56,
        PolylinePoint = Polyline | Point,

        /// <summary>
        /// Property flags sit in bits 41 to 46; PropertyMask also covers bits 40 and 47 to 55.
        /// </summary>
        Closed = 0b1UL << 41,
        Unique = 0b1UL << 42,
        Marker = 0b1UL << 43,
        Fixed = 0b1UL << 44,
        Colored = 0b1UL << 45,
        Special = 0b1UL << 46,

        /// <summary>
        /// Jaw and side flags use bits 36 to 39 and may be combined, e.g. Upper | Left.
        /// </summary>
        Upper = 0b0001UL << 36,
        Lower = 0b0010UL << 36,
        Left = 0b0100UL << 36,
        Right = 0b1000UL << 36,
        /// <summary>
        /// Front uses the same bit as the value 1 in the index region of
        /// LowerFront_StopArea_UPolyline and similar members.
        /// </summary>
        Front = 0b0001UL << 32,
        Back = 0b0010UL << 32,
        Inner = 0b0100UL << 32,
        Outer = 0b1000UL << 32,

        /// <summary>
        /// These two overlap the location bits and the top of the index field, so treat them as
        /// bounds, not flags.
        /// </summary>
        CustomMinIndex = 1UL << 30,
        CustomMaxIndex = 255UL << 24,

        /// <summary>
        /// One index step; index n is written as n &lt;&lt; 16, e.g. 3UL &lt;&lt; 16 equals 196608.
        /// </summary>
        IndexStep = 1UL << 16,

        /// <summary>
        /// Index numbers are counted separately for each type, so point index 1 and polyline index
        /// 1 differ only in the type byte.
        /// </summary>
        OcclusalPlane_Point = Point | (1UL << 16),
        Left_OcclusalPlane_UPoint = Unique | Left | OcclusalPlane_Point,
        Right_OcclusalPlane_UPoint = Unique | Right | OcclusalPlane_Point,
        Front_OcclusalPlane_UPoint = Unique | Front | OcclusalPlane_Point,
        AlveolarRidgeMedian_Point = Point | (2UL << 16),
        Upper_AlveolarRidgeMedian_UPoint = Unique | Upper | AlveolarRidgeMedian_Point,
        Lower_AlveolarRidgeMedian_UPoint = Unique | Lower | AlveolarRidgeMedian_Point,
        FirstPremolar_Point = Point | (3UL << 16),
        UpperLeft_FirstPremolar_UPoint = Unique | Upper | Left | FirstPremolar_Point,
        UpperRight_FirstPremolar_UPoint = Unique | Upper | Right | FirstPremolar_Point,
        LowerLeft_FirstPremolar_UPoint = Unique | Lower | Left | FirstPremolar_Point,
        LowerRight_FirstPremolar_UPoint = Unique | Lower | Right | FirstPremolar_Point,
        FirstMolar_Point = Point | (4UL << 16),
        UpperLeft_FirstMolar_UPoint = Unique | Upper | Left | FirstMolar_Point,
        UpperRight_FirstMolar_UPoint = Unique | Upper | Right | FirstMolar_Point,
        LowerLeft_FirstMolar_UPoint = Unique | Lower | Left | FirstMolar_Point,
        LowerRight_FirstMolar_UPoint = Unique | Lower | Right | FirstMolar_Point,
        LastMolarStop_Point = Point | (5UL << 16),
        UpperLeft_LastMolarStop_UPoint = Unique | Upper | Left | LastMolarStop_Point,
        UpperRight_LastMolarStop_UPoint = Unique | Upper | Right | LastMolarStop_Point,
        LowerLeft_LastMolarStop_UPoint = Unique | Lower | Left | LastMolarStop_Point,
        LowerRight_LastMolarStop_UPoint = Unique | Lower | Right | LastMolarStop_Point,
        Canine_Point = Point | (6UL << 16),
        UpperLeft_Canine_UPoint = Unique | Upper | Left | Canine_Point,
        UpperRight_Canine_UPoint = Unique | Upper | Right | Canine_Point,
        LowerLeft_Canine_UPoint = Unique | Lower | Left | Canine_Point,
        LowerRight_Canine_UPoint = Unique | Lower | Right | Canine_Point,
        /// <summary>
        /// Jaw is fixed in the base value here, so the unique variants add only the side.
        /// </summary>
        TuberMaxillae_Point = Point | Upper | (7UL << 16),
        Left_TuberMaxillae_UPoint = Unique | Left | TuberMaxillae_Point,
        Right_TuberMaxillae_UPoint = Unique | Right | TuberMaxillae_Point,
        TrigonumRetromolaris_Point = Point | Lower | (8UL << 16),
        Left_TrigonumRetromolaris_UPoint = Unique | Left | TrigonumRetromolaris_Point,
        Right_TrigonumRetromolaris_UPoint = Unique | Right | TrigonumRetromolaris_Point,
        LingualFrenulum_UPoint = Point | Lower | Unique | (9UL << 16),
        LabialFrenulum_Point = Point | (10UL << 16),
        Upper_LabialFrenulum_UPoint = Unique | Upper | LabialFrenulum_Point,
        Lower_LabialFrenulum_UPoint = Unique | Lower | LabialFrenulum_Point,
        LowerLeft_LabialFrenulum_UPoint = Unique | Lower | Left | LabialFrenulum_Point,
        LowerRight_LabialFrenulum_UPoint = Unique | Lower | Right | LabialFrenulum_Point,
        BuccalFrenulum_Point = Point | (11UL << 16),
        UpperLeft_BuccalFrenulum_UPoint = Unique | Upper | Left | BuccalFrenulum_Point,
        UpperRight_BuccalFrenulum_UPoint = Unique | Upper | Right | BuccalFrenulum_Point,
        LowerLeft_BuccalFrenulum_UPoint = Unique | Lower | Left | BuccalFrenulum_Point,
        LowerRight_BuccalFrenulum_UPoint = Unique | Lower | Right | BuccalFrenulum_Point,
        PterygomandupularFold_Point = Point | Upper | (12UL << 16),
        Left_PterygomandupularFold_UPoint = Unique | Left | PterygomandupularFold_Point,
        Right_PterygomandupularFold_UPoint = Unique | Right | PterygomandupularFold_Point,
        MucolabialFold_Point = Point | (13UL << 16),
        Upper_MucolabialFold_UPoint = Unique | Upper | MucolabialFold_Point,
        Lower_MucolabialFold_UPoint = Unique | Lower | MucolabialFold_Point,
        SuggestedFirstMolar_Point = Point | (14UL << 16),
        UpperLeft_SuggestedFirstMolar_UPoint = Unique | Upper | Left | SuggestedFirstMolar_Point,
        UpperRight_SuggestedFirstMolar_UPoint = Unique | Upper | Right | SuggestedFirstMolar_Point,
        LowerLeft_SuggestedFirstMolar_UPoint = Unique | Lower | Left | SuggestedFirstMolar_Point,
        LowerRight_SuggestedFirstMolar_UPoint = Unique | Lower | Right | SuggestedFirstMolar_Point,
        SuggestedLastMolarStop_Point = Point | (15UL << 16),
        LowerLeft_SuggestedLastMolarStop_UPoint = Unique | Lower | Left | SuggestedLastMolarStop_Point,
        LowerRight_SuggestedLastMolarStop_UPoint = Unique | Lower | Right | SuggestedLastMolarStop_Point,
        PosteriorPalatalSealConnector_Point = Point | Upper | (16UL << 16),
        Left_ConnectorPPS_UPoint = Unique | Left | Upper | PosteriorPalatalSealConnector_Point,
        Right_ConnectorPPS_UPoint = Unique | Right | Upper | PosteriorPalatalSealConnector_Point,
        SuggestedAlveolarRidgeMedian_Point = Point | (17UL << 16),
        Upper_SuggestedAlveolarRidgeMedian_UPoint = Unique | Upper | SuggestedAlveolarRidgeMedian_Point,
        Lower_SuggestedAlveolarRidgeMedian_UPoint = Unique | Lower | SuggestedAlveolarRidgeMedian_Point,
        PosteriorPalatalSealMax_Point = Point | Upper | (18UL << 16),
        Left_MaxHeightPPS_UPoint = Unique | Left | Upper | PosteriorPalatalSealMax_Point,
        Right_MaxHeightPPS_UPoint = Unique | Right | Upper | PosteriorPalatalSealMax_Point,
        DeepestVestibule_Point = Point | (19UL << 16),
        UpperLeft_DeepestVestibule_UPoint = Unique | Upper | Left | DeepestVestibule_Point,
        UpperRight_DeepestVestibule_UPoint = Unique | Upper | Right | DeepestVestibule_Point,
        PapillaIncisiva_UPoint = Point | Unique | (20UL << 16),
        SuturaPalatinaMediana_UPoint = Point | Unique | (21UL << 16),

        /// <summary>
        /// Clears the Point type bit and the sub-index, turning a PolylinePoint identifier back
        /// into its polyline.
        /// </summary>
        Polyline_Extractor = 0xFEFF_FFFF_FFFF_0000UL,
        AlveolarRidge_Polyline = Polyline | (1UL << 16),
        Upper_AlveolarRidge_UPolyline = Unique | Upper | AlveolarRidge_Polyline,
        Lower_AlveolarRidge_UPolyline = Unique | Lower | AlveolarRidge_Polyline,
        DentureBorder_Polyline = Polyline | Closed | (2UL << 16),
        Upper_DentureBorders_UPolyline = Unique | Upper | DentureBorder_Polyline,
        Lower_DentureBorders_UPolyline = Unique | Lower | DentureBorder_Polyline,
        PapillaIncisiva_UPolyline = Polyline | Closed | Unique | Upper | (3UL << 16),
        TuberMaxillae_Polyline = Polyline | Closed | Upper | (4UL << 16),
        Left_TuberMaxillae_UPolyline = Unique | Left | TuberMaxillae_Polyline,
        Right_TuberMaxillae_UPolyline = Unique | Right | TuberMaxillae_Polyline,
        TrigonumRetromolaris_Polyline = Polyline | Closed | Lower | (5UL << 16),
        Left_TrigonumRetromolaris_UPolyline = Unique | Left | TrigonumRetromolaris_Polyline,
        Right_TrigonumRetromolaris_UPolyline = Unique | Right | TrigonumRetromolaris_Polyline,
        TorusPalatinum_UPolyline = Polyline | Closed | Unique | Upper | (6UL << 16),
        PosteriorPalatalSeal_UPolyline = Polyline | Unique | Upper | (7UL << 16),
        StopArea_Polyline = Polyline | Closed | (8UL << 16),
        /// <summary>
        /// (1UL &lt;&lt; 32) sets the same bit as Front; lower front stop areas are marked this
        /// way.
        /// </summary>
        LowerFront_StopArea_UPolyline = Unique | Lower | StopArea_Polyline | (1UL << 32),
        UpperLeftBack_StopArea_UPolyline = Unique | Upper | Left | Back | StopArea_Polyline,
        UpperRightBack_StopArea_UPolyline = Unique | Upper | Right | Back | StopArea_Polyline,
        LowerLeftBack_StopArea_UPolyline = Unique | Lower | Left | Back | StopArea_Polyline,
        LowerRightBack_StopArea_UPolyline = Unique | Lower | Right | Back | StopArea_Polyline,
        LowerLeftFront_StopArea_UPolyline = Unique | Lower | Left | StopArea_Polyline | (1UL << 32),
        LowerRightFront_StopArea_UPolyline = Unique | Lower | Right | StopArea_Polyline | (1UL << 32),
        VestibularFold_Polyline = Polyline | (9UL << 16),
        Lower_VestibularFold_UPolyline = Unique | Lower | VestibularFold_Polyline,
        Upper_VestibularFold_UPolyline = Unique | Upper | VestibularFold_Polyline,
        LineaMylohyoidea_Polyline = Polyline | Closed | (10UL << 16),
        Left_LineaMylohyoidea_UPolyline = Unique | Left | LineaMylohyoidea_Polyline,
        Right_LineaMylohyoidea_UPolyline = Unique | Right | LineaMylohyoidea_Polyline,
        Palate_UPolyline = Polyline | Closed | Unique | Upper | (11UL << 16),
        ConstructionDentureBorder_Polyline = Polyline | Closed | (12UL << 16),
        Upper_ConstructionDentureBorder_UPolyline = Unique | Upper | ConstructionDentureBorder_Polyline,
        Lower_ConstructionDentureBorder_UPolyline = Unique | Lower | ConstructionDentureBorder_Polyline,
        CustomTrayStopArea_Polyline = Polyline | Closed | (13UL << 16),
        LowerRightFront_CustomTrayStopArea_UPolyline = Unique | Lower | Right | CustomTrayStopArea_Polyline | (1UL << 32),
        LowerLeftFront_CustomTrayStopArea_UPolyline = Unique | Lower | Left | CustomTrayStopArea_Polyline | (1UL << 32),
        UpperRightFront_CustomTrayStopArea_UPolyline = Unique | Upper | Right | CustomTrayStopArea_Polyline | (1UL << 32),
        UpperLeftFront_CustomTrayStopArea_UPolyline = Unique | Upper | Left | CustomTrayStopArea_Polyline | (1UL << 32),
        LowerRightBack_CustomTrayStopArea_UPolyline = Unique | Lower | Right | Back | CustomTrayStopArea_Polyline,
        LowerLeftBack_CustomTrayStopArea_UPolyline = Unique | Lower | Left | Back | CustomTrayStopArea_Polyline,
        UpperRightBack_CustomTrayStopArea_UPolyline = Unique | Upper | Right | Back | CustomTrayStopArea_Polyline,
        UpperLeftBack_CustomTrayStopArea_UPolyline = Unique | Upper | Left | Back | CustomTrayStopArea_Polyline,
        OcclusalCorrectionArea_Polyline = Polyline | Closed | (14UL << 16),
        Upper_OcclusalCorrectionArea_UPolyline = Unique | Upper | OcclusalCorrectionArea_Polyline,
        Lower_OcclusalCorrectionArea_UPolyline = Unique | Lower | OcclusalCorrectionArea_Polyline,

        RapheMedian_Plane = Plane | (1UL << 16),
        Lower_RapheMedian_UPlane = Unique | Lower | RapheMedian_Plane,
        Upper_RapheMedian_UPlane = Unique | Upper | RapheMedian_Plane,
        LabialSurfaceLimit_Plane = Plane | (2UL << 16),
        Upper_LabialSurfaceLimit_UPlane = Unique | Upper | LabialSurfaceLimit_Plane,
        Lower_LabialSurfaceLimit_UPlane = Unique | Lower | LabialSurfaceLimit_Plane,
        Occlusal_UPlane = Plane | Unique | (3UL << 16),
        CorrectionArea_Plane = Plane | (4UL << 16),
        LowerLeft_CorrectionArea_UPlane = Unique | Lower | Left | CorrectionArea_Plane,
        LowerRight_CorrectionArea_UPlane = Unique | Lower | Right | CorrectionArea_Plane,
        UpperLeft_CorrectionArea_UPlane = Unique | Upper | Left | CorrectionArea_Plane,
        UpperRight_CorrectionArea_UPlane = Unique | Upper | Right | CorrectionArea_Plane,
        /// <summary>
        /// Inner and Outer flags split each correction area plane into two distinct identifiers.
        /// </summary>
        OuterUpperLeft_CorrectionArea_UPlane = Outer | UpperLeft_CorrectionArea_UPlane,
        OuterUpperRight_CorrectionArea_UPlane = Outer | UpperRight_CorrectionArea_UPlane,
        OuterLowerLeft_CorrectionArea_UPlane = Outer | LowerLeft_CorrectionArea_UPlane,
        OuterLowerRight_CorrectionArea_UPlane = Outer | LowerRight_CorrectionArea_UPlane,
        InnerUpperLeft_CorrectionArea_UPlane = Inner | UpperLeft_CorrectionArea_UPlane,
        InnerUpperRight_CorrectionArea_UPlane = Inner | UpperRight_CorrectionArea_UPlane,
        InnerLowerLeft_CorrectionArea_UPlane = Inner | LowerLeft_CorrectionArea_UPlane,
        InnerLowerRight_CorrectionArea_UPlane = Inner | LowerRight_CorrectionArea_UPlane,
        LastMolarStop_Plane = Plane | (5UL << 16),
        Left_LastMolarStop_UPlane = Unique | Lower | Left | LastMolarStop_Plane,
        Right_LastMolarStop_UPlane = Unique | Lower | Right | LastMolarStop_Plane,
        BasicStatic_Plane = Plane | Lower | (6UL << 16),
        Left_BasicStatic_UPlane = Unique | Left | BasicStatic_Plane,
        Right_BasicStatic_UPlane = Unique | Right | BasicStatic_Plane,
        FrontalAlveolar_UPlane = Plane | Unique | Lower | (7UL << 16),

        Jaw_Mesh = Mesh | (1UL << 16),
        Upper_Jaw_UMesh = Jaw_Mesh | Unique | Upper,
        Lower_Jaw_UMesh = Jaw_Mesh | Unique | Lower,
        Base_Mesh = Mesh | (2UL << 16),
        Upper_Base_UMesh = Base_Mesh | Unique | Upper,
        Lower_Base_UMesh = Base_Mesh | Unique | Lower,
        PreBase_Mesh = Mesh | (3UL << 16),
        Upper_PreBase_UMesh = PreBase_Mesh | Unique | Upper,
        Lower_PreBase_UMesh = PreBase_Mesh | Unique | Lower,
        Vestibular_UMesh = Mesh | Unique | (4UL << 16),
        Left_Vestibular_UMesh = Vestibular_UMesh | Left,
        Right_Vestibular_UMesh = Vestibular_UMesh | Right,
        GumAndTeeth_Mesh = Mesh | (5UL << 16),
        Upper_GumAndTeeth_UMesh = GumAndTeeth_Mesh | Unique | Upper,
        Lower_GumAndTeeth_UMesh = GumAndTeeth_Mesh | Unique | Lower,
        SelectedTeethMaster_Mesh = Mesh | (6UL << 16),
        Upper_SelectedTeethMaster_UMesh = SelectedTeethMaster_Mesh | Unique | Upper,
        Lower_SelectedTeethMaster_UMesh = SelectedTeethMaster_Mesh | Unique | Lower,
        Teeth_Mesh = Mesh | (7UL << 16),
        Upper_Teeth_UMesh = Teeth_Mesh | Unique | Upper,
        Lower_Teeth_UMesh = Teeth_Mesh | Unique | Lower,
        MillingBlank_Mesh = Mesh | (8UL << 16),
        Upper_MillingBlank_UMesh = MillingBlank_Mesh | Unique | Upper,
        Lower_MillingBlank_UMesh = MillingBlank_Mesh | Unique | Lower,
        Gum_Mesh = Mesh | (9UL << 16),
        Upper_Gum_UMesh = Gum_Mesh | Unique | Upper,
        Lower_Gum_UMesh = Gum_Mesh | Unique | Lower,
        GumAndBase_Mesh = Mesh | (10UL << 16),
        Upper_GumAndBase_UMesh = GumAndBase_Mesh | Unique | Upper,
        Lower_GumAndBase_UMesh = GumAndBase_Mesh | Unique | Lower,
        ReliefZonesJaw_Mesh = Mesh | (11UL << 16),
        Upper_ReliefZonesJaw_UMesh = ReliefZonesJaw_Mesh | Unique | Upper,
        Lower_ReliefZonesJaw_UMesh = ReliefZonesJaw_Mesh | Unique | Lower,
        SimplifiedBase_Mesh = Mesh | (12UL << 16),
        Upper_SimplifiedBase_UMesh = SimplifiedBase_Mesh | Unique | Upper,
        Lower_SimplifiedBase_UMesh = SimplifiedBase_Mesh | Unique | Lower,
        AllInOne_UMesh = Mesh | Unique | (13UL << 16),
        OriginalJaw_Mesh = Mesh | (14UL << 16),
        Upper_OriginalJaw_UMesh = OriginalJaw_Mesh | Unique | Upper,
        Lower_OriginalJaw_UMesh = OriginalJaw_Mesh | Unique | Lower,
        /// <summary>
        /// Shares index 14 with OriginalJaw_Mesh and differs from it only by the Front bit.
        /// </summary>
        OriginalAllInOne_UMesh = Mesh | Unique | Front | (14UL << 16),
        DentureKey_Mesh = Mesh | (15UL << 16),
        Lower_DentureKey_UMesh = DentureKey_Mesh | Unique | Lower,
        Upper_DentureKey_UMesh = DentureKey_Mesh | Unique | Upper,
        CentralIncisorTooth_Mesh = Mesh | (16UL << 16),
        /// <summary>
        /// Member names follow FDI tooth numbering; right side first digit 1 or 4, left side 2 or
        /// 3.
        /// </summary>
        Tooth11_UMesh = Unique | Upper | Right | CentralIncisorTooth_Mesh,
        Tooth21_UMesh = Unique | Upper | Left | CentralIncisorTooth_Mesh,
        Tooth41_UMesh = Unique | Lower | Right | CentralIncisorTooth_Mesh,
        Tooth31_UMesh = Unique | Lower | Left | CentralIncisorTooth_Mesh,
        LateralIncisorTooth_Mesh = Mesh | (17UL << 16),
        Tooth12_UMesh = Unique | Upper | Right | LateralIncisorTooth_Mesh,
        Tooth22_UMesh = Unique | Upper | Left | LateralIncisorTooth_Mesh,
        Tooth42_UMesh = Unique | Lower | Right | LateralIncisorTooth_Mesh,
        Tooth32_UMesh = Unique | Lower | Left | LateralIncisorTooth_Mesh,
        CanineTooth_Mesh = Mesh | (18UL << 16),
        Tooth13_UMesh = Unique | Upper | Right | CanineTooth_Mesh,
        Tooth23_UMesh = Unique | Upper | Left | CanineTooth_Mesh,
        Tooth43_UMesh = Unique | Lower | Right | CanineTooth_Mesh,
        Tooth33_UMesh = Unique | Lower | Left | CanineTooth_Mesh,
        SecondPremolarTooth_Mesh = Mesh | (19UL << 16),
        Tooth14_UMesh = Unique | Upper | Right | SecondPremolarTooth_Mesh,
        Tooth24_UMesh = Unique | Upper | Left | SecondPremolarTooth_Mesh,
        Tooth44_UMesh = Unique | Lower | Right | SecondPremolarTooth_Mesh,
        Tooth34_UMesh = Unique | Lower | Left | SecondPremolarTooth_Mesh,
        FirstPremolarTooth_Mesh = Mesh | (20UL << 16),
        Tooth15_UMesh = Unique | Upper | Right | FirstPremolarTooth_Mesh,
        Tooth25_UMesh = Unique | Upper | Left | FirstPremolarTooth_Mesh,
        Tooth45_UMesh = Unique | Lower | Right | FirstPremolarTooth_Mesh,
        Tooth35_UMesh = Unique | Lower | Left | FirstPremolarTooth_Mesh,
        FirstMolarTooth_Mesh = Mesh | (21UL << 16),
        Tooth16_UMesh = Unique | Upper | Right | FirstMolarTooth_Mesh,
        Tooth26_UMesh = Unique | Upper | Left | FirstMolarTooth_Mesh,
        Tooth46_UMesh = Unique | Lower | Right | FirstMolarTooth_Mesh,
        Tooth36_UMesh = Unique | Lower | Left | FirstMolarTooth_Mesh,
        SecondMolarTooth_Mesh = Mesh | (22UL << 16),
        Tooth17_UMesh = Unique | Upper | Right | SecondMolarTooth_Mesh,
        Tooth27_UMesh = Unique | Upper | Left | SecondMolarTooth_Mesh,
        Tooth47_UMesh = Unique | Lower | Right | SecondMolarTooth_Mesh,
        Tooth37_UMesh = Unique | Lower | Left | SecondMolarTooth_Mesh,
        ThirdMolarTooth_Mesh = Mesh | (23UL << 16),
        Tooth18_UMesh = Unique | Upper | Right | ThirdMolarTooth_Mesh,
        Tooth28_UMesh = Unique | Upper | Left | ThirdMolarTooth_Mesh,
        Tooth48_UMesh = Unique | Lower | Right | ThirdMolarTooth_Mesh,
        Tooth38_UMesh = Unique | Lower | Left | ThirdMolarTooth_Mesh,
        BridgedTeeth_Mesh = Mesh | (24UL << 16),
        Lower_BridgedTeeth_UMesh = Unique | Lower | BridgedTeeth_Mesh,
        Upper_BridgedTeeth_UMesh = Unique | Upper | BridgedTeeth_Mesh,
        /// <summary>
        /// Pocket meshes carry the Colored property flag in every derived identifier.
        /// </summary>
        Pocket_Mesh = Mesh | Colored | (25UL << 16),
        Lower_Pocket_UMesh = Unique | Lower | Pocket_Mesh,
        Upper_Pocket_UMesh = Unique | Upper | Pocket_Mesh,
        UnusedTeeth_Mesh = Mesh | (26UL << 16),
        Upper_UnusedTeeth_UMesh = Unique | Upper | UnusedTeeth_Mesh,
        Lower_UnusedTeeth_UMesh = Unique | Lower | UnusedTeeth_Mesh,
        Monoblock_Mesh = Mesh | (27UL << 16),
        Upper_Monoblock_UMesh = Unique | Upper | Monoblock_Mesh,
        Lower_Monoblock_UMesh = Unique | Lower | Monoblock_Mesh,
        Teethmaster_Mesh = Mesh | (28UL << 16),
        Upper_Teethmaster_UMesh = Unique | Upper | Teethmaster_Mesh,
        Lower_Teethmaster_UMesh = Unique | Lower | Teethmaster_Mesh,
        OriginalBase_Mesh = Mesh | (29UL << 16),
        Upper_OriginalBase_UMesh = Unique | Upper | OriginalBase_Mesh,
        Lower_OriginalBase_UMesh = Unique | Lower | OriginalBase_Mesh,
        Cover_Mesh = Mesh | (30UL << 16),
        Upper_Cover_UMesh = Unique | Upper | Cover_Mesh,
        Lower_Cover_UMesh = Unique | Lower | Cover_Mesh,
        OriginalCover_Mesh = Mesh | (31UL << 16),
        Upper_OriginalCover_UMesh = Unique | Upper | OriginalCover_Mesh,
        Lower_OriginalCover_UMesh = Unique | Lower | OriginalCover_Mesh,

        FacialScan_UTexMesh = TexMesh | Unique | (1UL << 16)
    }
}
