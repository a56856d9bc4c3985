/*
 * Holds the state of the main pane view model as observable property objects: wizard step and
 * content, overlay and side controls, popups, next/back navigation, undo/redo, breadcrumbs,
 * flip-control metadata, drag and drop, the global action and the side tabs. Every instance field
 * is readonly, so each property object is created once, at declaration or in a constructor, and
 * the UI state changes through the objects' values, not by replacing the fields.
 */
using Dental.CAD.History;
using Dental.CAD.Models;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.Utils.Controls;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.Sync;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

using System.Collections.Generic;
using System.Collections.ObjectModel;


namespace Dental.CAD.ViewModels
{

	public partial class MainViewModel : PaneViewModelBase
	{

		#region Fields

		/// <summary>
		/// Static and not readonly, so a single history manager is shared by every MainViewModel
		/// instance and can be reassigned.
		/// </summary>
		private static HistoryManager _historyManager;

		#region Wizard Related

		public readonly UIPropertyS<bool> WizardVisible;
		/// <summary>
		/// Async, unlike most wizard properties. It holds a Step, the same key type WizardContent
		/// uses to pair steps with ToolViewModelBase content.
		/// </summary>
		public readonly AsyncUIPropertyC<Step> CurrentStep;
		public readonly PropertyCollectionWatcher<Step, ToolViewModelBase> WizardContent;
		public readonly UIPropertyC<UIElement> OverlayControl;
		public readonly UIPropertyS<bool> OverlayControlVisible;
		public readonly UIPropertyC<UIElement> TopControl;
		public readonly UIPropertyC<UIElement> SideControl;
		public readonly CollectionWatcher<ToolViewModelBase> OptionalVMsCW;
		/// <summary>
		/// Chosen from the tool view models held by OptionalVMsCW, which shares the
		/// ToolViewModelBase element type; async like CurrentStep.
		/// </summary>
		public readonly AsyncUIPropertyC<ToolViewModelBase> OptionalVM;
		public readonly UIPropertyS<bool> ShowOptionalVMs;
		public readonly UIPropertyS<bool> NavigationFunctionality;

		#endregion

		#region PopUp Related

		public readonly UIPropertyS<bool> IsInfoPopupOpen;
		public readonly UIPropertyC<string> InfoPopupText;
		public readonly UIPropertyS<bool> IsBusyPopupOpen;
		public readonly UIPropertyS<bool> IsUIEnabled;
		public readonly UIPropertyC<string> BusyPopupText;

		#endregion

		#region Bread Crumb Related

		public readonly UIPropertyC<BreadcrumbViewModel> Breadcrumbs;

		#endregion

		public readonly UIPropertyC<ViewsWidgetViewModel> ViewsWidget;
		private readonly Property<int> _inStaticActivation;

		//Next/Back Related Properties
		private readonly Property<bool> _canGoNextOptional;
		public readonly Property<bool> CanGoNextMain;
		/// <summary>
		/// A separate object from the private _canGoNextOptional declared above, so each one has to
		/// be updated on its own.
		/// </summary>
		public readonly Property<bool> CanGoNextOptional;
		public readonly UIPropertyS<bool> BackButtonShown;
		public readonly UIPropertyS<bool> NextButtonShown;
		public readonly UIPropertyS<bool> OptionalVMButtonShown;
		private readonly Property<string> _nextButtonCodeCaption;
		/// <summary>
		/// The displayed caption is a UI property, while _nextButtonCodeCaption and
		/// _nextButtonCustomCaption are plain private string properties.
		/// </summary>
		public readonly UIPropertyC<string> NextButtonCaption;
		public readonly UIPropertyS<int> NextButtonColumn;
		public readonly UIPropertyS<int> NavigationButtonColumnSpan;

		/// <summary>
		/// CanUndo and CanRedo are plain bool properties, while their captions are UI properties.
		/// </summary>
		public readonly Property<bool> CanUndo;
		public readonly Property<bool> CanRedo;
		public readonly UIPropertyC<string> UndoCaption;
		public readonly UIPropertyC<string> RedoCaption;
		public readonly Property<bool> NoHistoryEventsInURPs;
		/// <summary>
		/// The providers are kept in an ObservableCollection, so additions and removals raise
		/// change notifications.
		/// </summary>
		/// <summary>
		/// A HashSet, so a provider added more than once is held only once.
		/// </summary>

		public readonly UIPropertyS<GridLength> NavigationHeightSpan;
		public readonly UIPropertyC<string> Issues;
		public readonly UIPropertyS<bool> ShowIssues;
		private readonly Property<string> _nextButtonCustomCaption;
		public readonly UIPropertyS<bool> BreadcrumbStepVisible;
		public readonly UIPropertyS<bool> BreadcrumbSubstepVisible;
		public readonly UIPropertyS<double> ProgressValue;
		public readonly UIPropertyS<bool> ProgressVisible;
		public readonly UIPropertyS<bool> ProgressIsIndeterminate;
		public readonly Property<bool> ShowHistoryTab;

		/// <summary>
		/// MainVM is async while ActiveVM is not, so the two can hold different view models at a
		/// given moment.
		/// </summary>
		public readonly AsyncUIPropertyC<ToolViewModelBase> MainVM;
		public readonly UIPropertyC<ToolViewModelBase> ActiveVM;
		public readonly UIPropertyS<bool> ActiveVMLicenseProblem;
		public readonly UIPropertyC<string> ActiveVMLicenseProblemDescription;
		public readonly UIPropertyC<string> ActiveVMIconPath;
		public readonly UIPropertyS<bool> HelpIDValid;
		public readonly UIPropertyC<SolidColorBrush> HelpButtonBackground;
		public readonly UIPropertyS<bool> UndoRedoVisible;
		public readonly UIPropertyN<bool> HideObjectsOnOrientation;

		/// <summary>
		/// Each Meta_ value is itself a property object (sync or async, typed by int or string), so
		/// the flip-control state can be moved to another source by swapping the inner object
		/// instead of copying values.
		/// </summary>
		public readonly UIPropertyC<ISyncPropertyByType<int>> Meta_MaxIndex;
		public readonly UIPropertyC<ISyncPropertyByType<string>> Meta_TextLabel;
		public readonly UIPropertyC<IAsyncPropertyByType<int>> Meta_SelectedIndex;
		public readonly UIPropertyS<bool> Meta_CanSwitch;
		public readonly UIPropertyS<bool> Meta_AllowReiteration;
		public readonly UIPropertyS<bool> Meta_AllowNoSelection;
		public readonly UIPropertyS<bool> Meta_HasChoices;
		/// <summary>
		/// Holds a FlipControlTranslator object, not a plain value, so the whole translator can be
		/// swapped.
		/// </summary>
		public readonly UIPropertyC<FlipControlTranslator> Meta_Translator;

		public readonly UIPropertyS<bool> SupportDragNDrop;
		public readonly UIPropertyC<string> DragNDropText;
		public readonly UIPropertyC<string> DragNDropImageURI;
		public readonly UIPropertyS<bool> DragNDropActive;
		public readonly UIPropertyS<bool> DragNDropShowReceptacle;
		public readonly UIPropertyS<bool> Display3DArea;

		public readonly UIPropertyC<IGlobalActionVM> GlobalVM;
		public readonly UIPropertyS<bool> DisplayGlobalAction;
		public readonly UIPropertyC<string> GlobalActionLabel;
		public readonly UIPropertyC<string> GlobalActionButtonCaption;
		public readonly UIPropertyC<string> GlobalActionButtonHelp;
		/// <summary>
		/// Its type parameters pair a ToolViewModelBase source with an IGlobalActionVM target, the
		/// value type of GlobalVM.
		/// </summary>
		private readonly PropertyOneWaySetter<ToolViewModelBase, IGlobalActionVM> GlobalVMTypeCast;

		public readonly UIPropertyC<string> ToolStepName;
		public readonly UIPropertyC<string> StepName;
		public readonly UIPropertyS<bool> ShowStepName;
		public readonly Property<bool> DisableViewButtons;

		/// <summary>
		/// The main, history and visibility tabs are fixed readonly fields, while AvailableTabs is
		/// a collection of TabViewModelBase; SelectedTabIndex stores the selection as an int, and
		/// _focusedTab holds a tab object.
		/// </summary>
		public readonly LogicObservableCollection<TabViewModelBase> AvailableTabs;
		public readonly WizardTabVM MainTab;
		public readonly HistoryWidgetViewModel HistoryTab;
		public readonly VisibilityWidgetViewModel VisibilityTab;
		public readonly UIPropertyS<int> SelectedTabIndex;
		private readonly Property<TabViewModelBase> _focusedTab;
		/// <summary>
		/// Typed as IFlipControlledVM, so any view model that implements that interface can be held
		/// here.
		/// </summary>
		private readonly Property<IFlipControlledVM> _actualFlipEntity;

		public readonly UIPropertyC<Brush> BackgroundBrush;
		/// <summary>
		/// A GridLength value, so the widget area can be given a pixel, Auto or star size.
		/// </summary>
		public readonly UIPropertyS<GridLength> WidgetGridLength;

		#endregion
	}

}
