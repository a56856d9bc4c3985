/*
 * Maps a runtime Type to the COM interface entries that its objects expose. It does this by
 * comparing the type's ToString() text against fixed lists of full type names in one long
 * if/else-if chain. Each branch groups the names that share an identical entry set. For generic
 * collection and enumerator shapes, a branch first reads Initialized on helper classes before it
 * builds its array. Each match returns a freshly allocated ComWrappers.ComInterfaceEntry array,
 * where each element pairs an interface IID with a vtable pointer; a name found in no list gives
 * null. The class is static, partial and internal, and the method is private, so only code inside
 * GlobalVtableLookup can call it.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace WinRT.Dental_CADGenericHelpers
{
    internal static partial class GlobalVtableLookup
    {
        /// <summary>
        /// Looks up the interface entries for exactly one type. The match is by name string, not by
        /// Type identity, inheritance or assignability. A subclass of a listed type, or another
        /// generic instantiation of a listed generic, matches only if its own full name is written
        /// out in a condition. For example, List&lt;int&gt; matches its own branch further down,
        /// while List&lt;long&gt; fails every comparison and gets null. A null argument throws
        /// NullReferenceException at the ToString call, before any comparison runs.
        /// </summary>
        private static ComWrappers.ComInterfaceEntry[] LookupVtableEntries(Type type) 
        {
            // ToString is called once and kept, so the hundreds of comparisons below reuse a
            // single string instead of rebuilding it. For a constructed generic type it gives the
            // backtick-arity form with the arguments in square brackets: List<string> becomes
            // System.Collections.Generic.List`1[System.String]. A nested type uses a plus sign, as
            // in ToothSchemaBase+ToothListElement, and an array ends in []. Any new name added to
            // a condition must be spelled in exactly this form, including namespaces, or it will
            // never match.
            string TypeString = type.ToString();
            // String == compares characters ordinally and case-sensitively, so spelling and letter
            // case must match exactly. Branches are tested top to bottom and the first list that
            // holds the name decides the result. If a name were listed in two branches, the later
            // one would never be reached. The chain is linear: a type handled near the bottom pays
            // for every comparison above it, and an unmatched type pays for all of them before
            // reaching null.
            if (TypeString == "OxyPlot.Controls.TrackerDefinition" || TypeString == "Dental.Utils.Controls.XWrapPanel")
            {
                // These two names get five entries: UIElement overrides, the three composition
                // interfaces IAnimationObject, IVisualElement and IVisualElement2, and
                // FrameworkElement overrides. This is the same set as the control branch further
                // down minus its IControlOverrides entry. Moving a name between these two branches
                // therefore only changes whether the control-override vtable is offered. No helper
                // Initialized reads come first, because none of these entries is generic.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.Microsoft.UI.Xaml.IUIElementOverridesMethods.IID,Vtable = global::ABI.Microsoft.UI.Xaml.IUIElementOverridesMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.Microsoft.UI.Composition.IAnimationObjectMethods.IID,Vtable = global::ABI.Microsoft.UI.Composition.IAnimationObjectMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.Microsoft.UI.Composition.IVisualElementMethods.IID,Vtable = global::ABI.Microsoft.UI.Composition.IVisualElementMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.Microsoft.UI.Composition.IVisualElement2Methods.IID,Vtable = global::ABI.Microsoft.UI.Composition.IVisualElement2Methods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.Microsoft.UI.Xaml.IFrameworkElementOverridesMethods.IID,Vtable = global::ABI.Microsoft.UI.Xaml.IFrameworkElementOverridesMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "Dental.Utils.MVVM.RelayCommands.AsyncRelayCommand`1[System.String]" ||
                TypeString == "Dental.Utils.MVVM.RelayCommands.AsyncRelayCommand`1[Microsoft.UI.Xaml.Controls.Canvas]" ||
                TypeString == "Dental.Utils.MVVM.RelayCommands.AsyncRelayCommand`1[Dental.CAD.Logic.PrSt.IPrintStudioChecked]" ||
                TypeString == "Dental.Utils.MVVM.RelayCommands.RelayCommand`1[Dental.CAD.ViewModels.SettingsPSExportInParentViewModel]" ||
                TypeString == "Dental.Utils.MVVM.RelayCommands.RelayCommand" ||
                TypeString == "Dental.Utils.MVVM.RelayCommands.AsyncRelayCommand" ||
                TypeString == "Dental.Utils.MVVM.RelayCommands.RelayCommand`1[System.String]" ||
                TypeString == "Dental.Utils.MVVM.RelayCommands.AsyncRelayCommand`1[Microsoft.UI.Xaml.Controls.Button]" ||
                TypeString == "Dental.Utils.MVVM.RelayCommands.RelayCommand`1[Windows.Foundation.Size]" ||
                TypeString == "Dental.Utils.MVVM.RelayCommands.AsyncRelayCommand`1[Dental.CAD.History.ToolHistoryItem]" ||
                TypeString == "Dental.Utils.MVVM.RelayCommands.AsyncRelayCommand`1[System.Nullable`1[System.Boolean]]" ||
                TypeString == "Dental.Utils.MVVM.RelayCommands.RelayCommand`1[System.String[]]" ||
                TypeString == "Dental.Utils.MVVM.RelayCommands.RelayCommand`1[Microsoft.UI.Xaml.DragEventArgs]" ||
                TypeString == "Dental.Utils.MVVM.RelayCommands.AsyncRelayCommand`1[Microsoft.UI.Xaml.DragEventArgs]" ||
                TypeString == "Dental.Utils.MVVM.RelayCommands.RelayCommand`1[Dental.Utils.WorkTypes.Json.WorkType]")
            {
                // Every listed command type, generic or not, shares this two-entry set: ICommand
                // and IDisposable. Because matching is by exact name, a new closed form such as
                // RelayCommand`1[System.Int32] needs its own line in the condition above, even
                // though RelayCommand`1 already appears with several arguments. Without that line
                // it falls through to null. Nullable arguments nest a second generic, as in
                // AsyncRelayCommand`1[System.Nullable`1[System.Boolean]].
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Windows.Input.ICommandMethods.IID,Vtable = global::ABI.System.Windows.Input.ICommandMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.IDisposableMethods.IID,Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "System.Collections.Generic.List`1[Dental.Utils.Core.ProjectFile]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.Logic.PrSt.PrintStudioPlatform]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.Utils.LibraryReaders.ImplantSubtypeConfig]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.ViewModels.FilterItemVM]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.Logic.ModulesPlugins.ContextedModuleActivation]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.Logic.PrSt.ContextedMaterial]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.Logic.PrSt.SupportPlatformPreset]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.Models.ContextedSceneInformation]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.Models.ContextedBreadcrumb]" ||
                TypeString == "System.Collections.Generic.List`1[Dental.CAD.Models.Step]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.ViewModels.GenericInputTerm]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.Utils.Models.SceneInformation]" ||
                TypeString == "System.Collections.Generic.List`1[Dental.CAD.ViewModels.ToothSchemaBase+ToothListElement]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.ViewModels.HistogramModule]" ||
                TypeString == "System.Collections.Generic.List`1[Dental.CAD.History.HistoryItem]" ||
                TypeString == "System.Collections.Generic.List`1[Dental.CAD.Logic.PrSt.PrintStudioItem]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.ViewModels.ToolViewModelBase]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.Models.ExportFileListElement]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.Utils.WorkTypes.Json.WorkType]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.ViewModels.Encode.ExportCADInVM]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.Logic.PrSt.SupportStructurePreset]" ||
                TypeString == "System.Collections.Generic.List`1[Dental.Utils.WorkTypes.Json.WorkType]" ||
                TypeString == "System.Collections.Generic.List`1[Dental.Utils.Portal.Country]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.Utils.Parameters.SingleRangeParameter]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.Utils.Models.ExternalProgramModel]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.Models.Step]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.Logic.LibEd.TeethmasterItem]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.ViewModels.SettingsPSExportInParentViewModel]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.ViewModels.BaseClasses.DeletablePresetBase`1[Dental.CAD.Logic.PrSt.SupportStructurePreset]]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.Utils.WorkTypes.Json.Choice]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.Utils.Portal.Country]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.ViewModels.BaseClasses.DeletablePresetBase`1[Dental.CAD.Logic.PrSt.SupportPlatformPreset]]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.ViewModels.MaterialConfigurationInVM]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.Logic.PrSt.CarvingPreset]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.Utils.Core.Tooth]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.Logic.PrSt.PrintStudioPlunger]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.History.HistoryItem]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.ViewModels.CuTr.StopAreasPolylineItem]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.Logic.PrSt.PrinterMaterialAssociation]" ||
                TypeString == "System.Collections.Generic.List`1[Dental.Utils.Models.SceneInformation]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.ViewModels.ExportTargetInVM]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.ViewModels.BaseClasses.TabViewModelBase]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.Models.FileListElement]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.ViewModels.GenericInputSlot]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.VisLibPP.Application3D.ClippingPlane]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.ViewModels.AnalysisModule]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.History.ToolHistoryItem]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.Utils.Core.ProjectFile]" ||
                TypeString == "System.Collections.Generic.List`1[Dental.Utils.WorkTypes.Json.Option]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.ViewModels.VisibilityList.VisibilityItem]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.ViewModels.CuTr.TransformMeshItem]" ||
                TypeString == "System.Collections.Generic.List`1[Dental.Utils.WorkTypes.Json.Choice]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.Models.ContextedProjectFile]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.Utils.WorkTypes.Json.Option]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.ViewModels.BaseClasses.DeletablePresetBase`1[Dental.CAD.Logic.PrSt.CarvingPreset]]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.Logic.PrSt.PrintStudioItem]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.ViewModels.ToothSchemaBase+ToothListElement]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.ViewModels.PSPrinterSelectionVM]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.VisLib.Models.TeethMasterModel]" ||
                TypeString == "System.Collections.Generic.List`1[Dental.CAD.ViewModels.VisibilityList.VisibilityItem]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.Logic.ModulesPlugins.ContextedPluginActivation]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.Logic.Baltic.ContextedMaterial]" ||
                TypeString == "System.Collections.Generic.List`1[Dental.CAD.ViewModels.ToolViewModelBase]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.Models.ContextedStep]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.Models.InteractableObject]" ||
                TypeString == "System.Collections.Generic.List`1[Dental.CAD.History.ToolHistoryItem]")
            {
                // List and ReadOnlyCollection instantiations of the element types named above land
                // here. The six reads touch one helper class per generic entry in the array below,
                // for the same element types and in the same order as its first six entries. The
                // values are discarded with the discard symbol, so only the effect of touching
                // each class matters. Reading a static member makes the runtime run that class's
                // static initialization if it has not run yet, and all of these reads finish
                // before the array is built.
                _ = IReadOnlyList_System_ComponentModel_INotifyPropertyChanged.Initialized;
                _ = IReadOnlyList_System_IDisposable.Initialized;
                _ = IReadOnlyList_object.Initialized;
                // The IEnumerable helper reads repeat the IReadOnlyList ones above over the same
                // three element types: INotifyPropertyChanged, IDisposable and object. In the
                // array below, each IReadOnlyList<T> entry has a matching IEnumerable<T> entry
                // with the same T, and each of those has its own helper read. Dropping one of
                // these reads while keeping its entry would leave that helper class untouched at
                // the point the array is built.
                _ = IEnumerable_System_ComponentModel_INotifyPropertyChanged.Initialized;
                _ = IEnumerable_System_IDisposable.Initialized;
                _ = IEnumerable_object.Initialized;
                // Builds eight entries: IReadOnlyList and IEnumerable for each of
                // INotifyPropertyChanged, IDisposable and object, followed by non-generic IList
                // and IEnumerable. Unlike the Point, int or string branches, no generic IList<T>
                // entry is produced here. List<T> and ReadOnlyCollection<T> both implement the
                // non-generic IList and IEnumerable interfaces, which the last two entries cover.
                // Trace: List`1[Dental.CAD.Models.Step] is compared against the earlier branches,
                // fails them all, matches one of the strings above and receives exactly these
                // eight.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.ComponentModel.INotifyPropertyChanged>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.ComponentModel.INotifyPropertyChanged>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.IDisposable>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.IDisposable>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.ComponentModel.INotifyPropertyChanged>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.ComponentModel.INotifyPropertyChanged>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.IDisposable>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.IDisposable>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "System.Collections.Generic.List`1[Dental.Utils.Core.IO.LTSFile]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.VisLibPP.Interaction.OnToothObject]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.LibraryReaders.AbutmentsLib+ItemLibrary]" ||
                TypeString == "System.Collections.Generic.List`1[Dental.CAD.Logic.PrSt.SupportPoint]" ||
                TypeString == "System.Collections.Generic.List`1[Dental.CAD.XMLUtils.XMLTooth]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.XMLUtils.XMLModuleConfiguration]" ||
                TypeString == "System.Collections.Generic.List`1[Dental.VisLib.XMLUtils.XMLTool]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.VisLibPP.QuickBoundingBox]" ||
                TypeString == "System.Collections.Generic.List`1[Dental.VisLibPP.QuickBoundingBox]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.Utils.Portal.EncodeConversion]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.Export.ExportFileData]" ||
                TypeString == "System.Collections.Generic.List`1[Dental.VisLibPP.Core.eDentalObject]" ||
                TypeString == "System.Collections.Generic.List`1[Dental.Utils.Core.XMLContentImage]" ||
                TypeString == "System.Collections.Generic.List`1[Dental.CAD.Tools.Tools+ExportFileListElementWithFolder]" ||
                TypeString == "System.Collections.Generic.List`1[Dental.Utils.Core.XMLHDTooth]" ||
                TypeString == "System.Collections.Generic.List`1[Dental.Utils.Portal.EncodeConversion]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.VisLib.XMLUtils.XMLTool]" ||
                TypeString == "System.Collections.Generic.List`1[Dental.VisLib.Renderer.DentalGumAndTeethRenderer+Editing]" ||
                TypeString == "System.Collections.Generic.List`1[Dental.CAD.Models.CircleDataInfo]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.Utils.Library.ExternalApps.CAM]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.Models.CircleDataInfo]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.Utils.Core.JsonWorkObject]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.VisLibPP.Core.eDentalObject]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.Logic.PrSt.SupportPoint]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.Utils.Library.ExternalApps.ExportCAD]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.VisLib.Renderer.DentalGumAndTeethRenderer+Editing]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.Utils.Core.IO.LTSFile]" ||
                TypeString == "System.Collections.Generic.List`1[Dental.CAD.Export.ExportFileData]" ||
                TypeString == "System.Collections.Generic.List`1[Dental.CAD.XMLUtils.XMLModuleConfiguration]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[System.Tuple`2[System.String,System.Boolean]]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.XMLUtils.XMLTooth]" ||
                TypeString == "System.Collections.Generic.List`1[Dental.Utils.Core.JsonWorkObject]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.VisLib.LibraryReaders.Items.GingivaTemplate]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.Utils.Core.XMLHDTooth]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.Utils.Core.XMLContentImage]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.Tools.Tools+ExportFileListElementWithFolder]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.Utils.LibraryReaders.ImplantTypeConfig]")
            {
                // This list differs from the eight-entry branch above only in which element types
                // it names. Its entry set drops the INotifyPropertyChanged and IDisposable
                // variants and keeps only the object ones. The two branches therefore differ by
                // exactly four entries. Moving a name from one list to the other changes which
                // element-typed list and sequence interfaces a native caller can obtain for that
                // collection.
                _ = IReadOnlyList_object.Initialized;
                // IEnumerable_object is read in almost every collection branch in this method.
                // Here it pairs with the IEnumerableMethods<object> entry built below. Static
                // initialization runs at most once per class, so after the first branch that reads
                // it, later reads find the class already initialized.
                _ = IEnumerable_object.Initialized;
                // Builds four entries: IReadOnlyList<object> and IEnumerable<object>, then the
                // non-generic IList and IEnumerable. The first two are generic over object; the
                // last two are the plain interfaces that List<T> and ReadOnlyCollection<T>
                // implement directly. Trace: List`1[Dental.Utils.Core.IO.LTSFile] matches the
                // first string of this list, and its array counterpart LTSFile[] is handled by a
                // separate array branch further down with the same four entries in a different
                // order.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "System.Single[]")
            {
                // float[] is the only float collection shape listed. A one-dimensional array in
                // .NET implements IList<T> and IReadOnlyList<T> as well as the non-generic IList
                // and IEnumerable, and the entries below cover each of these for float. The five
                // reads line up with the five generic entries: IList, IReadOnlyList and
                // IEnumerable over float, plus IReadOnlyList and IEnumerable over object. The
                // float enumerator adapter has its own branch near the end.
                _ = IList_float.Initialized;
                _ = IReadOnlyList_float.Initialized;
                _ = IReadOnlyList_object.Initialized;
                _ = IEnumerable_float.Initialized;
                _ = IEnumerable_object.Initialized;
                // Builds seven entries. Array branches in this method put non-generic IList first,
                // while the List and ReadOnlyCollection branches put it after the generic entries.
                // For one element type, the two shapes differ in order but not in the set. A
                // List<float> name appears in no condition, so that type would return null even
                // though float[] is handled.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IListMethods<float>.IID,Vtable = global::ABI.System.Collections.Generic.IListMethods<float>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<float>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<float>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<float>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<float>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "Dental.Utils.MVVM.ManagedProperties.Property`1[System.Int32]" || 
                TypeString == "Dental.Utils.MVVM.ManagedProperties.Property`1[System.Boolean]" ||
                TypeString == "Dental.Utils.MVVM.ManagedProperties.AsyncProperty`1[System.Single]" ||
                TypeString == "Dental.Utils.BusyMessage+RegionByResource" ||
                TypeString == "System.IO.FileStream" ||
                TypeString == "Dental.Utils.MVVM.ManagedProperties.Property`1[System.Nullable`1[System.Numerics.Vector3]]" ||
                TypeString == "Dental.VisLibPP.DirectX._2D.DX_Texture2D`1[System.Int32]" ||
                TypeString == "System.Threading.Tasks.Task`1[Dental.VisLibPP.Renderers.Primitive.CorelessMeshRenderer]" ||
                TypeString == "Dental.Utils.MVVM.ManagedProperties.Property`1[Microsoft.UI.Xaml.Media.Brush]" ||
                TypeString == "Dental.Utils.MVVM.ManagedProperties.PropertyA`1[System.Nullable`1[System.Numerics.Vector3]]" ||
                TypeString == "System.Threading.Tasks.Task" ||
                TypeString == "Dental.Utils.MVVM.ManagedProperties.Property`1[System.Nullable`1[System.Boolean]]" ||
                TypeString == "Dental.Utils.MVVM.ManagedProperties.AsyncUIPropertyS`1[System.Boolean]" ||
                TypeString == "Dental.Utils.MVVM.ManagedProperties.AsyncUIPropertyS`1[System.Int32]")
            {
                // These fourteen names share a single IDisposable entry. They include the library
                // types System.IO.FileStream and System.Threading.Tasks.Task, both of which
                // implement IDisposable. No helper reads come first because IDisposable is not
                // generic. Task`1 matches only with the exact CorelessMeshRenderer argument
                // listed; Task<int> would produce Task`1[System.Int32] and fall through to null.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.IDisposableMethods.IID,Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr}
                }.ToArray();
            }
            else if (TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.History.HistoryItem]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.ViewModels.GenericInputTerm]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.VisLib.Models.TeethMasterModel]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.Models.InteractableObject]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.Models.ContextedProjectFile]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.VisLibPP.Application3D.ClippingPlane]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.ViewModels.HistogramModule]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.ViewModels.BaseClasses.DeletablePresetBase`1[Dental.CAD.Logic.PrSt.SupportPlatformPreset]]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.ViewModels.ToolViewModelBase]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.ViewModels.Encode.ExportCADInVM]" ||
                TypeString == "Dental.Utils.MVVM.ObservableCollectionWithReplacement`1[Dental.CAD.Logic.PrSt.SupportPlatformPreset]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.Logic.LibEd.TeethmasterItem]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.Logic.ModulesPlugins.ContextedPluginActivation]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.ViewModels.CuTr.StopAreasPolylineItem]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.ViewModels.BaseClasses.TabViewModelBase]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.ViewModels.ExportTargetInVM]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.Models.ContextedSceneInformation]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.ViewModels.MaterialConfigurationInVM]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.ViewModels.SettingsPSExportInParentViewModel]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.Models.ContextedBreadcrumb]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.ViewModels.GenericInputSlot]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.Logic.ModulesPlugins.ContextedModuleActivation]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.Utils.LibraryReaders.ImplantSubtypeConfig]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.ViewModels.VisibilityList.VisibilityItem]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.Logic.PrSt.SupportPlatformPreset]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.ViewModels.PSPrinterSelectionVM]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.Models.ExportFileListElement]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.Utils.Parameters.SingleRangeParameter]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.Logic.PrSt.CarvingPreset]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.ViewModels.FilterItemVM]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.Logic.PrSt.PrintStudioPlatform]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.ViewModels.CuTr.TransformMeshItem]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.Logic.PrSt.PrinterMaterialAssociation]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.Logic.PrSt.PrintStudioItem]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.Models.ContextedStep]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.Logic.Baltic.ContextedMaterial]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.ViewModels.AnalysisModule]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.ViewModels.BaseClasses.DeletablePresetBase`1[Dental.CAD.Logic.PrSt.SupportStructurePreset]]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.Utils.Core.Tooth]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.Utils.WorkTypes.Json.WorkType]" ||
                TypeString == "Dental.Utils.MVVM.ObservableCollectionWithReplacement`1[Dental.CAD.Logic.PrSt.CarvingPreset]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.Logic.PrSt.PrintStudioPlunger]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.ViewModels.BaseClasses.DeletablePresetBase`1[Dental.CAD.Logic.PrSt.CarvingPreset]]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.Logic.PrSt.ContextedMaterial]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.Utils.Models.ExternalProgramModel]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.Logic.PrSt.SupportStructurePreset]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.Models.FileListElement]")
            {
                // ObservableCollection names land here, plus the two
                // ObservableCollectionWithReplacement`1 names, which are separate strings and
                // therefore need their own lines. The six reads are identical to those of the
                // eight-entry List and ReadOnlyCollection branch, over INotifyPropertyChanged,
                // IDisposable and object. Many element types appear in both branches, one as
                // ObservableCollection`1[X] here and one as ReadOnlyCollection`1[X] there, and
                // each string gets its entries only from the branch that lists it.
                _ = IReadOnlyList_System_ComponentModel_INotifyPropertyChanged.Initialized;
                _ = IReadOnlyList_System_IDisposable.Initialized;
                _ = IReadOnlyList_object.Initialized;
                _ = IEnumerable_System_ComponentModel_INotifyPropertyChanged.Initialized;
                _ = IEnumerable_System_IDisposable.Initialized;
                _ = IEnumerable_object.Initialized;
                // Builds ten entries: the eight of the List and ReadOnlyCollection branch, in the
                // same order, plus INotifyCollectionChanged and INotifyPropertyChanged at the end.
                // ObservableCollection<T> implements both of those interfaces, and these two
                // entries expose its change notifications through interfaces with vtables. Trace:
                // ObservableCollection`1[Dental.CAD.History.HistoryItem] fails the earlier
                // branches, matches the first string of this list and receives all ten entries.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.ComponentModel.INotifyPropertyChanged>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.ComponentModel.INotifyPropertyChanged>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.IDisposable>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.IDisposable>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.ComponentModel.INotifyPropertyChanged>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.ComponentModel.INotifyPropertyChanged>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.IDisposable>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.IDisposable>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Specialized.INotifyCollectionChangedMethods.IID,Vtable = global::ABI.System.Collections.Specialized.INotifyCollectionChangedMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.IID,Vtable = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "Dental.Utils.Controls.ExpanderControl" || 
                TypeString == "CommunityToolkit.WinUI.UI.Controls.DataGrid" ||
                TypeString == "Dental.Utils.Controls.AdvancedNamedSlider" ||
                TypeString == "Dental.Utils.Controls.SidebarControl" ||
                TypeString == "Dental.Utils.Controls.AdvancedRangeSlider" ||
                TypeString == "Dental.Utils.Controls.AdvancedTextSlider" ||
                TypeString == "Dental.Utils.Controls.NumericBoxWithUnits" ||
                TypeString == "Dental.Utils.Controls.AdvancedTextBox" ||
                TypeString == "Dental.Utils.Controls.FlipControl" ||
                TypeString == "OxyPlot.PlotView" ||
                TypeString == "Dental.Utils.Controls.ParameterList" ||
                TypeString == "Dental.Utils.Controls.XDataGrid")
            {
                // These twelve control names get six entries: the five UIElement, composition and
                // FrameworkElement entries of the first branch plus IControlOverrides. Later
                // branches build on this set. The button branch adds IContentControlOverrides,
                // TileRadioButtonControl adds IToggleButtonOverrides on top of that, and
                // HeaderRowComboBox adds items-control, container-mapping and combo-box entries.
                // Adding a control name to the wrong one of these lists changes which override
                // vtables exist for it.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.Microsoft.UI.Xaml.IUIElementOverridesMethods.IID,Vtable = global::ABI.Microsoft.UI.Xaml.IUIElementOverridesMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.Microsoft.UI.Composition.IAnimationObjectMethods.IID,Vtable = global::ABI.Microsoft.UI.Composition.IAnimationObjectMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.Microsoft.UI.Composition.IVisualElementMethods.IID,Vtable = global::ABI.Microsoft.UI.Composition.IVisualElementMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.Microsoft.UI.Composition.IVisualElement2Methods.IID,Vtable = global::ABI.Microsoft.UI.Composition.IVisualElement2Methods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.Microsoft.UI.Xaml.IFrameworkElementOverridesMethods.IID,Vtable = global::ABI.Microsoft.UI.Xaml.IFrameworkElementOverridesMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.Microsoft.UI.Xaml.Controls.IControlOverridesMethods.IID,Vtable = global::ABI.Microsoft.UI.Xaml.Controls.IControlOverridesMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "System.Collections.ObjectModel.ObservableCollection`1[System.Tuple`2[System.String,System.Boolean]]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.VisLibPP.Interaction.OnToothObject]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.LibraryReaders.AbutmentsLib+ItemLibrary]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.VisLib.LibraryReaders.Items.GingivaTemplate]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.Utils.Library.ExternalApps.ExportCAD]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.Utils.LibraryReaders.ImplantTypeConfig]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.Utils.Library.ExternalApps.CAM]")
            {
                // This is the ObservableCollection counterpart of the four-entry List and
                // ReadOnlyCollection branch. It makes the same two reads, over object only, and
                // its entries add the two change-notification entries to reach six. Most element
                // types in this list also appear in ReadOnlyCollection form in that four-entry
                // branch.
                _ = IReadOnlyList_object.Initialized;
                _ = IEnumerable_object.Initialized;
                // Builds six entries. The Tuple`2[System.String,System.Boolean] name in the list
                // above shows how a generic argument that itself has two arguments is written:
                // comma-separated inside its own brackets, with no spaces, nested inside the outer
                // brackets. Any name copied from source syntax such as Tuple<string, bool> must be
                // rewritten into this form before it can match.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Specialized.INotifyCollectionChangedMethods.IID,Vtable = global::ABI.System.Collections.Specialized.INotifyCollectionChangedMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.IID,Vtable = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.AbiToProjectionVftablePtr}
                }.ToArray();
            }
            else if (TypeString == "Dental.Utils.WorkTypes.Json.Material" ||
                TypeString == "Dental.Utils.ViewModels.AccountActivationViewModel" ||
                TypeString == "Dental.Utils.MVVM.ManagedCollections.ObservableCollectionAdapter`1[Dental.CAD.Logic.LibEd.ToothItem]" ||
                TypeString == "Dental.Utils.WorkTypes.Json.DentalFieldBase" ||
                TypeString == "Dental.Utils.DataServices.License" ||
                TypeString == "Dental.Utils.Parameters.ListParameter`1[System.String]" ||
                TypeString == "Dental.Utils.Controls.DimensionArrow" ||
                TypeString == "Dental.Utils.Core.Tooth" ||
                TypeString == "Dental.Utils.Parameters.StringValueParameter" ||
                TypeString == "Dental.Utils.MVVM.AsyncButtonHelper" ||
                TypeString == "Dental.Utils.ViewModels.DefaultLoginViewModel" ||
                TypeString == "Dental.Utils.WorkTypes.Json.WorkType" ||
                TypeString == "Dental.Utils.ViewModels.ResetPasswordViewModel" ||
                TypeString == "Dental.Utils.Parameters.BoolValueParameter" ||
                TypeString == "Dental.Utils.ViewModels.RegistrationViewModel" ||
                TypeString == "Dental.Utils.Models.SceneInformation" ||
                TypeString == "Dental.Utils.MVVM.ManagedCollections.ObservableCollectionAdapter`1[Dental.CAD.Logic.LibEd.TeethmasterItem]" ||
                TypeString == "Dental.Utils.WorkTypes.Json.MaterialPropertyValuesCategory" ||
                TypeString == "Dental.Utils.Controls.AngleArrow" ||
                TypeString == "Dental.VisLib.Models.TeethMasterModel" ||
                TypeString == "Dental.Utils.Parameters.SingleRangeParameter" ||
                TypeString == "Dental.Utils.WorkTypes.Json.DentalNumericField" ||
                TypeString == "Dental.Utils.Models.ExternalProgramModel" ||
                TypeString == "Dental.Utils.ViewModels.WorktypeDefinitionParametersVM" ||
                TypeString == "Dental.Utils.LibraryReaders.ImplantSubtypeConfig" ||
                TypeString == "Dental.Utils.ViewModels.ContextedWorktype" ||
                TypeString == "Dental.VisLibPP.Application3D.ClippingPlane")
            {
                // These names get two entries only: INotifyPropertyChanged and IDisposable.
                // Dental.Utils.Core.Tooth and SceneInformation also appear above as element types
                // inside collection names, but those are different strings. The plain object gets
                // its entries from this branch, and a collection of it gets its entries from the
                // collection branch that names it. Generic names such as
                // ListParameter`1[System.String] and ObservableCollectionAdapter`1[...] appear
                // here too, each matching only with that exact argument.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.IID,Vtable = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.IDisposableMethods.IID,Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[Microsoft.UI.Xaml.UIElement]")
            {
                // This is an enumerator adapter over UIElement. The six reads cover IEnumerator
                // over UIElement, the three composition interfaces, DependencyObject and object,
                // in the same order as the first six entries below. IEnumerator<out T> is
                // covariant, UIElement derives from DependencyObject, and it implements the three
                // composition interfaces. An IEnumerator<UIElement> therefore also converts to an
                // enumerator of each of those element types, and each such type gets its own
                // entry.
                _ = IEnumerator_Microsoft_UI_Xaml_UIElement.Initialized;
                _ = IEnumerator_Microsoft_UI_Composition_IAnimationObject.Initialized;
                _ = IEnumerator_Microsoft_UI_Composition_IVisualElement.Initialized;
                _ = IEnumerator_Microsoft_UI_Composition_IVisualElement2.Initialized;
                _ = IEnumerator_Microsoft_UI_Xaml_DependencyObject.Initialized;
                _ = IEnumerator_object.Initialized;
                // Builds seven entries, the last being IDisposable. IEnumerator<T> extends
                // IDisposable, and every ToAbiEnumeratorAdapter branch in this method ends with
                // that entry. The FrameworkElement adapter near the end repeats this whole ladder
                // and adds FrameworkElement at the top.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<Microsoft.UI.Xaml.UIElement>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<Microsoft.UI.Xaml.UIElement>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IAnimationObject>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IAnimationObject>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement2>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement2>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.DependencyObject>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.DependencyObject>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.IDisposableMethods.IID,Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr}
                }.ToArray();
            }
            else if (TypeString == "Dental.VisLibPP.Renderers.RendererBase[]" ||
                TypeString == "Dental.VisLibPP.Renderers.Primitive.CorelessMeshRenderer[]" ||
                TypeString == "Dental.VisLibPP.Core.eDentalObject[]" ||
                TypeString == "Dental.Utils.Core.IO.LTSFile[]")
            {
                // Arrays of these four element types get the same four entries as the four-entry
                // List branch, with non-generic IList moved to the front. The array name is the
                // element name followed by [], for example Dental.Utils.Core.IO.LTSFile[]. The
                // List`1[...LTSFile] and ReadOnlyCollection`1[...LTSFile] forms of the same
                // element are separate lines in the earlier branch, so adding a new element type
                // for all three shapes means editing both branches.
                _ = IReadOnlyList_object.Initialized;
                _ = IEnumerable_object.Initialized;
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "Dental.Utils.Controls.DoubleNullStringConverter" ||
                TypeString == "Dental.Utils.Converters.ToothNumberToPaddingConverter" ||
                TypeString == "Dental.Utils.Controls.Marginizer" ||
                TypeString == "Dental.Utils.Controls.ResourceConverter" ||
                TypeString == "Dental.Utils.Controls.BrightnessColorConverter" ||
                TypeString == "Dental.Utils.Controls.DirectEnumEqualityConverter" ||
                TypeString == "Dental.Utils.Controls.DirectStringEqualityConverter" ||
                TypeString == "Dental.Utils.Controls.NullifyStringConverter" ||
                TypeString == "Dental.Utils.Controls.StringToColorConverter" ||
                TypeString == "Dental.Utils.Controls.PathDataValidator" ||
                TypeString == "Dental.Utils.Converters.ThemeConverter" ||
                TypeString == "Dental.Utils.Controls.BoolToFontWeightConverter" ||
                TypeString == "Dental.Utils.Controls.PointCollectionConverter" ||
                TypeString == "Dental.Utils.Controls.NonNullBoolConverter" ||
                TypeString == "Dental.Utils.Controls.ScaleConverter" ||
                TypeString == "Dental.Utils.Controls.InvertThemeConverter" ||
                TypeString == "Dental.Utils.Controls.PresetTypeToSliderFirstBrushConverter" ||
                TypeString == "Dental.Utils.Controls.SetVisibilityConverter" ||
                TypeString == "Dental.Utils.Converters.ToothNumberToBorderConverter" ||
                TypeString == "Dental.Utils.Controls.StateIconConverter" ||
                TypeString == "Dental.Utils.Controls.InvertBoolConverter" ||
                TypeString == "Dental.Utils.Controls.BoolToGridRowHeightConverter")
            {
                // These twenty-two names share a single IValueConverter entry, the XAML binding
                // converter interface. Names are grouped by the entry set they need, not by
                // namespace: both Dental.Utils.Controls and Dental.Utils.Converters appear here. A
                // converter type that is not listed falls through to null, whatever interfaces it
                // implements.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.Microsoft.UI.Xaml.Data.IValueConverterMethods.IID,Vtable = global::ABI.Microsoft.UI.Xaml.Data.IValueConverterMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Windows.Foundation.Point]" ||
                TypeString == "System.Collections.Generic.List`1[Windows.Foundation.Point]")
            {
                // List and ReadOnlyCollection of Windows.Foundation.Point get typed IList,
                // IReadOnlyList and IEnumerable entries over Point, alongside the object variants.
                // This is the layout used throughout this method for value-type elements such as
                // int, uint, Vector3, Vector4 and Matrix4x4. The five reads correspond one-to-one
                // with the five generic entries below.
                _ = IList_Windows_Foundation_Point.Initialized;
                _ = IReadOnlyList_Windows_Foundation_Point.Initialized;
                _ = IReadOnlyList_object.Initialized;
                _ = IEnumerable_Windows_Foundation_Point.Initialized;
                _ = IEnumerable_object.Initialized;
                // Builds seven entries. Point[] is not listed in any condition, so a Point array
                // returns null even though both list shapes and the Point enumerator adapter near
                // the end are handled. ObservableCollection<Point> is likewise absent and gets
                // null.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IListMethods<global::Windows.Foundation.Point>.IID,Vtable = global::ABI.System.Collections.Generic.IListMethods<global::Windows.Foundation.Point>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Windows.Foundation.Point>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Windows.Foundation.Point>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Windows.Foundation.Point>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Windows.Foundation.Point>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "System.Collections.Generic.Dictionary`2[Dental.CAD.Logic.PrSt.PrintStudioItem,System.Numerics.Matrix4x4]" ||
                TypeString == "System.Collections.Generic.HashSet`1[Dental.VisLibPP.Core.eDentalObject]" || 
                TypeString == "ABI.System.Collections.Generic.ConstantSplittableMap`2[Dental.CAD.Logic.PrSt.PrintStudioItem,System.Numerics.Matrix4x4]" ||
                TypeString == "System.Collections.Generic.HashSet`1[Dental.Utils.eToolObject]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyDictionary`2[Dental.CAD.Logic.PrSt.PrintStudioItem,System.Numerics.Matrix4x4]")
            {
                // Dictionary, HashSet, ReadOnlyDictionary and ConstantSplittableMap names get only
                // IEnumerable<object> and non-generic IEnumerable. There is no IList entry, which
                // fits the fact that neither Dictionary nor HashSet implements IList. There is
                // also no dictionary-interface entry, unlike the object-keyed ReadOnlyDictionary
                // and ConstantSplittableMap branches near the end. The single read covers the only
                // generic entry.
                _ = IEnumerable_object.Initialized;
                // Builds two entries. Enumeration is the only collection interface these names get
                // from this lookup. A native caller asking for a list or map interface on such an
                // object will not find one here.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "Dental.Utils.Controls.AsyncIconButtonControl" ||
                TypeString == "Dental.Utils.Controls.BreadcrumbButton" ||
                TypeString == "Dental.Utils.Controls.IconButton")
            {
                // These three button-like controls get seven entries: the six control entries of
                // the twelve-name branch plus IContentControlOverrides. TileRadioButtonControl,
                // further down, gets these seven plus IToggleButtonOverrides.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.Microsoft.UI.Xaml.IUIElementOverridesMethods.IID,Vtable = global::ABI.Microsoft.UI.Xaml.IUIElementOverridesMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.Microsoft.UI.Composition.IAnimationObjectMethods.IID,Vtable = global::ABI.Microsoft.UI.Composition.IAnimationObjectMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.Microsoft.UI.Composition.IVisualElementMethods.IID,Vtable = global::ABI.Microsoft.UI.Composition.IVisualElementMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.Microsoft.UI.Composition.IVisualElement2Methods.IID,Vtable = global::ABI.Microsoft.UI.Composition.IVisualElement2Methods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.Microsoft.UI.Xaml.IFrameworkElementOverridesMethods.IID,Vtable = global::ABI.Microsoft.UI.Xaml.IFrameworkElementOverridesMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.Microsoft.UI.Xaml.Controls.IControlOverridesMethods.IID,Vtable = global::ABI.Microsoft.UI.Xaml.Controls.IControlOverridesMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.Microsoft.UI.Xaml.Controls.IContentControlOverridesMethods.IID,Vtable = global::ABI.Microsoft.UI.Xaml.Controls.IContentControlOverridesMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[System.Object]")
            {
                // This is the enumerator adapter over object: IEnumerator<object> plus
                // IDisposable. The IEnumerator_object read here is also made by most other
                // enumerator-adapter branches. Whichever branch runs first triggers the class's
                // static initialization, and every later read finds it already done.
                _ = IEnumerator_object.Initialized;
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.IDisposableMethods.IID,Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr}
                }.ToArray();
            }
            else if (TypeString == "System.Collections.ObjectModel.ObservableCollection`1[System.Collections.Generic.KeyValuePair`2[System.Int32,System.String]]")
            {
                // ObservableCollection<KeyValuePair<int, string>> needs an extra read of
                // KeyValuePair_int_string, a helper for the pair type itself, before the list,
                // read-only list and sequence helpers over that pair. The same three-part layout
                // appears in the ReadOnlyCollection form and in the pair enumerator adapter
                // further down, each reading KeyValuePair_int_string first. The matched string
                // nests the pair as KeyValuePair`2[System.Int32,System.String] inside
                // ObservableCollection`1[...].
                _ = KeyValuePair_int_string.Initialized;
                _ = IList_System_Collections_Generic_KeyValuePair_int__string_.Initialized;
                _ = IReadOnlyList_System_Collections_Generic_KeyValuePair_int__string_.Initialized;
                _ = IReadOnlyList_object.Initialized;
                _ = IEnumerable_System_Collections_Generic_KeyValuePair_int__string_.Initialized;
                _ = IEnumerable_object.Initialized;
                // Builds nine entries: typed IList, IReadOnlyList and IEnumerable over
                // KeyValuePair<int, string>, the IReadOnlyList and IEnumerable object variants,
                // non-generic IList and IEnumerable, and finally the INotifyCollectionChanged and
                // INotifyPropertyChanged pair that ObservableCollection adds.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IListMethods<global::System.Collections.Generic.KeyValuePair<int, string>>.IID,Vtable = global::ABI.System.Collections.Generic.IListMethods<global::System.Collections.Generic.KeyValuePair<int, string>>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.KeyValuePair<int, string>>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.KeyValuePair<int, string>>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.KeyValuePair<int, string>>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.KeyValuePair<int, string>>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Specialized.INotifyCollectionChangedMethods.IID,Vtable = global::ABI.System.Collections.Specialized.INotifyCollectionChangedMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.IID,Vtable = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "System.Collections.Generic.List`1[System.String]" || TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[System.String]")
            {
                // List<string> and ReadOnlyCollection<string> get twelve reads, the same count as
                // the ObservableCollection<string> and string[] branches; only the two
                // TrackerDefinition collection branches read more. string implements
                // IEnumerable<char> and non-generic IEnumerable, and IReadOnlyList<out T> and
                // IEnumerable<out T> are covariant. A list of strings therefore also converts to
                // read-only lists and sequences of IEnumerable<char> and of IEnumerable, which
                // appear as element types in the entries below.
                _ = IList_string.Initialized;
                _ = IReadOnlyList_string.Initialized;
                // IEnumerable_char is read because IEnumerable<char> appears as an element type
                // inside two entries below. The array itself has no entry of type
                // IEnumerableMethods<char>; this read serves the nested type only.
                _ = IEnumerable_char.Initialized;
                _ = IReadOnlyList_System_Collections_Generic_IEnumerable_char_.Initialized;
                _ = IEnumerable_object.Initialized;
                // For each element type E used in the entries, both an IReadOnlyList helper and an
                // IEnumerable helper over E are read. This holds for E as string,
                // IEnumerable<char>, IEnumerable<object>, non-generic IEnumerable and object. The
                // same pattern holds for the other two twelve-read branches, which must stay in
                // step with this one if an element type is added.
                _ = IReadOnlyList_System_Collections_Generic_IEnumerable_object_.Initialized;
                _ = IReadOnlyList_System_Collections_IEnumerable.Initialized;
                _ = IReadOnlyList_object.Initialized;
                _ = IEnumerable_string.Initialized;
                _ = IEnumerable_System_Collections_Generic_IEnumerable_char_.Initialized;
                _ = IEnumerable_System_Collections_Generic_IEnumerable_object_.Initialized;
                _ = IEnumerable_System_Collections_IEnumerable.Initialized;
                // Builds thirteen entries: IList<string>, five IReadOnlyList entries and five
                // IEnumerable entries over the element types string, IEnumerable<char>,
                // IEnumerable<object>, IEnumerable and object, then non-generic IList and
                // IEnumerable. ObservableCollection<string> reuses these thirteen and adds the
                // notification pair; string[] reuses them with IList moved first.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IListMethods<string>.IID,Vtable = global::ABI.System.Collections.Generic.IListMethods<string>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<string>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<string>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.IEnumerable<char>>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.IEnumerable<char>>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.IEnumerable<object>>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.IEnumerable<object>>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.IEnumerable>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.IEnumerable>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<string>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<string>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IEnumerable<char>>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IEnumerable<char>>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IEnumerable<object>>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IEnumerable<object>>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.IEnumerable>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.IEnumerable>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[Microsoft.UI.Composition.IVisualElement2]")
            {
                // This is the enumerator adapter over IVisualElement2: one typed IEnumerator entry
                // plus IDisposable, with no object entry. The adapters over value types,
                // DeviceWatcher and DependencyObject add an IEnumerator<object> entry, but this
                // one does not. The IVisualElement and IAnimationObject adapters further down use
                // the same two-entry layout.
                _ = IEnumerator_Microsoft_UI_Composition_IVisualElement2.Initialized;
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement2>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement2>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.IDisposableMethods.IID,Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr}
                }.ToArray();
            }
            else if (TypeString == "System.Collections.ObjectModel.ObservableCollection`1[OxyPlot.Controls.TrackerDefinition]")
            {
                // ObservableCollection of TrackerDefinition gets fourteen reads: seven
                // IReadOnlyList helpers followed by seven IEnumerable helpers, over
                // IAnimationObject, IVisualElement, IVisualElement2, FrameworkElement, UIElement,
                // DependencyObject and object. They run in the same order as the first fourteen
                // entries below. These are the most reads of any branch in this method.
                _ = IReadOnlyList_Microsoft_UI_Composition_IAnimationObject.Initialized;
                _ = IReadOnlyList_Microsoft_UI_Composition_IVisualElement.Initialized;
                _ = IReadOnlyList_Microsoft_UI_Composition_IVisualElement2.Initialized;
                _ = IReadOnlyList_Microsoft_UI_Xaml_FrameworkElement.Initialized;
                _ = IReadOnlyList_Microsoft_UI_Xaml_UIElement.Initialized;
                _ = IReadOnlyList_Microsoft_UI_Xaml_DependencyObject.Initialized;
                _ = IReadOnlyList_object.Initialized;
                // The IEnumerable reads restart the element list at IAnimationObject and walk it
                // in the same order as the IReadOnlyList reads above. Each element type therefore
                // has exactly one read of each kind. Adding an element type means adding two reads
                // and two entries to keep the pattern intact.
                _ = IEnumerable_Microsoft_UI_Composition_IAnimationObject.Initialized;
                _ = IEnumerable_Microsoft_UI_Composition_IVisualElement.Initialized;
                _ = IEnumerable_Microsoft_UI_Composition_IVisualElement2.Initialized;
                _ = IEnumerable_Microsoft_UI_Xaml_FrameworkElement.Initialized;
                _ = IEnumerable_Microsoft_UI_Xaml_UIElement.Initialized;
                _ = IEnumerable_Microsoft_UI_Xaml_DependencyObject.Initialized;
                _ = IEnumerable_object.Initialized;
                // Builds eighteen entries, the largest array in this method: fourteen typed
                // entries, non-generic IList and IEnumerable, and INotifyCollectionChanged and
                // INotifyPropertyChanged. None of the element types gets a typed IList<T> entry,
                // only read-only lists and sequences. The ReadOnlyCollection and Collection forms
                // below share the first sixteen.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Composition.IAnimationObject>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Composition.IAnimationObject>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Composition.IVisualElement>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Composition.IVisualElement>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Composition.IVisualElement2>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Composition.IVisualElement2>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.FrameworkElement>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.FrameworkElement>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.UIElement>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.UIElement>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.DependencyObject>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.DependencyObject>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Composition.IAnimationObject>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Composition.IAnimationObject>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Composition.IVisualElement>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Composition.IVisualElement>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Composition.IVisualElement2>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Composition.IVisualElement2>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.FrameworkElement>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.FrameworkElement>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.UIElement>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.UIElement>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.DependencyObject>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.DependencyObject>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Specialized.INotifyCollectionChangedMethods.IID,Vtable = global::ABI.System.Collections.Specialized.INotifyCollectionChangedMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.IID,Vtable = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[OxyPlot.Controls.TrackerDefinition]" ||
                TypeString == "System.Collections.ObjectModel.Collection`1[OxyPlot.Controls.TrackerDefinition]")
            {
                // ReadOnlyCollection and Collection of TrackerDefinition get the same fourteen
                // reads, in the same order, as the ObservableCollection form above. Collection`1
                // names appear only in this, the DataGridColumn and the Style branches.
                _ = IReadOnlyList_Microsoft_UI_Composition_IAnimationObject.Initialized;
                _ = IReadOnlyList_Microsoft_UI_Composition_IVisualElement.Initialized;
                _ = IReadOnlyList_Microsoft_UI_Composition_IVisualElement2.Initialized;
                _ = IReadOnlyList_Microsoft_UI_Xaml_FrameworkElement.Initialized;
                _ = IReadOnlyList_Microsoft_UI_Xaml_UIElement.Initialized;
                _ = IReadOnlyList_Microsoft_UI_Xaml_DependencyObject.Initialized;
                _ = IReadOnlyList_object.Initialized;
                _ = IEnumerable_Microsoft_UI_Composition_IAnimationObject.Initialized;
                _ = IEnumerable_Microsoft_UI_Composition_IVisualElement.Initialized;
                _ = IEnumerable_Microsoft_UI_Composition_IVisualElement2.Initialized;
                _ = IEnumerable_Microsoft_UI_Xaml_FrameworkElement.Initialized;
                _ = IEnumerable_Microsoft_UI_Xaml_UIElement.Initialized;
                _ = IEnumerable_Microsoft_UI_Xaml_DependencyObject.Initialized;
                _ = IEnumerable_object.Initialized;
                // Builds sixteen entries: the ObservableCollection TrackerDefinition set minus its
                // two notification entries. Collection<T> and ReadOnlyCollection<T> do not
                // implement INotifyCollectionChanged, and neither notification entry is listed for
                // them.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Composition.IAnimationObject>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Composition.IAnimationObject>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Composition.IVisualElement>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Composition.IVisualElement>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Composition.IVisualElement2>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Composition.IVisualElement2>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.FrameworkElement>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.FrameworkElement>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.UIElement>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.UIElement>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.DependencyObject>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.DependencyObject>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Composition.IAnimationObject>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Composition.IAnimationObject>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Composition.IVisualElement>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Composition.IVisualElement>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Composition.IVisualElement2>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Composition.IVisualElement2>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.FrameworkElement>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.FrameworkElement>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.UIElement>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.UIElement>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.DependencyObject>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.DependencyObject>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[System.Collections.Generic.KeyValuePair`2[System.Int32,System.String]]")
            {
                // ReadOnlyCollection<KeyValuePair<int, string>> makes the same six reads as the
                // ObservableCollection form above, starting with the pair helper
                // KeyValuePair_int_string.
                _ = KeyValuePair_int_string.Initialized;
                _ = IList_System_Collections_Generic_KeyValuePair_int__string_.Initialized;
                _ = IReadOnlyList_System_Collections_Generic_KeyValuePair_int__string_.Initialized;
                _ = IReadOnlyList_object.Initialized;
                _ = IEnumerable_System_Collections_Generic_KeyValuePair_int__string_.Initialized;
                _ = IEnumerable_object.Initialized;
                // Builds seven entries: the ObservableCollection pair set without the notification
                // pair. No List`1 of this pair type is listed, so a List<KeyValuePair<int,
                // string>> returns null.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IListMethods<global::System.Collections.Generic.KeyValuePair<int, string>>.IID,Vtable = global::ABI.System.Collections.Generic.IListMethods<global::System.Collections.Generic.KeyValuePair<int, string>>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.KeyValuePair<int, string>>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.KeyValuePair<int, string>>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.KeyValuePair<int, string>>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.KeyValuePair<int, string>>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "System.Collections.ObjectModel.ObservableCollection`1[System.UInt32]")
            {
                // ObservableCollection<uint> makes five reads over uint and object, in the same
                // layout as the other value-type element branches: IList, IReadOnlyList and
                // IEnumerable over uint, then IReadOnlyList and IEnumerable over object.
                _ = IList_uint.Initialized;
                _ = IReadOnlyList_uint.Initialized;
                _ = IReadOnlyList_object.Initialized;
                _ = IEnumerable_uint.Initialized;
                _ = IEnumerable_object.Initialized;
                // Builds nine entries: seven list and sequence entries plus the notification pair.
                // The List and ReadOnlyCollection forms of uint are in a later branch with only
                // the first seven, and uint[] and the uint enumerator adapter each have their own
                // branches.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IListMethods<uint>.IID,Vtable = global::ABI.System.Collections.Generic.IListMethods<uint>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<uint>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<uint>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<uint>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<uint>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Specialized.INotifyCollectionChangedMethods.IID,Vtable = global::ABI.System.Collections.Specialized.INotifyCollectionChangedMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.IID,Vtable = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "System.Collections.Generic.HashSet`1[System.Int32]")
            {
                // HashSet<int> gets IEnumerable<int> and IEnumerable<object> reads only.
                // HashSet<T> does not implement IList or IReadOnlyList, and no list entry is built
                // below.
                _ = IEnumerable_int.Initialized;
                _ = IEnumerable_object.Initialized;
                // Builds three entries. HashSet<eDentalObject> and HashSet<eToolObject> are in the
                // two-entry dictionary and set branch above instead, so they get no IEnumerable
                // entry typed by their own element.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<int>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<int>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "Dental.Utils.Parameters.IValueParameter[]")
            {
                // IValueParameter[] gets four reads, INotifyPropertyChanged and IDisposable for
                // both IReadOnlyList and IEnumerable, with no object reads. PrintStudioItem[] and
                // SingleRangeParameter[], further down, also read the object helpers.
                _ = IReadOnlyList_System_ComponentModel_INotifyPropertyChanged.Initialized;
                _ = IReadOnlyList_System_IDisposable.Initialized;
                _ = IEnumerable_System_ComponentModel_INotifyPropertyChanged.Initialized;
                _ = IEnumerable_System_IDisposable.Initialized;
                // Builds six entries: non-generic IList first, as in every array branch of this
                // method, then the four typed entries, then non-generic IEnumerable. There is no
                // IReadOnlyList<object> or IEnumerable<object> entry here.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.ComponentModel.INotifyPropertyChanged>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.ComponentModel.INotifyPropertyChanged>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.IDisposable>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.IDisposable>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.ComponentModel.INotifyPropertyChanged>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.ComponentModel.INotifyPropertyChanged>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.IDisposable>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.IDisposable>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "System.Collections.Specialized.SingleItemReadOnlyList" || TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.Utils.Portal.ILPLPackage]" || TypeString == "System.Collections.Specialized.ReadOnlyList")
            {
                // These three names get only non-generic IList and IEnumerable.
                // SingleItemReadOnlyList and ReadOnlyList are written without a backtick arity, so
                // they are matched as non-generic type names. No helper reads occur because no
                // generic entry is built. ReadOnlyCollection`1[Dental.Utils.Portal.ILPLPackage]
                // shares this set.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "System.Collections.ObjectModel.ObservableCollection`1[System.String]")
            {
                // ObservableCollection<string> makes the same twelve reads as the List<string>
                // branch, in the same order. The three string-element branches must be edited
                // together if their entry set changes.
                _ = IList_string.Initialized;
                _ = IReadOnlyList_string.Initialized;
                _ = IEnumerable_char.Initialized;
                _ = IReadOnlyList_System_Collections_Generic_IEnumerable_char_.Initialized;
                _ = IEnumerable_object.Initialized;
                _ = IReadOnlyList_System_Collections_Generic_IEnumerable_object_.Initialized;
                _ = IReadOnlyList_System_Collections_IEnumerable.Initialized;
                _ = IReadOnlyList_object.Initialized;
                _ = IEnumerable_string.Initialized;
                _ = IEnumerable_System_Collections_Generic_IEnumerable_char_.Initialized;
                _ = IEnumerable_System_Collections_Generic_IEnumerable_object_.Initialized;
                _ = IEnumerable_System_Collections_IEnumerable.Initialized;
                // Builds fifteen entries: the thirteen of the List<string> branch followed by
                // INotifyCollectionChanged and INotifyPropertyChanged.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IListMethods<string>.IID,Vtable = global::ABI.System.Collections.Generic.IListMethods<string>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<string>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<string>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.IEnumerable<char>>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.IEnumerable<char>>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.IEnumerable<object>>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.IEnumerable<object>>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.IEnumerable>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.IEnumerable>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<string>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<string>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IEnumerable<char>>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IEnumerable<char>>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IEnumerable<object>>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IEnumerable<object>>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.IEnumerable>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.IEnumerable>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Specialized.INotifyCollectionChangedMethods.IID,Vtable = global::ABI.System.Collections.Specialized.INotifyCollectionChangedMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.IID,Vtable = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "System.Collections.Generic.List`1[Windows.Devices.Enumeration.DeviceWatcher]" || TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Windows.Devices.Enumeration.DeviceWatcher]")
            {
                // List and ReadOnlyCollection of Windows.Devices.Enumeration.DeviceWatcher get
                // typed list, read-only list and sequence entries over DeviceWatcher, plus the
                // object variants. This follows the value-type layout rather than the object-only
                // set used for most reference element types above.
                _ = IList_Windows_Devices_Enumeration_DeviceWatcher.Initialized;
                _ = IReadOnlyList_Windows_Devices_Enumeration_DeviceWatcher.Initialized;
                _ = IReadOnlyList_object.Initialized;
                _ = IEnumerable_Windows_Devices_Enumeration_DeviceWatcher.Initialized;
                _ = IEnumerable_object.Initialized;
                // Builds seven entries. The enumerator adapter over DeviceWatcher is handled in
                // its own branch further down, and no array or ObservableCollection of
                // DeviceWatcher is listed.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IListMethods<global::Windows.Devices.Enumeration.DeviceWatcher>.IID,Vtable = global::ABI.System.Collections.Generic.IListMethods<global::Windows.Devices.Enumeration.DeviceWatcher>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Windows.Devices.Enumeration.DeviceWatcher>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Windows.Devices.Enumeration.DeviceWatcher>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Windows.Devices.Enumeration.DeviceWatcher>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Windows.Devices.Enumeration.DeviceWatcher>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "System.Collections.Generic.List`1[System.Numerics.Vector4]" || TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[System.Numerics.Vector4]")
            {
                // List and ReadOnlyCollection of System.Numerics.Vector4 make five reads: IList,
                // IReadOnlyList and IEnumerable over Vector4, then IReadOnlyList and IEnumerable
                // over object.
                _ = IList_System_Numerics_Vector4.Initialized;
                _ = IReadOnlyList_System_Numerics_Vector4.Initialized;
                _ = IReadOnlyList_object.Initialized;
                _ = IEnumerable_System_Numerics_Vector4.Initialized;
                _ = IEnumerable_object.Initialized;
                // Builds seven entries. Vector4[] has its own branch below with the same seven
                // entries and IList moved first, and the Vector4 enumerator adapter is near the
                // end.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IListMethods<global::System.Numerics.Vector4>.IID,Vtable = global::ABI.System.Collections.Generic.IListMethods<global::System.Numerics.Vector4>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Numerics.Vector4>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Numerics.Vector4>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Numerics.Vector4>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Numerics.Vector4>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "System.Collections.Generic.List`1[System.Int32]" || TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[System.Int32]")
            {
                // List<int> and ReadOnlyCollection<int>. Trace: typeof(List<int>).ToString() gives
                // System.Collections.Generic.List`1[System.Int32]. That string fails every earlier
                // comparison and matches the first string of this condition, so these five reads
                // run.
                _ = IList_int.Initialized;
                _ = IReadOnlyList_int.Initialized;
                _ = IReadOnlyList_object.Initialized;
                _ = IEnumerable_int.Initialized;
                _ = IEnumerable_object.Initialized;
                // Builds seven entries. ObservableCollection<int> has its own branch that adds the
                // notification pair, and int[] moves IList to the front.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IListMethods<int>.IID,Vtable = global::ABI.System.Collections.Generic.IListMethods<int>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<int>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<int>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<int>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<int>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "Dental.Utils.Controls.HeaderRowComboBox")
            {
                // HeaderRowComboBox alone gets nine entries: the six control entries plus
                // items-control overrides, item container mapping and combo-box overrides. A
                // different combo-box subclass would need its own name in this condition or
                // another branch.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.Microsoft.UI.Xaml.IUIElementOverridesMethods.IID,Vtable = global::ABI.Microsoft.UI.Xaml.IUIElementOverridesMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.Microsoft.UI.Composition.IAnimationObjectMethods.IID,Vtable = global::ABI.Microsoft.UI.Composition.IAnimationObjectMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.Microsoft.UI.Composition.IVisualElementMethods.IID,Vtable = global::ABI.Microsoft.UI.Composition.IVisualElementMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.Microsoft.UI.Composition.IVisualElement2Methods.IID,Vtable = global::ABI.Microsoft.UI.Composition.IVisualElement2Methods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.Microsoft.UI.Xaml.IFrameworkElementOverridesMethods.IID,Vtable = global::ABI.Microsoft.UI.Xaml.IFrameworkElementOverridesMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.Microsoft.UI.Xaml.Controls.IControlOverridesMethods.IID,Vtable = global::ABI.Microsoft.UI.Xaml.Controls.IControlOverridesMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.Microsoft.UI.Xaml.Controls.IItemsControlOverridesMethods.IID,Vtable = global::ABI.Microsoft.UI.Xaml.Controls.IItemsControlOverridesMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.Microsoft.UI.Xaml.Controls.IItemContainerMappingMethods.IID,Vtable = global::ABI.Microsoft.UI.Xaml.Controls.IItemContainerMappingMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.Microsoft.UI.Xaml.Controls.IComboBoxOverridesMethods.IID,Vtable = global::ABI.Microsoft.UI.Xaml.Controls.IComboBoxOverridesMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "Dental.CAD.Logic.PrSt.PrintStudioItem[]" ||
                TypeString == "Dental.Utils.Parameters.SingleRangeParameter[]")
            {
                // PrintStudioItem[] and SingleRangeParameter[] make the same six reads as the
                // eight-entry ReadOnlyCollection branch, which also lists ReadOnlyCollection forms
                // of these two element types.
                _ = IReadOnlyList_System_ComponentModel_INotifyPropertyChanged.Initialized;
                _ = IReadOnlyList_System_IDisposable.Initialized;
                _ = IReadOnlyList_object.Initialized;
                _ = IEnumerable_System_ComponentModel_INotifyPropertyChanged.Initialized;
                _ = IEnumerable_System_IDisposable.Initialized;
                _ = IEnumerable_object.Initialized;
                // Builds eight entries, the same set as that ReadOnlyCollection branch, with
                // non-generic IList moved from seventh place to first.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.ComponentModel.INotifyPropertyChanged>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.ComponentModel.INotifyPropertyChanged>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.IDisposable>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.IDisposable>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.ComponentModel.INotifyPropertyChanged>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.ComponentModel.INotifyPropertyChanged>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.IDisposable>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.IDisposable>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "System.Numerics.Matrix4x4[]")
            {
                // Matrix4x4[] reads typed helpers for Matrix4x4 and the object helpers.
                _ = IList_System_Numerics_Matrix4x4.Initialized;
                _ = IReadOnlyList_System_Numerics_Matrix4x4.Initialized;
                _ = IReadOnlyList_object.Initialized;
                _ = IEnumerable_System_Numerics_Matrix4x4.Initialized;
                _ = IEnumerable_object.Initialized;
                // Builds seven entries with IList first. List and ReadOnlyCollection of Matrix4x4
                // are in a separate branch below with IList after the generic entries, and the
                // Matrix4x4 enumerator adapter has its own branch.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IListMethods<global::System.Numerics.Matrix4x4>.IID,Vtable = global::ABI.System.Collections.Generic.IListMethods<global::System.Numerics.Matrix4x4>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Numerics.Matrix4x4>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Numerics.Matrix4x4>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Numerics.Matrix4x4>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Numerics.Matrix4x4>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.Utils.Portal.ILPLPackage]")
            {
                // ObservableCollection<ILPLPackage> gets non-generic IList and IEnumerable plus
                // the notification pair, with no helper reads and no generic entries. Its
                // ReadOnlyCollection form, in the three-name branch above, gets the same two
                // collection entries without notifications.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Specialized.INotifyCollectionChangedMethods.IID,Vtable = global::ABI.System.Collections.Specialized.INotifyCollectionChangedMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.IID,Vtable = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "System.Collections.Generic.KeyValuePair`2[System.Object,System.Object]")
            {
                // This branch handles the KeyValuePair<object, object> value itself, not a
                // collection of pairs. It makes one read and builds one KeyValuePair entry.
                _ = KeyValuePair_object_object.Initialized;
                // Builds one entry. The same helper read appears in the object-pair enumerator
                // adapter, ConstantSplittableMap and ReadOnlyDictionary branches below. Whichever
                // runs first triggers its static initialization, and later reads find it done.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.KeyValuePairMethods<object, object>.IID,Vtable = global::ABI.System.Collections.Generic.KeyValuePairMethods<object, object>.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.CAD.Logic.PrSt.IPrintStudioChecked]" ||
                TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.Utils.Parameters.IValueParameter]" || 
                TypeString == "System.Collections.Generic.List`1[Dental.Utils.Parameters.IValueParameter]")
            {
                // Collections of IPrintStudioChecked and IValueParameter make four reads, for
                // INotifyPropertyChanged and IDisposable in read-only list and sequence form, and
                // no object reads.
                _ = IReadOnlyList_System_ComponentModel_INotifyPropertyChanged.Initialized;
                _ = IReadOnlyList_System_IDisposable.Initialized;
                _ = IEnumerable_System_ComponentModel_INotifyPropertyChanged.Initialized;
                _ = IEnumerable_System_IDisposable.Initialized;
                // Builds six entries: four typed entries followed by non-generic IList and
                // IEnumerable. The ObservableCollection forms of these element types are in a
                // later branch that adds the notification pair.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.ComponentModel.INotifyPropertyChanged>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.ComponentModel.INotifyPropertyChanged>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.IDisposable>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.IDisposable>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.ComponentModel.INotifyPropertyChanged>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.ComponentModel.INotifyPropertyChanged>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.IDisposable>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.IDisposable>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Dental.VisLib.Core.HandleEx]")
            {
                // ReadOnlyCollection<HandleEx> reads the IDisposable and object helpers, with no
                // INotifyPropertyChanged helper.
                _ = IReadOnlyList_System_IDisposable.Initialized;
                _ = IReadOnlyList_object.Initialized;
                _ = IEnumerable_System_IDisposable.Initialized;
                _ = IEnumerable_object.Initialized;
                // Builds six entries. HandleEx[] and ImmutableList<HandleEx>, in a later branch,
                // get the same set with non-generic IList moved first.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.IDisposable>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.IDisposable>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.IDisposable>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.IDisposable>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "System.String[]")
            {
                // string[] makes the twelve reads of the List<string> branch, in the same order.
                _ = IList_string.Initialized;
                _ = IReadOnlyList_string.Initialized;
                _ = IEnumerable_char.Initialized;
                _ = IReadOnlyList_System_Collections_Generic_IEnumerable_char_.Initialized;
                _ = IEnumerable_object.Initialized;
                _ = IReadOnlyList_System_Collections_Generic_IEnumerable_object_.Initialized;
                _ = IReadOnlyList_System_Collections_IEnumerable.Initialized;
                _ = IReadOnlyList_object.Initialized;
                _ = IEnumerable_string.Initialized;
                _ = IEnumerable_System_Collections_Generic_IEnumerable_char_.Initialized;
                _ = IEnumerable_System_Collections_Generic_IEnumerable_object_.Initialized;
                _ = IEnumerable_System_Collections_IEnumerable.Initialized;
                // Builds thirteen entries, the List<string> set with non-generic IList moved to
                // the front.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IListMethods<string>.IID,Vtable = global::ABI.System.Collections.Generic.IListMethods<string>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<string>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<string>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.IEnumerable<char>>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.IEnumerable<char>>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.IEnumerable<object>>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.IEnumerable<object>>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.IEnumerable>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.IEnumerable>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<string>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<string>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IEnumerable<char>>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IEnumerable<char>>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IEnumerable<object>>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IEnumerable<object>>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.IEnumerable>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.IEnumerable>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[System.UInt32]")
            {
                // This is the enumerator adapter over uint. It reads the typed uint enumerator
                // helper and the object enumerator helper.
                _ = IEnumerator_uint.Initialized;
                _ = IEnumerator_object.Initialized;
                // Builds three entries: IEnumerator<uint>, IEnumerator<object> and IDisposable.
                // The int, float, byte, Point, Vector3, Vector4 and Matrix4x4 adapters use the
                // same three-entry layout.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<uint>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<uint>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.IDisposableMethods.IID,Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr}
                }.ToArray();
            }
            else if (TypeString == "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[System.Collections.Generic.KeyValuePair`2[System.Object,System.Object]]")
            {
                // This is the enumerator adapter over KeyValuePair<object, object>. It reads the
                // pair's own helper, the enumerator-of-pairs helper and the object enumerator
                // helper, in that order.
                _ = KeyValuePair_object_object.Initialized;
                _ = IEnumerator_System_Collections_Generic_KeyValuePair_object__object_.Initialized;
                _ = IEnumerator_object.Initialized;
                // Builds three entries. The matched name nests generics twice,
                // ToAbiEnumeratorAdapter`1 around KeyValuePair`2[System.Object,System.Object], and
                // so it closes with two brackets.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.KeyValuePair<object, object>>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.KeyValuePair<object, object>>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.IDisposableMethods.IID,Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr}
                }.ToArray();
            }
            else if (TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[CommunityToolkit.WinUI.UI.Controls.DataGridColumn]" || 
                TypeString == "System.Collections.ObjectModel.Collection`1[CommunityToolkit.WinUI.UI.Controls.DataGridColumn]")
            {
                // ReadOnlyCollection and Collection of DataGridColumn read only the
                // DependencyObject and object helpers. DataGridColumn itself gets no typed entry,
                // so its element types in the entries below stop at DependencyObject.
                _ = IReadOnlyList_Microsoft_UI_Xaml_DependencyObject.Initialized;
                _ = IReadOnlyList_object.Initialized;
                _ = IEnumerable_Microsoft_UI_Xaml_DependencyObject.Initialized;
                _ = IEnumerable_object.Initialized;
                // Builds six entries. The ObservableCollection<DataGridColumn> branch near the end
                // has the same six plus the notification pair.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.DependencyObject>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.DependencyObject>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.DependencyObject>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.DependencyObject>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[System.Numerics.Vector3]")
            {
                // This is the enumerator adapter over Vector3, with typed and object enumerator
                // reads.
                _ = IEnumerator_System_Numerics_Vector3.Initialized;
                _ = IEnumerator_object.Initialized;
                // Builds three entries in the same layout as the uint adapter.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Numerics.Vector3>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Numerics.Vector3>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.IDisposableMethods.IID,Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr}
                }.ToArray();
            }
            else if (TypeString == "System.Numerics.Vector4[]")
            {
                // Vector4[] makes the same five reads as the List and ReadOnlyCollection Vector4
                // branch.
                _ = IList_System_Numerics_Vector4.Initialized;
                _ = IReadOnlyList_System_Numerics_Vector4.Initialized;
                _ = IReadOnlyList_object.Initialized;
                _ = IEnumerable_System_Numerics_Vector4.Initialized;
                _ = IEnumerable_object.Initialized;
                // Builds seven entries, that branch's set with non-generic IList moved to the
                // front.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IListMethods<global::System.Numerics.Vector4>.IID,Vtable = global::ABI.System.Collections.Generic.IListMethods<global::System.Numerics.Vector4>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Numerics.Vector4>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Numerics.Vector4>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Numerics.Vector4>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Numerics.Vector4>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[Microsoft.UI.Xaml.DependencyObject]")
            {
                // This is the enumerator adapter over DependencyObject, with typed and object
                // enumerator reads.
                _ = IEnumerator_Microsoft_UI_Xaml_DependencyObject.Initialized;
                _ = IEnumerator_object.Initialized;
                // Builds three entries. The DependencyObject enumerator entry also appears within
                // the UIElement, FrameworkElement and Style adapter sets, each of which reads the
                // same helper.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.DependencyObject>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.DependencyObject>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.IDisposableMethods.IID,Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr}
                }.ToArray();
            }
            else if (TypeString == "Dental.Utils.Controls.ComboBoxItemTemplateSelector" ||
                TypeString == "Dental.Utils.Controls.TypeTemplateSelector")
            {
                // These two template-selector names get IDataTemplateSelectorOverrides and
                // IElementFactory entries. There are no reads because neither entry is generic.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.Microsoft.UI.Xaml.Controls.IDataTemplateSelectorOverridesMethods.IID,Vtable = global::ABI.Microsoft.UI.Xaml.Controls.IDataTemplateSelectorOverridesMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.Microsoft.UI.Xaml.IElementFactoryMethods.IID,Vtable = global::ABI.Microsoft.UI.Xaml.IElementFactoryMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.CAD.Logic.PrSt.IPrintStudioChecked]" ||
                TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Dental.Utils.Parameters.IValueParameter]")
            {
                // The ObservableCollection forms of IPrintStudioChecked and IValueParameter make
                // the four reads of the ReadOnlyCollection branch for the same element types.
                _ = IReadOnlyList_System_ComponentModel_INotifyPropertyChanged.Initialized;
                _ = IReadOnlyList_System_IDisposable.Initialized;
                _ = IEnumerable_System_ComponentModel_INotifyPropertyChanged.Initialized;
                _ = IEnumerable_System_IDisposable.Initialized;
                // Builds eight entries: that branch's six plus INotifyCollectionChanged and
                // INotifyPropertyChanged.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.ComponentModel.INotifyPropertyChanged>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.ComponentModel.INotifyPropertyChanged>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.IDisposable>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.IDisposable>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.ComponentModel.INotifyPropertyChanged>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.ComponentModel.INotifyPropertyChanged>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.IDisposable>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.IDisposable>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Specialized.INotifyCollectionChangedMethods.IID,Vtable = global::ABI.System.Collections.Specialized.INotifyCollectionChangedMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.IID,Vtable = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[System.UInt32]" ||
                TypeString == "System.Collections.Generic.List`1[System.UInt32]")
            {
                // ReadOnlyCollection and List of uint make the same five reads as
                // ObservableCollection<uint>.
                _ = IList_uint.Initialized;
                _ = IReadOnlyList_uint.Initialized;
                _ = IReadOnlyList_object.Initialized;
                _ = IEnumerable_uint.Initialized;
                _ = IEnumerable_object.Initialized;
                // Builds seven entries, the ObservableCollection<uint> set without notifications.
                // uint[] below has the same seven with IList first.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IListMethods<uint>.IID,Vtable = global::ABI.System.Collections.Generic.IListMethods<uint>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<uint>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<uint>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<uint>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<uint>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "ABI.System.Collections.Generic.ConstantSplittableMap`2[System.Object,System.Object]")
            {
                // ConstantSplittableMap<object, object> reads helpers for the read-only
                // dictionary, the pair type, the sequence of pairs and the sequence of objects.
                _ = IReadOnlyDictionary_object_object.Initialized;
                _ = KeyValuePair_object_object.Initialized;
                _ = IEnumerable_System_Collections_Generic_KeyValuePair_object__object_.Initialized;
                _ = IEnumerable_object.Initialized;
                // Builds four entries: IReadOnlyDictionary<object, object>, IEnumerable of pairs,
                // IEnumerable<object> and non-generic IEnumerable. The ConstantSplittableMap keyed
                // by PrintStudioItem is in the two-entry branch above and so gets no dictionary
                // entry.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyDictionaryMethods<object, object>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyDictionaryMethods<object, object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.KeyValuePair<object, object>>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.KeyValuePair<object, object>>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "System.Collections.Generic.List`1[System.Numerics.Vector3]" || TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[System.Numerics.Vector3]")
            {
                // List and ReadOnlyCollection of System.Numerics.Vector3 make the usual five
                // value-type reads.
                _ = IList_System_Numerics_Vector3.Initialized;
                _ = IReadOnlyList_System_Numerics_Vector3.Initialized;
                _ = IReadOnlyList_object.Initialized;
                _ = IEnumerable_System_Numerics_Vector3.Initialized;
                _ = IEnumerable_object.Initialized;
                // Builds seven entries. Vector3[] and the Vector3 enumerator adapter each have
                // their own branch.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IListMethods<global::System.Numerics.Vector3>.IID,Vtable = global::ABI.System.Collections.Generic.IListMethods<global::System.Numerics.Vector3>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Numerics.Vector3>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Numerics.Vector3>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Numerics.Vector3>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Numerics.Vector3>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[System.Numerics.Matrix4x4]")
            {
                // This is the enumerator adapter over Matrix4x4, with typed and object enumerator
                // reads.
                _ = IEnumerator_System_Numerics_Matrix4x4.Initialized;
                _ = IEnumerator_object.Initialized;
                // Builds three entries: IEnumerator<Matrix4x4>, IEnumerator<object> and
                // IDisposable.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Numerics.Matrix4x4>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Numerics.Matrix4x4>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.IDisposableMethods.IID,Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr}
                }.ToArray();
            }
            else if (TypeString == "Dental.Utils.Controls.TileRadioButtonControl")
            {
                // TileRadioButtonControl gets eight entries: the seven of the button branch plus
                // IToggleButtonOverrides. It is the only toggle-button name in this method.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.Microsoft.UI.Xaml.IUIElementOverridesMethods.IID,Vtable = global::ABI.Microsoft.UI.Xaml.IUIElementOverridesMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.Microsoft.UI.Composition.IAnimationObjectMethods.IID,Vtable = global::ABI.Microsoft.UI.Composition.IAnimationObjectMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.Microsoft.UI.Composition.IVisualElementMethods.IID,Vtable = global::ABI.Microsoft.UI.Composition.IVisualElementMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.Microsoft.UI.Composition.IVisualElement2Methods.IID,Vtable = global::ABI.Microsoft.UI.Composition.IVisualElement2Methods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.Microsoft.UI.Xaml.IFrameworkElementOverridesMethods.IID,Vtable = global::ABI.Microsoft.UI.Xaml.IFrameworkElementOverridesMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.Microsoft.UI.Xaml.Controls.IControlOverridesMethods.IID,Vtable = global::ABI.Microsoft.UI.Xaml.Controls.IControlOverridesMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.Microsoft.UI.Xaml.Controls.IContentControlOverridesMethods.IID,Vtable = global::ABI.Microsoft.UI.Xaml.Controls.IContentControlOverridesMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.Microsoft.UI.Xaml.Controls.Primitives.IToggleButtonOverridesMethods.IID,Vtable = global::ABI.Microsoft.UI.Xaml.Controls.Primitives.IToggleButtonOverridesMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "System.Numerics.Vector3[]")
            {
                // Vector3[] makes the same five reads as the List and ReadOnlyCollection Vector3
                // branch.
                _ = IList_System_Numerics_Vector3.Initialized;
                _ = IReadOnlyList_System_Numerics_Vector3.Initialized;
                _ = IReadOnlyList_object.Initialized;
                _ = IEnumerable_System_Numerics_Vector3.Initialized;
                _ = IEnumerable_object.Initialized;
                // Builds seven entries with non-generic IList first.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IListMethods<global::System.Numerics.Vector3>.IID,Vtable = global::ABI.System.Collections.Generic.IListMethods<global::System.Numerics.Vector3>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Numerics.Vector3>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Numerics.Vector3>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Numerics.Vector3>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Numerics.Vector3>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "System.Collections.ObjectModel.ObservableCollection`1[System.Int32]")
            {
                // ObservableCollection<int> makes the same five reads as the List<int> branch.
                _ = IList_int.Initialized;
                _ = IReadOnlyList_int.Initialized;
                _ = IReadOnlyList_object.Initialized;
                _ = IEnumerable_int.Initialized;
                _ = IEnumerable_object.Initialized;
                // Builds nine entries: the seven of List<int> plus the notification pair.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IListMethods<int>.IID,Vtable = global::ABI.System.Collections.Generic.IListMethods<int>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<int>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<int>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<int>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<int>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Specialized.INotifyCollectionChangedMethods.IID,Vtable = global::ABI.System.Collections.Specialized.INotifyCollectionChangedMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.IID,Vtable = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "System.Int32[]")
            {
                // int[] makes five reads over int and object. Trace: typeof(int[]).ToString() is
                // System.Int32[], which reaches this comparison only after failing every earlier
                // one.
                _ = IList_int.Initialized;
                _ = IReadOnlyList_int.Initialized;
                _ = IReadOnlyList_object.Initialized;
                _ = IEnumerable_int.Initialized;
                _ = IEnumerable_object.Initialized;
                // Builds seven entries, the List<int> set with non-generic IList first.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IListMethods<int>.IID,Vtable = global::ABI.System.Collections.Generic.IListMethods<int>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<int>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<int>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<int>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<int>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[Microsoft.UI.Composition.IVisualElement]")
            {
                // This is the enumerator adapter over IVisualElement: one typed entry plus
                // IDisposable, with no object enumerator read or entry.
                _ = IEnumerator_Microsoft_UI_Composition_IVisualElement.Initialized;
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.IDisposableMethods.IID,Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr}
                }.ToArray();
            }
            else if (TypeString == "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[Windows.Devices.Enumeration.DeviceWatcher]")
            {
                // This is the enumerator adapter over DeviceWatcher, with typed and object
                // enumerator reads.
                _ = IEnumerator_Windows_Devices_Enumeration_DeviceWatcher.Initialized;
                _ = IEnumerator_object.Initialized;
                // Builds three entries: IEnumerator<DeviceWatcher>, IEnumerator<object> and
                // IDisposable.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Windows.Devices.Enumeration.DeviceWatcher>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Windows.Devices.Enumeration.DeviceWatcher>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.IDisposableMethods.IID,Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr}
                }.ToArray();
            }
            else if (TypeString == "System.Collections.ObjectModel.ObservableCollection`1[Microsoft.UI.Xaml.Style]")
            {
                // ObservableCollection<Style> makes seven reads: IList, IReadOnlyList and
                // IEnumerable over Style, and IReadOnlyList and IEnumerable over DependencyObject
                // and over object. Style derives from DependencyObject, so with covariance a
                // read-only list of Style is also one of DependencyObject.
                _ = IList_Microsoft_UI_Xaml_Style.Initialized;
                _ = IReadOnlyList_Microsoft_UI_Xaml_Style.Initialized;
                _ = IReadOnlyList_Microsoft_UI_Xaml_DependencyObject.Initialized;
                _ = IReadOnlyList_object.Initialized;
                _ = IEnumerable_Microsoft_UI_Xaml_Style.Initialized;
                _ = IEnumerable_Microsoft_UI_Xaml_DependencyObject.Initialized;
                _ = IEnumerable_object.Initialized;
                // Builds eleven entries: seven typed entries, non-generic IList and IEnumerable,
                // and the notification pair.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IListMethods<global::Microsoft.UI.Xaml.Style>.IID,Vtable = global::ABI.System.Collections.Generic.IListMethods<global::Microsoft.UI.Xaml.Style>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.Style>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.Style>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.DependencyObject>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.DependencyObject>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.Style>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.Style>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.DependencyObject>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.DependencyObject>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Specialized.INotifyCollectionChangedMethods.IID,Vtable = global::ABI.System.Collections.Specialized.INotifyCollectionChangedMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.IID,Vtable = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[System.Numerics.Matrix4x4]" ||
                TypeString == "System.Collections.Generic.List`1[System.Numerics.Matrix4x4]")
            {
                // ReadOnlyCollection and List of Matrix4x4 make the same five reads as
                // Matrix4x4[].
                _ = IList_System_Numerics_Matrix4x4.Initialized;
                _ = IReadOnlyList_System_Numerics_Matrix4x4.Initialized;
                _ = IReadOnlyList_object.Initialized;
                _ = IEnumerable_System_Numerics_Matrix4x4.Initialized;
                _ = IEnumerable_object.Initialized;
                // Builds seven entries, the Matrix4x4[] set with non-generic IList placed after
                // the generic entries.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IListMethods<global::System.Numerics.Matrix4x4>.IID,Vtable = global::ABI.System.Collections.Generic.IListMethods<global::System.Numerics.Matrix4x4>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Numerics.Matrix4x4>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Numerics.Matrix4x4>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Numerics.Matrix4x4>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Numerics.Matrix4x4>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[System.Collections.Generic.KeyValuePair`2[System.Int32,System.String]]")
            {
                // This is the enumerator adapter over KeyValuePair<int, string>. It reads the pair
                // helper first, then the typed enumerator helper and the object enumerator helper.
                _ = KeyValuePair_int_string.Initialized;
                _ = IEnumerator_System_Collections_Generic_KeyValuePair_int__string_.Initialized;
                _ = IEnumerator_object.Initialized;
                // Builds three entries, the same layout as the object-pair adapter above.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.KeyValuePair<int, string>>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.KeyValuePair<int, string>>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.IDisposableMethods.IID,Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr}
                }.ToArray();
            }
            else if (TypeString == "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[System.Int32]")
            {
                // This is the enumerator adapter over int, with typed and object enumerator reads.
                _ = IEnumerator_int.Initialized;
                _ = IEnumerator_object.Initialized;
                // Builds three entries: IEnumerator<int>, IEnumerator<object> and IDisposable.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<int>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<int>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.IDisposableMethods.IID,Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr}
                }.ToArray();
            }
            else if (TypeString == "Dental.VisLib.Core.HandleEx[]" || TypeString == "System.Collections.Immutable.ImmutableList`1[Dental.VisLib.Core.HandleEx]")
            {
                // HandleEx[] and ImmutableList<HandleEx> share this branch. The ImmutableList name
                // comes from System.Collections.Immutable and is matched by its exact string, like
                // any other. Both read the IDisposable and object helpers.
                _ = IReadOnlyList_System_IDisposable.Initialized;
                _ = IReadOnlyList_object.Initialized;
                _ = IEnumerable_System_IDisposable.Initialized;
                _ = IEnumerable_object.Initialized;
                // Builds six entries with non-generic IList first, the
                // ReadOnlyCollection<HandleEx> set reordered.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.IDisposable>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.IDisposable>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.IDisposable>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.IDisposable>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[Windows.Foundation.Point]")
            {
                // This is the enumerator adapter over Windows.Foundation.Point, with typed and
                // object enumerator reads.
                _ = IEnumerator_Windows_Foundation_Point.Initialized;
                _ = IEnumerator_object.Initialized;
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Windows.Foundation.Point>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Windows.Foundation.Point>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.IDisposableMethods.IID,Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr}
                }.ToArray();
            }
            else if (TypeString == "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[System.Single]")
            {
                // This is the enumerator adapter over float, the enumerator counterpart of the
                // float[] branch.
                _ = IEnumerator_float.Initialized;
                _ = IEnumerator_object.Initialized;
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<float>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<float>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.IDisposableMethods.IID,Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr}
                }.ToArray();
            }
            else if (TypeString == "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[System.IDisposable]")
            {
                // This is the enumerator adapter over IDisposable: one typed enumerator entry plus
                // IDisposable.
                _ = IEnumerator_System_IDisposable.Initialized;
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.IDisposable>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.IDisposable>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.IDisposableMethods.IID,Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr}
                }.ToArray();
            }
            else if (TypeString == "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[Microsoft.UI.Xaml.FrameworkElement]")
            {
                // This is the enumerator adapter over FrameworkElement. Its seven reads are the
                // UIElement adapter's six with FrameworkElement added in front, since
                // FrameworkElement derives from UIElement.
                _ = IEnumerator_Microsoft_UI_Xaml_FrameworkElement.Initialized;
                _ = IEnumerator_Microsoft_UI_Composition_IAnimationObject.Initialized;
                _ = IEnumerator_Microsoft_UI_Composition_IVisualElement.Initialized;
                _ = IEnumerator_Microsoft_UI_Composition_IVisualElement2.Initialized;
                _ = IEnumerator_Microsoft_UI_Xaml_UIElement.Initialized;
                _ = IEnumerator_Microsoft_UI_Xaml_DependencyObject.Initialized;
                _ = IEnumerator_object.Initialized;
                // Builds eight entries: seven typed enumerators from FrameworkElement down to
                // object, then IDisposable.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.FrameworkElement>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.FrameworkElement>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IAnimationObject>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IAnimationObject>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement2>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IVisualElement2>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.UIElement>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.UIElement>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.DependencyObject>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.DependencyObject>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.IDisposableMethods.IID,Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr}
                }.ToArray();
            }
            else if (TypeString == "System.Byte[]")
            {
                // byte[] makes five reads over byte and object.
                _ = IList_byte.Initialized;
                _ = IReadOnlyList_byte.Initialized;
                _ = IReadOnlyList_object.Initialized;
                _ = IEnumerable_byte.Initialized;
                _ = IEnumerable_object.Initialized;
                // Builds seven entries with non-generic IList first; the byte enumerator adapter
                // has its own branch.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IListMethods<byte>.IID,Vtable = global::ABI.System.Collections.Generic.IListMethods<byte>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<byte>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<byte>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<byte>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<byte>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[System.Numerics.Vector4]")
            {
                // This is the enumerator adapter over Vector4, with typed and object enumerator
                // reads.
                _ = IEnumerator_System_Numerics_Vector4.Initialized;
                _ = IEnumerator_object.Initialized;
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Numerics.Vector4>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Numerics.Vector4>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.IDisposableMethods.IID,Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr}
                }.ToArray();
            }
            else if (TypeString == "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[Microsoft.UI.Composition.IAnimationObject]")
            {
                // This is the enumerator adapter over IAnimationObject: one typed entry plus
                // IDisposable.
                _ = IEnumerator_Microsoft_UI_Composition_IAnimationObject.Initialized;
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IAnimationObject>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Composition.IAnimationObject>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.IDisposableMethods.IID,Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr}
                }.ToArray();
            }
            else if (TypeString == "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[System.Byte]")
            {
                // This is the enumerator adapter over byte, with typed and object enumerator
                // reads.
                _ = IEnumerator_byte.Initialized;
                _ = IEnumerator_object.Initialized;
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<byte>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<byte>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.IDisposableMethods.IID,Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr}
                }.ToArray();
            }
            else if (TypeString == "System.Collections.ObjectModel.ReadOnlyDictionary`2[System.Object,System.Object]")
            {
                // ReadOnlyDictionary<object, object> makes five reads. It is the only branch that
                // reads IDictionary_object_object, alongside the read-only dictionary, pair,
                // pair-sequence and object-sequence helpers.
                _ = IDictionary_object_object.Initialized;
                _ = IReadOnlyDictionary_object_object.Initialized;
                _ = KeyValuePair_object_object.Initialized;
                _ = IEnumerable_System_Collections_Generic_KeyValuePair_object__object_.Initialized;
                _ = IEnumerable_object.Initialized;
                // Builds five entries: IDictionary, IReadOnlyDictionary, IEnumerable of pairs,
                // IEnumerable<object> and non-generic IEnumerable. It is the only set here with a
                // writable-dictionary entry. The PrintStudioItem-keyed ReadOnlyDictionary gets
                // only the two sequence entries.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IDictionaryMethods<object, object>.IID,Vtable = global::ABI.System.Collections.Generic.IDictionaryMethods<object, object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyDictionaryMethods<object, object>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyDictionaryMethods<object, object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.KeyValuePair<object, object>>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.KeyValuePair<object, object>>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr}
                }.ToArray();
            }
            else if (TypeString == "System.Collections.ObjectModel.ObservableCollection`1[CommunityToolkit.WinUI.UI.Controls.DataGridColumn]")
            {
                // ObservableCollection<DataGridColumn> makes the same four reads as its
                // ReadOnlyCollection and Collection forms.
                _ = IReadOnlyList_Microsoft_UI_Xaml_DependencyObject.Initialized;
                _ = IReadOnlyList_object.Initialized;
                _ = IEnumerable_Microsoft_UI_Xaml_DependencyObject.Initialized;
                _ = IEnumerable_object.Initialized;
                // Builds eight entries: those forms' six plus the notification pair.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.DependencyObject>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.DependencyObject>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.DependencyObject>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.DependencyObject>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Specialized.INotifyCollectionChangedMethods.IID,Vtable = global::ABI.System.Collections.Specialized.INotifyCollectionChangedMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.IID,Vtable = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[Microsoft.UI.Xaml.Style]")
            {
                // This is the enumerator adapter over Style. It reads the Style, DependencyObject
                // and object enumerator helpers.
                _ = IEnumerator_Microsoft_UI_Xaml_Style.Initialized;
                _ = IEnumerator_Microsoft_UI_Xaml_DependencyObject.Initialized;
                _ = IEnumerator_object.Initialized;
                // Builds four entries: three typed enumerators and IDisposable.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.Style>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.Style>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.DependencyObject>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.UI.Xaml.DependencyObject>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.IDisposableMethods.IID,Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr}
                }.ToArray();
            }
            else if (TypeString == "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[System.Collections.IEnumerable]")
            {
                // This is the enumerator adapter over non-generic IEnumerable: one typed entry
                // plus IDisposable.
                _ = IEnumerator_System_Collections_IEnumerable.Initialized;
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.IEnumerable>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.IEnumerable>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.IDisposableMethods.IID,Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr}
                }.ToArray();
            }
            else if (TypeString == "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[System.Collections.Generic.IEnumerable`1[System.Char]]")
            {
                // This is the enumerator adapter over IEnumerable<char>. It also reads
                // IEnumerable_char for the nested element type, and it reads the IEnumerable
                // enumerator helper because IEnumerable<char> also converts to non-generic
                // IEnumerable.
                _ = IEnumerable_char.Initialized;
                _ = IEnumerator_System_Collections_Generic_IEnumerable_char_.Initialized;
                _ = IEnumerator_System_Collections_IEnumerable.Initialized;
                // Builds three entries: IEnumerator over IEnumerable<char>, IEnumerator over
                // IEnumerable, and IDisposable.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IEnumerable<char>>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IEnumerable<char>>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.IEnumerable>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.IEnumerable>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.IDisposableMethods.IID,Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr}
                }.ToArray();
            }
            else if (TypeString == "System.UInt32[]")
            {
                // uint[] makes the same five reads as the List and ReadOnlyCollection uint branch.
                _ = IList_uint.Initialized;
                _ = IReadOnlyList_uint.Initialized;
                _ = IReadOnlyList_object.Initialized;
                _ = IEnumerable_uint.Initialized;
                _ = IEnumerable_object.Initialized;
                // Builds seven entries with non-generic IList first.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IListMethods<uint>.IID,Vtable = global::ABI.System.Collections.Generic.IListMethods<uint>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<uint>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<uint>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<uint>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<uint>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "System.Collections.ObjectModel.Collection`1[Microsoft.UI.Xaml.Style]" || TypeString == "System.Collections.ObjectModel.ReadOnlyCollection`1[Microsoft.UI.Xaml.Style]")
            {
                // Collection and ReadOnlyCollection of Style make the same seven reads as
                // ObservableCollection<Style>.
                _ = IList_Microsoft_UI_Xaml_Style.Initialized;
                _ = IReadOnlyList_Microsoft_UI_Xaml_Style.Initialized;
                _ = IReadOnlyList_Microsoft_UI_Xaml_DependencyObject.Initialized;
                _ = IReadOnlyList_object.Initialized;
                _ = IEnumerable_Microsoft_UI_Xaml_Style.Initialized;
                _ = IEnumerable_Microsoft_UI_Xaml_DependencyObject.Initialized;
                _ = IEnumerable_object.Initialized;
                // Builds nine entries: the ObservableCollection<Style> set without the
                // notification pair.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IListMethods<global::Microsoft.UI.Xaml.Style>.IID,Vtable = global::ABI.System.Collections.Generic.IListMethods<global::Microsoft.UI.Xaml.Style>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.Style>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.Style>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.DependencyObject>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.DependencyObject>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IReadOnlyListMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.Style>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.Style>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.DependencyObject>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.UI.Xaml.DependencyObject>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumerableMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IListMethods.IID,Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.IEnumerableMethods.IID,Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr},
                }.ToArray();
            }
            else if (TypeString == "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[System.String]")
            {
                // This is the enumerator adapter over string. Its seven reads cover the string,
                // IEnumerable<char>, IEnumerable<object>, IEnumerable and object enumerator
                // helpers, plus IEnumerable_char and IEnumerable_object for the nested element
                // types.
                _ = IEnumerator_string.Initialized;
                _ = IEnumerable_char.Initialized;
                _ = IEnumerator_System_Collections_Generic_IEnumerable_char_.Initialized;
                _ = IEnumerable_object.Initialized;
                _ = IEnumerator_System_Collections_Generic_IEnumerable_object_.Initialized;
                _ = IEnumerator_System_Collections_IEnumerable.Initialized;
                _ = IEnumerator_object.Initialized;
                // Builds six entries: five typed enumerators and IDisposable. These match the
                // element types of the string list branches.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<string>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<string>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IEnumerable<char>>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IEnumerable<char>>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IEnumerable<object>>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IEnumerable<object>>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.IEnumerable>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.IEnumerable>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<object>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<object>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.IDisposableMethods.IID,Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr}
                }.ToArray();
            }
            else if (TypeString == "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[System.Collections.Generic.IEnumerable`1[System.Object]]")
            {
                // This is the enumerator adapter over IEnumerable<object>. It reads
                // IEnumerable_object for the nested type and the enumerator helpers over
                // IEnumerable<object> and IEnumerable.
                _ = IEnumerable_object.Initialized;
                _ = IEnumerator_System_Collections_Generic_IEnumerable_object_.Initialized;
                _ = IEnumerator_System_Collections_IEnumerable.Initialized;
                // Builds three entries, the same layout as the IEnumerable<char> adapter.
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IEnumerable<object>>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IEnumerable<object>>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.IEnumerable>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.IEnumerable>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.IDisposableMethods.IID,Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr}
                }.ToArray();
            }
            else if (TypeString == "ABI.System.Collections.Generic.ToAbiEnumeratorAdapter`1[System.ComponentModel.INotifyPropertyChanged]")
            {
                // This is the enumerator adapter over INotifyPropertyChanged: one typed entry plus
                // IDisposable.
                _ = IEnumerator_System_ComponentModel_INotifyPropertyChanged.Initialized;
                return new ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.ComponentModel.INotifyPropertyChanged>.IID,Vtable = global::ABI.System.Collections.Generic.IEnumeratorMethods<global::System.ComponentModel.INotifyPropertyChanged>.AbiToProjectionVftablePtr},
                    new ComWrappers.ComInterfaceEntry(){ IID = global::ABI.System.IDisposableMethods.IID,Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr}
                }.ToArray();
            }

            // Reached only when the name matched no list. Callers get null rather than an empty
            // array and must check for it. No helper read runs on this path.
            return null;
        }
    }
}
