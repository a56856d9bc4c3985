/*
 * Constructs a print-studio platform and wires its properties into a one-way flow of computed
 * values. Watchers on the plunger and item collections turn per-element masses, materials and
 * detection flags into platform totals. AutoCompute then derives capacity, load, imbalance and UI
 * states from those totals. A second chain runs from the setup through the configuration and
 * material to the press program, whose parameters feed the heating rate and press temperature and
 * take user edits back. Renderer properties prepare each renderer when it is attached, and the
 * final AttachProperties call registers the listed properties for cache monitoring.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.Controls;
using Dental.Utils.Core;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.LazyEvents;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.VisLib;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers.Primitive;
using SkiaSharp;
using Nito.AsyncEx;
using UtilsExtensions = Dental.Utils.Extensions;
using VisLibExtensions = Dental.VisLib.Extensions;
using Microsoft.UI.Xaml.Data;
using System.Xml.Linq;

namespace Dental.CAD.Logic.PrSt;

public partial class PrintStudioPlatform : SerializedPropertyChangedBase, IPrintStudioChecked {

    /// <summary>
    /// Parent is assigned before HasMultiTeethItems reads Parent.Rectangular. In general, source
    /// properties are created before the computed properties that read them, so reordering these
    /// lines can hand a computed property a field that is still null. Change handlers written as
    /// lambdas read their fields only when they run, so they may refer to properties created
    /// further down.
    /// </summary>
    public PrintStudioPlatform(PrintStudioCore parent) {
        SelectedPlatformComponents = new List<CorelessMeshRenderer>();
        _T4AMuffleBaseRecessionsTriangles = null;
        _T4AMuffleBaseRecessionsEdges = null;
        _T4AMuffleBaseRenderer = null;
        _connectors = new List<CorelessMeshRenderer>();
        _connectorLock = new AsyncLock();
        // The support geometry arrays start empty rather than null.
        _supportVertices = Array.Empty<Vector3>();
        _supportEdges = Array.Empty<PrintStudioCore.SupportEdge>();
        _supportIDs = Array.Empty<uint>();
        _corePoints = new Dictionary<uint, SupportPoint>();
        _corePresets = new Dictionary<string, uint>();
        _coreReverse = new Dictionary<uint, string>();
        _group1 = new Property<string>();
        _group2 = new Property<string>();
        PlatformToOutline = new Dictionary<SupportPlatform, Dental.VisLibPP.OutlineMesh>();
        Imbalance = new Property<float>();
        ExactImbalance = new Property<float>();
        // These collections are built with a factory for new elements. The curve, polyline,
        // platform and carving collections also take a second delegate that calls Clear on an
        // element; the vector and point collections take none.
        SupportLines = new(() => Vector3.Zero);
        ThickeningStarts = new(() => Vector4.Zero);
        UsedOverhangs = new(() => Vector3.Zero);
        DisplayedOverhangs = new(() => Vector3.Zero);
        UsedStabilities = new(() => Vector3.Zero);
        UsedPoints = new(() => new SupportPoint());
        UsedCurves = new(() => new SupportCurve(), x => x.Clear());
        UsedPolylines = new(() => new SupportCurve(), x => x.Clear());
        UsedOpenPolylines = new(() => new SupportCurve(), x => x.Clear());
        UsedSupportPlatforms = new(() => new SupportPlatform(), x => x.Clear());
        UsedCarvings = new(() => new Carving(), x => x.Clear());
        Parent = parent;
        //attach
        MeshHandleMapEx = new() { IsExternallyStored = true };
        MeshIndicesMapEx = new() { IsExternallyStored = true };
        BitmapBase64 = new UIPropertyC<string>(UID(nameof(BitmapBase64)),UtilsExtensions.UINotNullString()); // must be amended by call of UpdateCache();
        BitmapBase64_100 = new UIPropertyC<string>(UID(nameof(BitmapBase64_100)), UtilsExtensions.UINotNullString());
        BitmapBase64_200 = new UIPropertyC<string>(UID(nameof(BitmapBase64_200)), UtilsExtensions.UINotNullString());
        AllowOneExtraIngot = new UIPropertyS<bool>(UID(nameof(AllowOneExtraIngot)));
        AssignedItems = new(UID(nameof(AssignedItems)));
        //list
        Plungers = new(() => new PrintStudioPlunger(this));
        Items = new(() => new PrintStudioItem(), ItemsOnCollectionChanged);
        // The watcher is only used to give HasMultiTeethItems its ContainsItems source.
        var itemsContainedWatcher = new CollectionWatcher<PrintStudioItem>(Items.Source);
        // HasMultiTeethItems is true only when the parent platform set is rectangular and the
        // watcher reports that Items holds something.
        HasMultiTeethItems = new(UID(nameof(HasMultiTeethItems)), UIAutoCompute.Get(Parent.Rectangular, itemsContainedWatcher.ContainsItems, (r, containsItems) => r && containsItems));
        // ExtraIngots is 1 only when an extra ingot is allowed and there are multi-teeth items,
        // otherwise 0. The capacity formulas below multiply by t + 1, so a 50 g maximum becomes
        // 100 g with the extra ingot.
        ExtraIngots = new(AutoCompute.Get(AllowOneExtraIngot, HasMultiTeethItems, (b, b2) => (b && b2) ? 1 : 0)); //init ExtraIngot count
        SingleToothItemsMassUsage = new();
        SingleToothItemsExactMassUsage = new();
        MultiTeethItemsMassUsage = new();
        MultiTeethItemsExactMassUsage = new();
        MultiTeethItemsMaterial = new();
        MultiTeethItemsMaterialUI = new(UID(nameof(MultiTeethItemsMaterialUI)));
        MultiTeethItemsMaterialColor = new(UID(nameof(MultiTeethItemsMaterialColor)));
        MultiTeethItemsManufacturerUI = new(UID(nameof(MultiTeethItemsManufacturerUI)));
        // Group joins the two halves, so "A" and "" give "A".
        Group = new(UID(nameof(Group)), UIAutoCompute.Get(_group1,_group2,(group1, group2) => group1 + group2));
        _coreChanges1 = new Property<bool>();
        _coreChanges2 = new Property<bool>();
        // CoreChanges is true as soon as either half flag is set.
        CoreChanges = new Property<bool>(AutoCompute.Get(_coreChanges1,_coreChanges2,(p1,p2) => p1 || p2));
        _outputFinalMesh = new AsyncProperty<CorelessMeshRenderer>(new AsyncPropertyCA<CorelessMeshRenderer>(VisLibExtensions.GetRendererPropertyCallback<CorelessMeshRenderer>(()=> _outputFinalMesh, true, _ => Task.CompletedTask, false)));
        HadHoles = new();
        SupportMinD = new();
        SupportD = new();
        SupportStructuresHash = new();
        MeshHash = new();
        // The handler recomputes support structures only when the mode really changes and
        // IncludeStaticSupports() agrees, and it awaits the computation inside the change handler.
        SupportStructuresMode = new(new AsyncPropertyCA<bool>(new AsyncProperty<bool>.OnChangedAsyncExEx(async (o,n)=>{ if(o != n && IncludeStaticSupports()) await ComputeSupportStructures(); })));
        PlungerSetup = new(UID(nameof(PlungerSetup))); //readonly, changed by ActualSetup
        // Every setup sets the configuration, clears the press program and picks it again, so the
        // program always matches the new configuration.
        ActualSetup = new(UID(nameof(ActualSetup)), new UIPropertyCA<ESetup>(new UIPropertyBase<ESetup>.OnChangedEx((e,c,self)=>{
            // TwoH picks "200g" only for PlungerSetup 1 and the other 200g configuration for any
            // other setup. Default copies the user's Configuration. Any other setup value returns
            // before the press program is cleared, so the current program stays.
            switch(self.Value){
                case ESetup.OneH: ActualConfiguration.Set("100g"); break;
                case ESetup.TwoH: ActualConfiguration.Set(PlungerSetup.Value == 1 ? "200g" : "200g Trixpress"); break;
                case ESetup.Default: ActualConfiguration.Set(Configuration.Value); break;
                default: return;
            }
            ActualPressProgram.Set(string.Empty);
            SetActualPressProgram();
        })));
        MaxPlungers = new(); 
        // A single options object normalises null or empty to string.Empty and is shared by
        // Configuration, ActualConfiguration and Material.
        PropertyCA<string> StringValid = new((s, _) => string.IsNullOrEmpty(s) ? string.Empty : s, string.Empty);
        Configuration = new(StringValid);         // Multi-teeth load program / Mehrzahn-Beladungsprogramm / 多颗牙增强粘接
        ActualConfiguration = new(StringValid);   // Multi-teeth load program / Mehrzahn-Beladungsprogramm / 多颗牙增强粘接 - during computation
        Material = new(StringValid);              // works for all different types of products.
        // Switching the conservative flag resets HeatingRate to DefaultHeatingRate.
        // DefaultHeatingRate is itself computed from this flag and lowered by 5 when it is set.
        IsPressProgramConservative = new(new PropertyCA<bool>(new Property<bool>.OnChangedEx((e,c,self)=> HeatingRate.Set(DefaultHeatingRate.Value))));
        // A change by the user is written back into the press program (parameter 2); changes from
        // code are not, so reloading a program does not rewrite its own parameters.
        HeatingRate = new(UID(nameof(HeatingRate)), new UIPropertyCA<int>(new UIPropertyBase<int>.OnChangedEx((e,c,self)=>{
            // The guard Length > 2 keeps the parameter-2 write inside the array. The text mirror
            // is updated on every change, whether from the user or from code.
            if(!c && ProvidePressProgramParameters() is { Length: > 2 } pars){ pars[HeatingRateIndex] = self.Value.ToString(); SetPressProgramParameters(pars); }
            HeatingRateText.Set(self.Value.ToString());
        })));
        // A text change sets HeatingRate from the text (0 when it is no number).
        HeatingRateText = new(UID(nameof(HeatingRateText)), new UIPropertyCA<string>(new UIPropertyBase<string>.OnChangedEx((e,c,self)=> HeatingRate.Set(self.Value.AsInt() ?? 0))));
        // Without a change callback, the heating-rate bounds start at 40 and 70 and nothing in the
        // constructor recomputes them.
        MinHeatingRate = new(UID(nameof(MinHeatingRate)), new UIPropertyCA<int>(null, 40));
        MaxHeatingRate = new(UID(nameof(MaxHeatingRate)), new UIPropertyCA<int>(null, 70));
        UtilsExtensions.AddLinkedProperty(IsPressProgramConservative, HeatingRate);
        // As HeatingRate, for the press temperature at parameter 1.
        PressTemperature = new(UID(nameof(PressTemperature)), new UIPropertyCA<int>(new UIPropertyBase<int>.OnChangedEx((e,c,self)=>{
            // This needs only two parameters (Length > 1), whereas the heating rate needs three.
            if(!c && ProvidePressProgramParameters() is { Length: > 1 } pars){ pars[PressTemperatureIndex] = self.Value.ToString(); SetPressProgramParameters(pars); }
            PressTemperatureText.Set(self.Value.ToString());
        })));
        // A text change sets PressTemperature from the text (0 when it is no number).
        PressTemperatureText = new(UID(nameof(PressTemperatureText)), new UIPropertyCA<string>(new UIPropertyBase<string>.OnChangedEx((e,c,self)=> PressTemperature.Set(self.Value.AsInt() ?? 0))));
        // A loaded press program sets HeatingRate and PressTemperature from its parameters 2 and 1
        // (nothing with fewer than three). An undo step is recorded only when a program was set
        // before, and the backup then holds the new program for the next change.
        ActualPressProgram = new(new PropertyCA<string>(new Property<string>.OnChangedEx((e,c,self)=> {
            var pars = ProvidePressProgramParameters();
            // With no parameters or fewer than three, the handler returns before the backup line.
            // ActualPressProgramBackup then keeps the earlier program and no undo step is written.
            if(pars == null || pars.Length <= 2) return;
            HeatingRate.Set(pars[HeatingRateIndex].AsInt() ?? 0);
            PressTemperature.Set(pars[PressTemperatureIndex].AsInt() ?? 0);
            if(!string.IsNullOrWhiteSpace(ActualPressProgramBackup))
                PrintStudioCore.Instance.UndoRedo3.BackupData([this], Resources.GetString("UndoRedo_Platform_ModifyPP", DisplayName.Value));
            ActualPressProgramBackup = self.Value;
        })));
        // The press program is the molding material's property named after the configuration.
        // Null whenever the configuration or the material is empty or no such property exists.
        // The defaults below then fall back to 0.
        PressProgram = new(AutoCompute.Get(ActualConfiguration,Material,(c,m) => string.IsNullOrEmpty(c) || string.IsNullOrEmpty(m) ? null : MoldingWTDLPL.Instance.Traverse(m).Item2.FirstOrDefault(p => string.Equals(p.ShortName, c, StringComparison.OrdinalIgnoreCase))?.Value)); // Retrieve details of a pressing program like temps and press rates (also in case of Default HeatingRate computation)
        // For example, a program heating rate of "60" gives 60, or 55 when conservative. A
        // parameter that is no number counts as 0, which gives -5 when conservative, and no
        // program at all gives 0.
        DefaultHeatingRate = new(AutoCompute.Get(PressProgram,IsPressProgramConservative,(pp,c) => ProvidePressProgramParameters(pp) is { Length: > 2 } pars ? (pars[HeatingRateIndex].AsInt() ?? 0) + (c ? -5 : 0) : 0)); // Internal only cache for comparison (time-consuming property - cache it if press program doesn't change..)
        IsDefaultHeatingRate = new(AutoCompute.Get(DefaultHeatingRate,HeatingRate,(dHR,hR) => dHR == hR)); // NOTE: cannot be computed based on DefaultHeatingRate only, because when we are not async, DefaultHeatingRate might not be recomputed when PressProgram changed
        // A missing program or missing parameter 1 gives 0, the same value a non-numeric parameter
        // gives.
        DefaultPressTemperature = new(AutoCompute.Get(PressProgram,pp => ProvidePressProgramParameters(pp) is { Length: > 1 } pars ? pars[PressTemperatureIndex].AsInt() ?? 0 : 0)); // Internal only cache for comparison (time-consuming property - cache it if press program doesn't change..)
        IsDefaultPressTemperature = new(AutoCompute.Get(DefaultPressTemperature,PressTemperature,(dPT,pT) => dPT == pT));
        // The range is the default temperature plus or minus PressTempDelta, clamped to 200..1920.
        // A default of 900 with a delta of 50 gives 850..950. With no program the default is 0, so
        // both bounds clamp to 200.
        MinPressTemperature = new(UID(nameof(MinPressTemperature)), UIAutoCompute.Get(DefaultPressTemperature,dPT => Math.Clamp(dPT-SettingsStoreCAD.PressTempDelta.Value,200,1920)));
        MaxPressTemperature = new(UID(nameof(MaxPressTemperature)), UIAutoCompute.Get(DefaultPressTemperature,dPT => Math.Clamp(dPT+SettingsStoreCAD.PressTempDelta.Value,200,1920)));
        // Both reset commands are configured with the matching IsDefault property, so their state
        // follows whether the current value still equals the program default.
        ResetHeatingRateCmd = new RelayCommand(RCCA(nameof(ResetHeatingRateCmd)),new RelayCommand.CA(false,IsDefaultHeatingRate),ResetHeatingRate);
        ResetPressTemperatureCmd = new RelayCommand(RCCA(nameof(ResetPressTemperatureCmd)),new RelayCommand.CA(false,IsDefaultPressTemperature),ResetPressTemperature);
        DestroyCmd = new AsyncRelayCommand(RCCA(nameof(DestroyCmd)),executeFuncAsync:async()=> await DestroyImplAsync(false));
        AddPlungerCmd = new AsyncRelayCommand(RCCA(nameof(AddPlungerCmd)),executeFuncAsync:() => AddPlungerImplAsync(false));
        ExpertMode = new(UID(nameof(ExpertMode)));
        // The one-way setter copies the global expert-mode setting into this platform's
        // ExpertMode, and it is kept in a field.
        _copier = new PropertyOneWaySetter<bool>(SettingsStoreCAD.ExpertModeProperty, ExpertMode);
        SupportsComputed = new();
        // Each detection flag comes in two halves: the *1 fields are written by the plunger
        // watcher, the *2 fields by the item watcher.
        _overhangsDetected1 = new();
        _airBubblesDetected1 = new();
        _collisionsDetected1 = new();
        _partialCollisionsDetected1 = new();
        _seamLineCollisionsDetected1 = new();
        _narrowConnectorDetected1 = new();
        _notReady1 = new();
        _badConnectorDetected1 = new();
        _overhangsDetected2 = new();
        _airBubblesDetected2 = new();
        _collisionsDetected2 = new();
        _partialCollisionsDetected2 = new();
        _seamLineCollisionsDetected2 = new();
        _narrowConnectorDetected2 = new();
        _badConnectorDetected2 = new();
        _notReady2 = new();
        _hasUncontrolledPrepLine1 = new();
        _hasUncontrolledPrepLine2 = new();
        // The public flags OR the two halves, so a finding on any plunger or any own item shows on
        // the platform.
        OverhangsDetected = new(UID(nameof(OverhangsDetected)), UIAutoCompute.Get(_overhangsDetected1,_overhangsDetected2,(b1,b2) => b1 || b2));
        AirBubblesDetected = new(UID(nameof(AirBubblesDetected)), UIAutoCompute.Get(_airBubblesDetected1,_airBubblesDetected2,(b1,b2) => b1 || b2));
        CollisionsDetected = new(UID(nameof(CollisionsDetected)), UIAutoCompute.Get(_collisionsDetected1,_collisionsDetected2,(b1,b2) => b1 || b2));
        PartialCollisionsDetected = new(UID(nameof(PartialCollisionsDetected)), UIAutoCompute.Get(_partialCollisionsDetected1,_partialCollisionsDetected2,(b1,b2) => b1 || b2));
        SeamLineCollisionsDetected = new(UID(nameof(SeamLineCollisionsDetected)), UIAutoCompute.Get(_seamLineCollisionsDetected1,_seamLineCollisionsDetected2,(b1,b2) => b1 || b2));
        NarrowConnectorDetected = new(UID(nameof(NarrowConnectorDetected)), UIAutoCompute.Get(_narrowConnectorDetected1,_narrowConnectorDetected2,(b1,b2) => b1 || b2));
        BadConnectorDetected = new(UID(nameof(BadConnectorDetected)), UIAutoCompute.Get(_badConnectorDetected1,_badConnectorDetected2,(b1,b2) => b1 || b2));
        NotReady = new(UID(nameof(NotReady)), UIAutoCompute.Get(_notReady1,_notReady2,(b1,b2) => b1 || b2));
        HasUncontrolledPrepLine = new(UID(nameof(HasUncontrolledPrepLine)), UIAutoCompute.Get(_hasUncontrolledPrepLine1,_hasUncontrolledPrepLine2,(b1,b2) => b1 || b2));
        // Unlike the flags above, PlungerCollisionsDetected has no computed source here.
        PlungerCollisionsDetected = new(UID(nameof(PlungerCollisionsDetected)));
        // The number is the 1-based position in the parent's Platforms list, so the third platform
        // shows "3". A platform not yet in the list gets IndexOf -1, which gives "0".
        PlatformNr = new(UID(nameof(PlatformNr)),UIAutoCompute.Get(() => Parent.Platforms.IndexOf(this) + 1 + ""));
        // This options object is shared by PlungerNr, ItemNr, DirectMaterialUI and
        // DirectToothColor, all defaulting to string.Empty.
        var s = new UIPropertyCA<string>(null, string.Empty);
        PlungerNr = new(UID(nameof(PlungerNr)),s);
        ItemNr = new(UID(nameof(ItemNr)),s);
        // Platform 2 with plunger 1 and item 3 gives "2-1-3". With both numbers empty it gives
        // "2--".
        Address = new(UID(nameof(Address)),UIAutoCompute.Get(PlatformNr, PlungerNr,ItemNr,(p,pl,i) => $"{p}-{pl}-{i}"));
        // Address is marked as the key property.
        Address.Key = true;
        _cacheOverhangsHash = new();
        _cacheStabilitiesHash = new();
        LaidOit = new();

        // The index starts at -1, meaning no plunger is selected.
        SelectedPlungerIndex = new(new PropertyCA<int>(null, -1));
        Rectangular = new();
        Height = new();
        Width = new();
        Depth = new();
        Radius = new();
        Shift = new();
        MassMaximum = new(UID(nameof(MassMaximum)));                                   // Max plunger mass
        MassUsage = new(UID(nameof(MassUsage)),UIAutoCompute.Get(SingleToothItemsMassUsage,MultiTeethItemsMassUsage,(a,b) => a+b));
        // Capacity ignores usage: a 50 g maximum gives 50 g, or 100 g with one extra ingot.
        MassCapacity = new(UID(nameof(MassCapacity)),UIAutoCompute.Get(MassUsage,MassMaximum,ExtraIngots,(u,m,t) => m * (t + 1))); //only 1 extra ingot - de enige mogelijkheid!
        // The usage ratio picks the state: 0 or less gives None, below 0.9 gives Warning, anything
        // else gives Error. With a 50 g maximum and no extra ingot, 30 g gives 0.6 and Warning,
        // while 45 g gives exactly 0.9 and Error. A zero capacity yields infinity or NaN, which
        // both fall through to Error.
        MassUsageState = new(UID(nameof(MassUsageState)), UIAutoCompute.Get(MassUsage, MassMaximum, ExtraIngots, (u, m, t) => u / (m * (t + 1))<=0f ? EState.None : u / (m * (t + 1))<0.9f ? EState.Warning : EState.Error));
        // The help text is the remaining capacity, so 100 g capacity and 45 g usage give "55g".
        MassUsageHelp = new(UID(nameof(MassUsageHelp)),UIAutoCompute.Get(MassUsage,MassMaximum,ExtraIngots,(u,m,t) => $"{(m * (t + 1) - u).ToString(CultureInfoHelper.GetCurrentCulture())}g"));
        // The text shows usage against the plain maximum without the extra ingot, for example "45g
        // / 50g".
        MassUsageText = new (UID(nameof(MassUsageText)),UIAutoCompute.Get(MassUsage,MassMaximum,ExtraIngots,(u,m,t) => $"{u.ToString(CultureInfoHelper.GetCurrentCulture())}g / {m.ToString(CultureInfoHelper.GetCurrentCulture())}g"));
        // The plunger watcher sums plunger usage into the SingleToothItems totals. A plunger
        // without its own maximum counts with the material's maximum wax weight, or 0 when that is
        // missing, so 50, null and 30 give 80 for a 30 g material. The first plunger's material
        // sets MultiTeethItemsMaterial, and every plunger flag is ORed into its *1 half.
        _plungersWatcher = new(Plungers.Source, [
            new CollectionPropertyWatcher<PrintStudioPlunger>.Binder<float>(p => p.MassUsage, 
                list => SingleToothItemsMassUsage.Set(list.Sum()),
                false,MultiTeethItemsMaterial
            ),
            new CollectionPropertyWatcher<PrintStudioPlunger>.Binder<float>(p => p.ExactMassUsage, 
                list => SingleToothItemsExactMassUsage.Set(list.Sum())
            ),
            // A plunger without its own maximum counts as the material's maximum wax weight.
            new CollectionPropertyWatcher<PrintStudioPlunger>.Binder<float?>(p => p.MassMaximum, 
                list => MassMaximum.Value = list.Sum(f => f ?? MoldingWTDLPL.Instance.GetMaxWaxWeight4Material(MultiTeethItemsMaterial.Value) ?? 0)
            ),
            // The platform counts as assigned when it has its own items or any plunger has.
            new CollectionPropertyWatcher<PrintStudioPlunger>.Binder<bool>(p => p.AssignedItems, 
                list => AssignedItems.Set(Items.Any() || list.AnyTrue())
            ),
            new CollectionPropertyWatcher<PrintStudioPlunger>.Binder<string>(p => p.Material,
                list => MultiTeethItemsMaterial.Set(list.FirstOrDefault()!)
            ),
            new CollectionPropertyWatcher<PrintStudioPlunger>.Binder<bool>(p => p.OverhangsDetected, 
                list => _overhangsDetected1.Set(list.AnyTrue())
            ),
            new CollectionPropertyWatcher<PrintStudioPlunger>.Binder<bool>(p => p.AirBubblesDetected, 
                list => _airBubblesDetected1.Set(list.AnyTrue())
            ),
            new CollectionPropertyWatcher<PrintStudioPlunger>.Binder<bool>(p => p.CollisionsDetected, 
                list => _collisionsDetected1.Set(list.AnyTrue())
            ),
            new CollectionPropertyWatcher<PrintStudioPlunger>.Binder<bool>(p => p.PartialCollisionsDetected, 
                list => _partialCollisionsDetected1.Set(list.AnyTrue())
            ),
            new CollectionPropertyWatcher<PrintStudioPlunger>.Binder<bool>(p => p.SeamLineCollisionsDetected, 
                list => _seamLineCollisionsDetected1.Set(list.AnyTrue())
            ),
            new CollectionPropertyWatcher<PrintStudioPlunger>.Binder<bool>(p => p.NarrowConnectorDetected, 
                list => _narrowConnectorDetected1.Set(list.AnyTrue())
            ),
            new CollectionPropertyWatcher<PrintStudioPlunger>.Binder<bool>(p => p.BadConnectorDetected, 
                list => _badConnectorDetected1.Set(list.AnyTrue())
            ),
            new CollectionPropertyWatcher<PrintStudioPlunger>.Binder<bool>(p => p.NotReady, 
                list => _notReady1.Set(list.AnyTrue())
            ),
            new CollectionPropertyWatcher<PrintStudioPlunger>.Binder<bool>(p => p.HasUncontrolledPrepLine, 
                list => _hasUncontrolledPrepLine1.Set(list.AnyTrue())
            )
        ]);
        // DirectMaterialUI and DirectToothColor reuse the shared options object s, so they start
        // as empty strings.
        DirectMaterialUI = new UIPropertyC<string>(UID(nameof(DirectMaterialUI)), s);
        DirectToothColor = new UIPropertyC<string>(UID(nameof(DirectToothColor)), s);
        // Some binders here write the same targets as the plunger watcher (material,
        // configuration), so whichever collection notifies last sets the shared value. The flags
        // are kept apart: plungers feed the *1 flags, the platform's own items the *2 flags.
        _itemsWatcher = new(Items.Source, [
            new CollectionPropertyWatcher<PrintStudioItem>.Binder<float?>(i => i.MassWithConnector,
                list => MultiTeethItemsMassUsage.Set(list.Sum() ?? 0)
            ),
            new CollectionPropertyWatcher<PrintStudioItem>.Binder<float?>(i => i.ExactMassWithConnector,
                list => MultiTeethItemsExactMassUsage.Set(list.Sum() ?? 0)
            ),
            new CollectionPropertyWatcher<PrintStudioItem>.Binder<string>(i => i.Material,
                list => MultiTeethItemsMaterial.Set(list.FirstOrDefault()!),
                true,MultiTeethItemsMaterial),
            new CollectionPropertyWatcher<PrintStudioItem>.Binder<bool>(i => i.OverhangsDetected,
                list => _overhangsDetected2.Set(list.AnyTrue())
            ),
            new CollectionPropertyWatcher<PrintStudioItem>.Binder<bool>(i => i.AirBubblesDetected,
                list => _airBubblesDetected2.Set(list.AnyTrue())
            ),
            new CollectionPropertyWatcher<PrintStudioItem>.Binder<bool>(i => i.CollisionsDetected,
                list => _collisionsDetected2.Set(list.AnyTrue())
            ),
            new CollectionPropertyWatcher<PrintStudioItem>.Binder<bool>(i => i.PartialCollisionsDetected,
                list => _partialCollisionsDetected2.Set(list.AnyTrue())
            ),
            new CollectionPropertyWatcher<PrintStudioItem>.Binder<bool>(i => i.SeamLineCollisionsDetected,
                list => _seamLineCollisionsDetected2.Set(list.AnyTrue())
            ),
            new CollectionPropertyWatcher<PrintStudioItem>.Binder<bool>(i => i.NarrowConnectorDetected,
                list => _narrowConnectorDetected2.Set(list.AnyTrue())
            ),
            new CollectionPropertyWatcher<PrintStudioItem>.Binder<bool>(i => i.BadConnectorDetected,
                list => _badConnectorDetected2.Set(list.AnyTrue())
            ),
            new CollectionPropertyWatcher<PrintStudioItem>.Binder<bool>(i => i.NotReady,
                list => _notReady2.Set(list.AnyTrue())
            )
        ]);
        // A null or empty name is stored as string.Empty.
        DisplayName = new(UID(nameof(DisplayName)), new UIPropertyCA<string>((name, _) => string.IsNullOrEmpty(name) ? string.Empty : name, string.Empty));
        // When the core object changes, ProcessMesh is run with it.
        MeshHandle = new(new AsyncPropertyCA<eDentalObject>(VisLibExtensions.GetCoreObjectPropertyCallback(() => MeshHandle, false, t => ProcessMesh(t), false)));
        AvoidVertices = new();
        AvoidVerticesEx = new() { IsExternallyStored = true };
        // The support renderers are set up only on attachment. A null value means detachment and
        // is ignored.
        SupportStructuresCylinders = new(new AsyncPropertyCA<MaterialCylindersRenderer>(VisLibExtensions.GetRendererPropertyCallback<MaterialCylindersRenderer>(() => SupportStructuresCylinders, true, async mr => {
            if(mr is not null) //attachment
                await SetupRendererAsync(mr, eToolObject.ActiveBuilding);
        }, false)));
        SupportStructuresCones = new(new AsyncPropertyCA<MaterialConesRenderer>(VisLibExtensions.GetRendererPropertyCallback<MaterialConesRenderer>(() => SupportStructuresCones, true, async mr => {
            if(mr is not null){ //attachment
                await SetupRendererAsync(mr, eToolObject.ActiveBuilding);
                // Cone instances are restored from the backup, falling back to the externally
                // stored backup, only while the united mesh exists. When both backups are null the
                // renderer keeps its data.
                if(PrintStudioCore.Instance.HasUnitedMesh){
                    //load backed instances
                    var ss = SupportStructuresConesBackup.Value;
                    // The text backup wins. The binary backup is read from offset 0 only when no
                    // text backup exists.
                    if(ss != null)
                        mr.DeserializeFromText(ss);
                    else{
                        var sc = SupportStructuresConesBackupEx.Value;
                        if(sc != null)
                            mr.DeserializeFromBinary(sc, 0);
                    }
                }
            }
            await Task.CompletedTask;
        }, false)));
        // Both cone backups are created after the cones property, which is safe because the attach
        // callback reads them only when it runs.
        SupportStructuresConesBackup = new();
        SupportStructuresConesBackupEx = new() { IsExternallyStored = true };
        SupportStructuresSpheres = new(new AsyncPropertyCA<MaterialSpheresRenderer>(VisLibExtensions.GetRendererPropertyCallback<MaterialSpheresRenderer>(() => SupportStructuresSpheres, true, async mr => {
            if(mr is not null) //attachment
                await SetupRendererAsync(mr, eToolObject.ActiveBuilding);
        }, false)));
        SupportStructuresOverhangGlyphs = new(new AsyncPropertyCA<GlyphsRenderer>(VisLibExtensions.GetRendererPropertyCallback<GlyphsRenderer>(() => SupportStructuresOverhangGlyphs, true, async mr => {
            if(mr is not null){ //attached
                // Overhang glyphs are a decoration.
                mr.IsDecoration = true;
                await SetupRendererAsync(mr, eToolObject.FibsWarningString, true);
            }
        }, false)));
        UnitedMesh = new(new AsyncPropertyCA<CorelessMeshRenderer>(VisLibExtensions.GetRendererPropertyCallback<CorelessMeshRenderer>(() => UnitedMesh, true, async mr => {
            if(mr is not null){
                // Short serialization and the attribute information are set before
                // SetupRendererAsync runs.
                mr.ShortSerialization = true;
                mr.AttributeInformation = AttributeInformation;
                await SetupRendererAsync(mr, eToolObject.EditMeshObject);
            }
        }, false)));
        TextLabels = new(new AsyncPropertyCA<CorelessMeshRenderer>(VisLibExtensions.GetRendererPropertyCallback<CorelessMeshRenderer>(() => TextLabels, true, async mr => {
            if(mr is not null){
                // Text labels get a lime diffuse front material before setup.
                mr.BaseMaterial = new Dental.VisLibPP.Renderers.PerMaterial { DiffuseFront = Dental.VisLibPP.Color3s.Lime };
                await SetupRendererAsync(mr, eToolObject.CadSupportStructuresText, true);
            }
        }, false)));
        // The array properties use a validator that accepts only non-null renderers.
        PlungerRings = new(new AsyncPropertyCA<CorelessMeshRenderer[]>(VisLibExtensions.GetRenderersPropertyCallback<CorelessMeshRenderer>(() => PlungerRings, true, async mr => {
            if(mr is not null) //mark bases
                await SetupRendererAsync(mr, eToolObject.Orientation, true);
        }, false), VisLibExtensions.GetPropertyANonNullValidator<CorelessMeshRenderer>()));
        SupportPlatforms = new(new AsyncPropertyCA<IInstancedRenderer[]>(VisLibExtensions.GetRenderersPropertyCallback<IInstancedRenderer>(() => SupportPlatforms, true, async mr => {
            // On attach the platform renderers become minuend bodies. On detach (null) the
            // connectors and compute data are cleared. In both cases the parent rebuilds its set
            // of attached platforms.
            if(mr is not null){
                mr.MinuendBody = true;
                await SetupRendererAsync(mr, eToolObject.AccuracySphereOptions, true);
            }else{
                _connectors?.Clear();
                ClearComputeData();
            }
            Parent.BuildAttachedPlatformsHashSet();
        }, false), VisLibExtensions.GetPropertyANonNullValidator<IInstancedRenderer>()));
        // SupportPlatforms2 and Carvings2 mark or set up renderers on attach, but unlike
        // SupportPlatforms and Carvings they do not make the parent rebuild its attached-platform
        // set.
        SupportPlatforms2 = new(new AsyncPropertyCA<IGeometryShaderRenderer[]>(VisLibExtensions.GetRenderersPropertyCallback<IGeometryShaderRenderer>(() => SupportPlatforms2, true, async mr => {
            if(mr is not null){
                mr.MinuendBody = true;
                await SetupRendererAsync(mr, eToolObject.AccuracySphereOptions, true);
            }
        }, false), VisLibExtensions.GetPropertyANonNullValidator<IGeometryShaderRenderer>()));
        Carvings = new(new AsyncPropertyCA<IInstancedRenderer[]>(VisLibExtensions.GetRenderersPropertyCallback<IInstancedRenderer>(() => Carvings, true, async mr => {
            if(mr is not null)
                await SetupRendererAsync(mr, eToolObject.AccuracySphereOptions, true);
            Parent.BuildAttachedPlatformsHashSet();
        }, false), VisLibExtensions.GetPropertyANonNullValidator<IInstancedRenderer>()));
        Carvings2 = new(new AsyncPropertyCA<IGeometryShaderRenderer[]>(VisLibExtensions.GetRenderersPropertyCallback<IGeometryShaderRenderer>(() => Carvings2, true, async mr => {
            if(mr is not null)
                await SetupRendererAsync(mr, eToolObject.AccuracySphereOptions, true);
        }, false), VisLibExtensions.GetPropertyANonNullValidator<IGeometryShaderRenderer>()));
        // The mesh backups are held without setup; their attach callbacks do nothing.
        UnitedMeshBackup = new(new AsyncPropertyCA<CorelessMeshRenderer>(VisLibExtensions.GetRendererPropertyCallback<CorelessMeshRenderer>(() => UnitedMeshBackup, false, _ => Task.CompletedTask, false)));
        SummatedMeshBackup = new(new AsyncPropertyCA<CorelessMeshRenderer>(VisLibExtensions.GetRendererPropertyCallback<CorelessMeshRenderer>(() => SummatedMeshBackup, false, _ => Task.CompletedTask, false)));
        // Clicking raises ClickAsync with this platform and awaits its handlers.
        ClickCmd = new AsyncRelayCommand(RCCA(nameof(ClickCmd)),executeFuncAsync:async()=>{ await ClickAsync.InvokeAsync(this); });
        ChannelsMassUsage = new();
        // The exact total adds the multi-teeth items, the single-tooth (plunger) usage and the
        // channel mass.
        TotalExactMassUsage = new(AutoCompute.Get(MultiTeethItemsExactMassUsage,SingleToothItemsExactMassUsage,ChannelsMassUsage,(m,s,c) => m+ s+ c));
        // With a 50 g maximum, a total of 80 g sets only the double-load flag, while 120 g sets
        // both flags.
        DoubleLoadOnPlungers = new(AutoCompute.Get(MassMaximum, TotalExactMassUsage,(md,s) => s > md));
        TripleOrMoreLoadOnPlungers = new(AutoCompute.Get(MassMaximum, TotalExactMassUsage,(md,s) => s > md * 2));
        // This local flag is kept alive by AttachProperties. It is true when usage exceeds the
        // maximum; with a zero maximum any positive usage gives infinity and counts, while zero
        // usage gives NaN and does not.
        Property<bool> MassUsageError = new(AutoCompute.Get(MassUsage, MassMaximum, (u,m)=> u/m > 1f));
        // Once c, e and o all hold, the second clause is already true because c is true and c
        // equals e. The result is therefore true exactly when there are multi-teeth items, the
        // mass exceeds the maximum and an extra ingot is allowed.
        CanSetExtraIngot = new(UID(nameof(CanSetExtraIngot)), UIAutoCompute.Get(HasMultiTeethItems,MassUsageError,AllowOneExtraIngot,ExpertMode, (c,e,o,s) => (c && e && o) && ((c && c == e) || s || o)));
        _computedSupportPlatforms = new();
        _computedCarvings = new();
        // 100g can be chosen only for plunger setup 0. ActualSetup, by contrast, tests setup 1
        // when choosing the 200g configuration.
        CanSelect100G = new(UID(nameof(CanSelect100G)),UIAutoCompute.Get(PlungerSetup,p => p == 0));
        // Imbalance is reported only after import, on rectangular platforms, and when either
        // imbalance value passes ImbalanceThreshold.
        HasImbalance = new(UID(nameof(HasImbalance)), UIAutoCompute.Get(PrintStudioCore.Instance.AfterImport, Imbalance, ExactImbalance, Rectangular, (p1, p2, p3,p4) => p1 && (p2 > PrintStudioCore.ImbalanceThreshold || p3 > PrintStudioCore.ImbalanceThreshold) && p4));
        // Balancing is tied to the Rectangular flag and runs BalanceImplAsync with true.
        BalanceCmd = new AsyncRelayCommand(RCCA(nameof(BalanceCmd)),new AsyncRelayCommand.CA(false,Rectangular), executeFuncAsync: async () => { await BalanceImplAsync(true); });
        //monitor properties and keep cache up to date
        AttachProperties(MassUsageError,ExtraIngots,ChannelsMassUsage,TotalExactMassUsage,DoubleLoadOnPlungers, TripleOrMoreLoadOnPlungers,_group1,_group2,MultiTeethItemsMaterial,SingleToothItemsMassUsage,SingleToothItemsExactMassUsage,MultiTeethItemsMassUsage,MultiTeethItemsExactMassUsage,_outputFinalMesh,HadHoles,SupportMinD,SupportD,SupportStructuresHash,MeshHash,MaxPlungers,Configuration,ActualConfiguration,Material,IsPressProgramConservative,ActualPressProgram,PressProgram,SupportsComputed,_overhangsDetected1,_airBubblesDetected1,_collisionsDetected1,_partialCollisionsDetected1,_narrowConnectorDetected1,_notReady1,_badConnectorDetected1,_overhangsDetected2,_airBubblesDetected2,_collisionsDetected2,_partialCollisionsDetected2,_narrowConnectorDetected2,_badConnectorDetected2,_notReady2,_hasUncontrolledPrepLine1,_hasUncontrolledPrepLine2,_cacheOverhangsHash,_cacheStabilitiesHash,LaidOit,SelectedPlungerIndex,Rectangular,Height,Width,Depth,Radius,Shift,MeshHandle,SupportStructuresCylinders,SupportStructuresCones,SupportStructuresConesBackup,SupportStructuresConesBackupEx,SupportStructuresSpheres,SupportStructuresOverhangGlyphs,TextLabels,PlungerRings,SupportPlatforms,SupportPlatforms2,Carvings,Carvings2,UnitedMesh,UnitedMeshBackup,SummatedMeshBackup,_computedSupportPlatforms,_computedCarvings,Imbalance,ExactImbalance,AvoidVertices,AvoidVerticesEx,MeshHandleMapEx, MeshIndicesMapEx,_seamLineCollisionsDetected1,_seamLineCollisionsDetected1 );
    }
}
