namespace Dental.Utils.Core
{
    using System;

    /// <summary>
    /// Enum to define tool type
    /// </summary>
    public enum ETools
    {
        /// <summary>
        /// Values are implicit ordinals. Retired tools stay as compile errors so that later values
        /// do not shift.
        /// </summary>
        Null,
        Center,
        /// <summary>
        /// Obsolete with error=true: the member cannot be referenced, but it keeps its slot.
        /// </summary>
        [Obsolete("SHOULD NOT BE USED! RESERVED TO KEEP ENUM VALUES!", true)]
        DummyOBSOLETE,
        LoadJaws,
        LoadJawsAndVestibularScan,
        /// <summary>
        /// Old tool, translated into new one <see cref="OcclusionalPlaneOket"/>
        /// </summary>
        OcclusionalPlanePoints,
        OcclusionalPlaneOket,
        ChangeCoordinateSystemBy3Points,
        [Obsolete("SHOULD NOT BE USED! RESERVED TO KEEP ENUM VALUES!", true)]
        ApplyAutoRotateViewMatrixOBSOLETE,
        Repair,
        ReduceToLargestComponent,
        RapheMedianPlane,
        /// <summary>
        /// Old tool, translated into new one <see cref="Suggest"/>
        /// </summary>
        [Obsolete("SHOULD NOT BE USED! RESERVED TO KEEP ENUM VALUES!", true)]
        SuggestPointsOBSOLETE,
        AlveolarRidgeLineTool,
        /// <summary>
        /// Old tool, translated into new one <see cref="Suggest"/>
        /// </summary>
        [Obsolete("SHOULD NOT BE USED! RESERVED TO KEEP ENUM VALUES!", true)]
        SuggestLineOBSOLETE,
        Suggest,
        ThinOut,
        ContentSlider,
        TransformDentalObjectsToReferenceWorld,
        LabialSurfacesLimit,
        CorrectionAreas,
        FinalSetupLines,
        Undercuts,
        DigitalSpacer,
        MillingDiameter,
        TeethMaster,
        [Obsolete("SHOULD NOT BE USED! RESERVED TO KEEP ENUM VALUES!", true)]
        DentureBorderOBSOLETE,
        PosteriorPalatalSealAndReliefZonesUJ,
        BaseThickness,
        ReliefZone,
        Merge,
        FreeForming,
        SelectAbutment,
        [Obsolete("SHOULD NOT BE USED! RESERVED TO KEEP ENUM VALUES!", true)]
        AbutmentOBSOLETE,
        [Obsolete("SHOULD NOT BE USED! RESERVED TO KEEP ENUM VALUES!", true)]
        MarkerOBSOLETE,
        EncodeSave,
        ExportBaltic,
        [Obsolete("SHOULD NOT BE USED! RESERVED TO KEEP ENUM VALUES!", true)]
        Export2BibOriginOBSOLETE,
        Export2Scandata,
        PalateFold,
        MeshRegistration,
        CutAllInOne,
        ArticulatorSetup,
        Segmentation,
        CMDT,
        ArticulatorJawsMovement,
        FunctionalAnalysis,
        Scan,
        ArticulatorPatientSetup,
        TransformTeeth,
        ToothEditor,
        KeyBasedAutoAlign,
        TeethOverview,
        TeethmasterAssembler,
        SolbeNoretup,
        RemoveCollisions,
        MeshEditorImport,
        [Obsolete("SHOULD NOT BE USED! RESERVED TO KEEP ENUM VALUES!", true)]
        ImportFaceMeshOBSOLETE,
        MeshEditorRegistration,
        MeshEditorEdit,
        MeshEditorExport,
        MeshDecimate,
        MeshSmooth,
        MillingUndercut,
        AutoOrientNormals,
        FlipByOKET,
        MillingBlanks,
        FixMesh,
        MeshViewerMain,
        AnalyzeMesh,
        //
        // Note: Lines below are only needed for compile time support for legacy 4.8/5.0
        //       and should not be used for future development.
        //
        Copy,
        SMFace,
        /// <summary>
        /// The inline comment marks this member as required to stay.
        /// </summary>
        Generic,                    // Must remain
        //
        // Note: Lines below are used in new mesh editor (5.1 and 4.8)
        //
        MeshRemesh,
        MeshComparison,
        MeshRelax,
        MeshCut,
        //
        // Note: Lines below are used in rendering (5.1 and 4.8)
        //
        PSImport,
        PSInteract,
        PSExport,
        PSPrepareItems,
        PSSetup,
        PSSlicing,
        PSSupports,
        PSFinal,
        //
        // Note: Lines below are used for CAT versions
        //
        CTOutflowChannel,
        CTCustomRegistration,
        MedianPlaneRegistration,
        CTTransformMeshes,
        CTStopAreas,
        UniCut,
        FlipOrientation,
        ValidateOrientation,
        CTImport,
        RemoveSolidMeshBottom,
        //
        // BD Key
        //
        BDKeyLoad,
        ExtractFromCustomRegistration,
        ExtractFromMedianPlaneRegistration,
        MegaUndercut,
        RemoveOcclusionCollision,
        EncodeLoad,
        EncodeBuildList,
        EncodeValidation,
        TeethSelection,
        ScansLoading,
        TeethPositioning,
        PreRegistration,
        PostRegistration,
        TeethmasterExport,
        TeethmasterReview,
        LoadsLoading,
        SolbenorSelection,
        TeethBridge,
        //
        // Custom Tray
        //
        LECustomRegistration,
        CustomTray,
        //
        // Goth Arc
        //
        Gnathometer,
        //
        // Total Prosthetic System
        //
        CutTeethByJaw,
        ModelCheck,
        Save_States,
        Custom_Tray_Visualization,
        //
        // Tools every step asks the factory for (Step.AlwaysCreate) and optional patches
        //
        ToggleVisibilityTool,
        EmptyVisTool,
        ExpressModeActionChainTool,
        ModelCropTool,
        RestoreBackupTool,
        VisualizationTool,
        VisualizationTool2,
        VisualizationTool3,
        CutTool
    }
}
