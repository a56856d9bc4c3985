/*
 * Declares the state of a view model for an export screen, deriving from ExportViewModelBase. It
 * holds six parallel slots named U1, L1, U2, L2, U3 and L3. It also holds credit and demo-license
 * display values, printer and material setup members, and the last export destination and context.
 * The parameterless constructor passes CtorArgs.Default to the constructor that takes CtorArgs,
 * and every readonly member without an initializer gets its value there.
 */
using System;
using System.ComponentModel.Design.Serialization;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using System.Xml.Linq;
using Dental.CAD.ViewModels.Expands;
using Dental.CAD.ViewModels.PrSt;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.SuiteAPI;
using Dental.Utils.SuiteAPI.Models;
using Dental.Utils.WorkTypes.Json;
using Dental.VisLib;
using Dental.VisLib.LibraryReaders;
using Dental.VisLib.LibraryReaders.Items;
using Microsoft.UI.Xaml;
using Microsoft.Windows.Storage.Pickers;
using System.Xml.Serialization;
using ExportContext = Dental.CAD.Tools.Tools.ExportContext;

namespace Dental.CAD.ViewModels;

public partial class BalticExportViewModel : ExportViewModelBase
{
    public readonly AsyncButtonHelper ExportButtonHelper;

    /// <summary>
    /// Both start null and are nullable, so any code reading them must allow for either being
    /// absent.
    /// </summary>
    private Teethmaster? _upper = null;
    private Teethmaster? _lower = null;
    /// <summary>
    /// Has no initializer and is readonly, so it can only be set by a constructor.
    /// </summary>
    private readonly MonoblockExpand _monoblock;
    
    /// <summary>
    /// Both start null and stay null until some later step assigns them.
    /// </summary>
    private Configuration? _wtd = null;
    private XElement? _dp = null;
        
    private bool _isVisible = false;
    
    /// <summary>
    /// This is a compile-time constant that ties this screen to EAppMode.PRS.
    /// </summary>
    public const EAppMode InternalPrintingMode = EAppMode.PRS;
    
    public readonly UIPropertyS<bool> ExportOriginalMeshes = new(false);
    public readonly UIPropertyS<bool> ExportVestibular = new(false);
    public readonly UIPropertyS<bool> CanExportVestibular = new(false);
    public readonly Property<bool> IsViewSplit = new();

    public readonly Property<bool> Exported = new();
    
    public readonly UIPropertyS<bool> EnhancedMode = new(false);
    public readonly UIPropertyS<bool> IsDemoLicense = new(false);        
    
    public readonly UIPropertyS<bool> ShowDemoLicense = new(false);

    /// <summary>
    /// Unlike the two texts below it, this one has no initial value and gets it in the constructor.
    /// </summary>
    public readonly UIPropertyC<string> DemoLicenseText;
    /// <summary>
    /// These starting texts show until something replaces them, so the cost reads "1" from the
    /// outset.
    /// </summary>
    public readonly UIPropertyC<string> CreditCostText = new("1");
    public readonly UIPropertyC<string> CreditAvailableText = new("Credit available: ");    
    public readonly UIPropertyC<GetCreditsV1?> GetCreditsResult = new();
        
    /// <summary>
    /// The targets are keyed by Guid, which is the value type the six SelectedExportTarget
    /// properties below hold.
    /// </summary>
    public readonly Contexter<Guid, BalticExportViewModel, ExportTargetInVM> ExportTargets;
    public readonly FilteredObservableCollection<ExportTargetInVM> SelectedExportTargets;       
    
    /// <summary>
    /// One selection per slot. Each slot's members share a suffix: for U2 they are
    /// SelectedExportTargetU2, EnabledU2, TextU2 and WidthU2, so adding or removing a slot means
    /// touching all four groups.
    /// </summary>
    public readonly AsyncProperty<Guid> SelectedExportTargetU1;
    public readonly AsyncProperty<Guid> SelectedExportTargetL1;
    public readonly AsyncProperty<Guid> SelectedExportTargetU2;
    public readonly AsyncProperty<Guid> SelectedExportTargetL2;
    public readonly AsyncProperty<Guid> SelectedExportTargetU3;
    public readonly AsyncProperty<Guid> SelectedExportTargetL3;

    /// <summary>
    /// CanMakeDefault starts true and MakeDefault starts false, so the option is offered but
    /// unchecked at first.
    /// </summary>
    public readonly Property<Guid> DefaultExportTarget;
    public readonly UIPropertyS<bool> CanMakeDefault  = new(true);
    public readonly UIPropertyS<bool> MakeDefault = new(false);
        
    /// <summary>
    /// The destination itself stays private; the view sees only whether one exists, through
    /// HaveLastExportDestination.
    /// </summary>
    private readonly Property<LTSFolder?> _lastExportDestination = new();        
    public readonly UIPropertyS<bool> HaveLastExportDestination = new();        
    public readonly UIPropertyS<bool> CanCAMBeStarted = new(false);
    public readonly UIPropertyS<bool> HidArrows= new(false);
    
    public readonly UIPropertyS<bool> CanOverwriteOriginalFiles = new(false);
    public readonly UIPropertyS<bool> OverwriteOriginalFiles = new();
    
    public readonly UIPropertyS<bool> ExportComponents = new(false);

    public readonly UIPropertyS<bool> EnabledU1 = new();
    public readonly UIPropertyS<bool> EnabledL1 = new();
    public readonly UIPropertyS<bool> EnabledU2 = new();
    public readonly UIPropertyS<bool> EnabledL2 = new();
    public readonly UIPropertyS<bool> EnabledU3 = new();
    public readonly UIPropertyS<bool> EnabledL3 = new();

    public readonly UIPropertyC<string> TextU1 = new();
    public readonly UIPropertyC<string> TextL1 = new();
    public readonly UIPropertyC<string> TextU2 = new();
    public readonly UIPropertyC<string> TextL2 = new();
    public readonly UIPropertyC<string> TextU3 = new();
    public readonly UIPropertyC<string> TextL3 = new();

    public readonly UIPropertyS<GridLength> WidthU1 = new();
    public readonly UIPropertyS<GridLength> WidthL1 = new();
    public readonly UIPropertyS<GridLength> WidthU2 = new();
    public readonly UIPropertyS<GridLength> WidthL2 = new();
    public readonly UIPropertyS<GridLength> WidthU3 = new();
    public readonly UIPropertyS<GridLength> WidthL3 = new();

    /// <summary>
    /// The private flag and the public CannotGoWithArtegral are separate objects with opposite
    /// wording; CannotGoWithArtegral starts true.
    /// </summary>
    private readonly Property<bool> _canGoWithArtegral = new();
    public readonly UIPropertyS<bool> CannotGoWithArtegral = new(true);
    public readonly UIPropertyS<bool> CanSetupPrinting = new();
    public readonly UIPropertyS<bool> CouldSetupPrinting = new();
        
    public readonly UIPropertyC<string> ProjectName = new("");
        
    public readonly UIPropertyS<bool> CanExport = new();
        
    public readonly UIPropertyS<bool> TooManyObjects = new(false);
    public readonly UIPropertyS<bool> OnlySkip = new(false);
    public readonly UIPropertyS<bool> TooManyCAMs = new(false);        

    public readonly UIPropertyS<bool> UIEnabled = new();
    
    public readonly UIPropertyS<bool> ShowPayPerUse = new();        
    /// <summary>
    /// Holds an int that starts at zero.
    /// </summary>
    private int _libRuntimeVersion;        
    
    /// <summary>
    /// None of these three has an initializer, so each is created in the constructor.
    /// </summary>
    public readonly PSSetupControl SetupControl;                
    public readonly CustomPrinterExpand CustomPrinterExpand;
    public readonly CustomMaterialExpand CustomMaterialExpand;            
    
    public readonly Contexter<string, BalticExportViewModel, MaterialConfigurationInVM> MaterialConfigurations;
     
    public readonly UIPropertyS<bool> ShowPrintButtons = new();
        
    public readonly UIPropertyC<string> StartCAMIconKey;

    /// <summary>
    /// All three start null and are nullable, so code that reuses the last export must handle their
    /// absence.
    /// </summary>
    private ExportContext? _lastContext;
    private LTSFolder? _lastSceneFolder;
    private LTSFile? _lastStartFile;
               
    /// <summary>
    /// Delegates with CtorArgs.Default, so the readonly members are set up the same way as with
    /// explicit default arguments.
    /// </summary>
    public BalticExportViewModel() : this(CtorArgs.Default) { }        
}
