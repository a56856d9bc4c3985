/*
 * Byte-backed list of application modes, numbered implicitly in declaration order from BDS as 0 to
 * Customization as 179, which leaves 76 free values below the byte limit. Members from BDS through
 * TRXPlus carry a Display attribute naming them; later members carry none. Because numbers follow
 * position, inserting or reordering members renumbers every later mode and changes any value
 * stored as a number. Appending keeps existing numbers.
 */
namespace Dental.Utils.Core
{
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Make sure you have all modes listed in EAppExpiryNotification enum. (If there is one that does not have a notification, we will get an exception).
    /// You must also enable the mode for each relevant activation.
    /// </summary>
    /// <remarks>
    /// Make sure you keep one mode for each product.
    /// </remarks>
    public enum EAppMode : byte
    {
        /// <summary>
        /// BDS is 0, so default(EAppMode) and an unset field read as BDS, not NULL.
        /// </summary>
        [Display(Name = "Full Prosthetics")]
        BDS ,
        [Display(Name = "Zalnotor™ Converter for Encode® Healing Abutments")]
        ENC ,
        [Display(Name = "Custom Tray")]
        CUT,
        [Display(Name = "Gothic Arc")]
        GNA,
        [Display(Name = "Total Prothetics System")]
        TPS,
        [Display(Name = "Functional Analysis")]
        FCT,
        [Display(Name = "Dental Scanner Project")]
        DSP,
        /// <summary>
        /// NULL is value 7 and has an empty display name; it is not the default value.
        /// </summary>
        [Display(Name = "")]
        NULL,
        [Display(Name = "Dental Viewer")]
        CAD,
        [Display(Name ="DraraLix Connect")]
        MGR,
        /// <summary>
        /// Enum.ToString and Enum.Parse use the identifier, such as ToothEditor or EDT, never the
        /// Display text.
        /// </summary>
        [Display(Name = "Tooth Editor")]
        ToothEditor,
        [Display(Name ="Mesh Editor")]
        EDT,
        [Display(Name = "WorkType Editor")]
        WorkTypeEditor,
        [Display(Name ="Smile Analytics")]
        SMA,
        [Display(Name ="trix™CAD")]
        TRX,
        [Display(Name = "trix™CAM")]
        PRS,
        [Display(Name = "STL export for trix™CAD")]
        TRE,
        [Display(Name ="Setup Editor")]
        SetupEditor,
        [Display(Name = "Library Editor")]
        LibraryEditor,
        [Display(Name = "qualator LIFE PreSets")]
        PMP,
        [Display(Name = "Demo project package")]
        DPP,
        [Display(Name =".STC Mesh Protection")]
        STC,
        [Display(Name = "trix™4all")]
        T4A,
        /// <summary>
        /// Not a mode the program runs in: it names a licence valid in every mode.
        /// </summary>
        [Display(Name = "All Modes")]
        AllModes,
        /// <summary>
        /// TRX3D is 24 and TRXPlus is 25, both numbered after AllModes at 23.
        /// </summary>
        [Display(Name = "trix™CAD 3D")]
        TRX3D,
        [Display(Name = "trix™CAD Plus")]
        TRXPlus,
        /// <summary>
        /// Modes that the drawing code tells apart; no licence or start of this program selects them.
        /// </summary>
        Main,
        /// <summary>
        /// Show is 27, directly after Main at 26. From Main onward no member has a Display
        /// attribute, so a DisplayAttribute lookup returns null for them.
        /// </summary>
        Show,
        AgentCAD,
        S5U,
        EditS5U,
        LowerJawModelS5GEB,
        SmileDesign,
        DesignModification_Merged,
        ImplantLibraryModel,
        ManualRegistration,
        TubeRegistration,
        BiteRegistration,
        eMovingCurveMode,
        Prescan,
        /// <summary>
        /// Edit is 40 and ends this group; Additive then takes 41.
        /// </summary>
        Edit,
        /// <summary>
        /// Modes that the scene, tool and view-model code name; no display name of their own yet.
        /// </summary>
        Additive,
        /// <summary>
        /// Advanced is 42, and this block runs without gaps up to Customization.
        /// </summary>
        Advanced,
        AppCAM2020,
        ApplicationTest,
        Aufbissschiene,
        AutoSave,
        BlockCutterConsole,
        Bridging,
        Clarity,
        ComponentCalibration,
        Console_Both,
        Console_Camera,
        Console_FurnaceAndMachine,
        Console_MillingMachine,
        Console_Printer,
        Converter,
        Custom,
        DE,
        DESIGN,
        DESIGN_URM,
        DIME,
        DentalCADAdder,
        DentalCoreProcessor,
        DentalDesignerLite,
        DentalMode,
        DentalScanner,
        DentalStudio,
        DentalTutor,
        Dental_Base,
        Dental_Research,
        Dentalmodell,
        Dentist,
        Dentition,
        Designing,
        Development,
        DistalJig,
        Dyna,
        EMEXS,
        EditData,
        Enhanced,
        Evaluation,
        Expert,
        Expert_Cast,
        Export,
        ExternalPrintingWorkplace,
        FabricationViewer,
        Fitting,
        GammaAligner,
        GoCube,
        Hornet,
        ImplantMode,
        Implantology,
        Incremental,
        InternalPrintingWorkplace,
        JewelryHornet,
        LIMS,
        LaserControl,
        Lite,
        LowerJaw,
        Model,
        NC,
        Native,
        Native_Cast,
        Occlusal,
        Oket,
        Ortho,
        OrthoOverviewShown,
        OrthodonticPlanning,
        Outlines,
        Outlines_Coweb,
        Outlines_NoGingivaLine,
        PartialFramework,
        PatientDesigner,
        Planning,
        PlateDesigner,
        Play,
        PreAll,
        PreGingivaLineEdit,
        Preparation,
        Print,
        PrintStudio23D,
        PrintStudioSel,
        PrintStudioStandAlone,
        ProductionAllInOne,
        ProductionEncompass,
        ProductionPrintOnly,
        ProductionPrintStudio,
        RaltarenAssistant,
        ReadOnly,
        Regular,
        Report,
        Review,
        SLIMS,
        STLAdjustmentMode,
        Scanner,
        Simple,
        SingleModulationWireAnalysisViewer,
        SmileDesigner,
        SoftMill,
        Splint,
        SplintingJaw,
        Standard,
        Starter,
        Stat,
        StencilEditor,
        StudyViewer,
        StudyViewerRaltarenGDC,
        Superimpose,
        Teeth360,
        TeethOther,
        Tooth,
        ToothManagerClinic,
        TreadBackend,
        UnifiedDesigner,
        UpperJaw,
        UpperJawViewer,
        VF3D_DENTALS_GEN_ALIGN,
        VfStudio,
        VhaiDate,
        Wizard,
        WorkPlanShown,
        /// <summary>
        /// Lower-case names such as demo match an exact-case parse only in that case. No two
        /// members differ by case alone, so case-insensitive parsing stays unambiguous.
        /// </summary>
        demo,
        dental,
        dentalDesigner,
        pipstop,
        protrusion,
        SingleUnite,
        SingleUniteFreeForming,
        Crossbite,
        MidlineMovement,
        MolarKey,
        ArchAnalysis,
        FreeForming,
        RestorationCompare,
        SegmentMove,
        ToothFilling,
        EndGame,
        ExportDesign,
        /// <summary>
        /// Customization is 179, the highest value; a member appended after it gets 180.
        /// </summary>
        Customization,
    }
}
