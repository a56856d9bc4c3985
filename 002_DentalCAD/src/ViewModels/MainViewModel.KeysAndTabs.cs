/*
 * Routes keyboard and mouse-wheel input, keeps tab focus and selection in step, builds the
 * undo/redo flags and captions, and swaps tool view models in and out of the display. A key goes
 * first to the 3D view, then to the global shortcuts, and last to the active tool view model. Tab
 * handling shares `_focusedTab` and `SelectedTabIndex`: every expand panel except the new focus is
 * unfocused before the new focus gains it. When `OnMainVMChangedAsync` switches to or from no view
 * model, it also hides or brings back the current step's main view model.
 */
using Dental.CAD.History;
using Dental.CAD.Models;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.Utils;
using Dental.Utils.Controls;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.LazyEvents;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe;
using Dental.VisLibPP.Application3D;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.System;

namespace Dental.CAD.ViewModels
{
	public partial class MainViewModel : PaneViewModelBase
	{
		public override bool ProcessKeyDown(VirtualKey k, bool ctrl, bool shift, bool alt)
		{
			// The 3D view gets first refusal; if it consumes the key, no shortcut or tool view
			// model sees it.
			if (App.Current.D3DMain.ProcessKeyDown(k, ctrl, shift, alt)) return true;

			switch (k)
			{
				case VirtualKey.F1:
					// The work runs on a background task without being awaited, so the key is
					// reported handled at once, before help opens.
					Task.Run(OpenWizardHelpImplAsync);
					return true;
				case VirtualKey.Z:
					if (ctrl)
					{
						Task.Run(UndoChangeImplAsync);
						return true;
					}
					break;
				case VirtualKey.Y:
					if (ctrl)
					{
						Task.Run(RedoChangeImplAsync);
						return true;
					}
					break;
				case VirtualKey.Left:
					{
						// Ctrl+Left steps a flip-controlled tool back one entry. If the guard
						// fails, the key falls through to the active view model's own handling.
						ToolViewModelBase toolVM = ActiveVM.Value;
						if (ctrl && toolVM is IFlipControlledVM flipCtrlVM)
						{
							IAsyncPropertyByType<int> index = flipCtrlVM.AdapterSelectedIndex;
							int max = flipCtrlVM.AdapterMaxIndex.ReadonlyValue;
							int sel = index.ReadonlyValue;
							// The index and the range are both shifted by `displace` and the
							// result is shifted back, so with `AllowNoSelection` index -1 (no
							// selection) gets its own slot in a range of `max + 1` positions.
							int displace = flipCtrlVM.AllowNoSelection ? 1 : 0;
							// Without reiteration, moving left needs `sel` above the lowest
							// allowed index: -1 when no selection is allowed, otherwise 0.
							// `CanSwitch` must also be true.
							if ((flipCtrlVM.AllowReiteration || sel > (flipCtrlVM.AllowNoSelection ? -1 : 0)) && flipCtrlVM.CanSwitch.Value)
							{
								Task.Run(() => index.SetAsync(FlipControl.FixMod(sel - 1 + displace, max + displace) - displace, false, true, true));
								return true;
							}
						}
					}
					break;
				case VirtualKey.Right:
					{
						ToolViewModelBase toolVM = ActiveVM.Value;
						if (ctrl && toolVM is IFlipControlledVM flipCtrlVM)
						{
							IAsyncPropertyByType<int> index = flipCtrlVM.AdapterSelectedIndex;
							int max = flipCtrlVM.AdapterMaxIndex.ReadonlyValue;
							int sel = index.ReadonlyValue;
							int displace = flipCtrlVM.AllowNoSelection ? 1 : 0;
							// Without reiteration, moving right needs `sel < max - 1`; for
							// example, with `max` 3 only indices 0 and 1 can advance.
							if ((flipCtrlVM.AllowReiteration || sel < max - 1) && flipCtrlVM.CanSwitch.Value)
							{
								Task.Run(() => index.SetAsync(FlipControl.FixMod(sel + 1 + displace, max + displace) - displace, false, true, true));
								return true;
							}
						}
					}
					break;
			}

			// With no active view model the key counts as unhandled.
			return ActiveVM.Value?.ProcessKey(k, ctrl) ?? false;
		}

		public override bool ProcessMouseWheel(int delta, bool ctrl, bool shift, bool alt)
		{
			return ActiveVM.Value?.ProcessMouseWheel(delta, ctrl, shift, alt) ?? false;
		}

		/// <summary>
		/// Clears tab focus and goes back to tab 0. With nothing focused, the index is written only
		/// if it is not already 0.
		/// </summary>
		public async Task ResetFocusedTabAsync()
		{
			TabViewModelBase tab = _focusedTab.Value;

			if (tab is null)
			{
				if (SelectedTabIndex.Value != 0) SelectedTabIndex.Set(0, false, true, true);
				return;
			}

			// An expand tab's panel is unfocused and the tab deselected before the focus field is
			// cleared.
			if (tab is ExpandTabVM expandTab)
			{
				await expandTab.Expand.Value.Focused.SetAsync(false, false, true, true);
				tab.Selected.Set(false, false, true, true);
			}
			_focusedTab.Set(null, false, true, true);
			SelectedTabIndex.Set(0, false, true, true);
		}

		/// <summary>
		/// Moves selection to tab `selection` and moves panel focus to it if it is focusable. An
		/// out-of-range or non-focusable selection leaves the earlier focused tab in place.
		/// </summary>
		public async Task FocusToTabAsync(int selection)
		{
			TabViewModelBase lastFocus = _focusedTab.Value;
			TabViewModelBase focus = null;
			List<TabViewModelBase> l = new List<TabViewModelBase>();

			// The list snapshot, the focus field and the Selected flags are updated on the UI
			// thread; `focus` is then re-read so that it holds whichever tab actually kept focus.
			await AsyncTasks.RunInUIAsync(() =>
			{
				l = AvailableTabs.Result.UI.ToList();
				focus = selection >= 0 && selection < l.Count ? l[selection] : null;
				if (focus != null && focus.Focusable) _focusedTab.Set(focus, false, true, true);
				focus = _focusedTab.Value;
				for (int i = 0; i < l.Count; i++)
				{
					l[i].Selected.Set(i == selection, false, true, true);
				}
			});

			// If focus did not move, no panel focus changes and only the index is stored.
			if (focus == lastFocus)
			{
				SelectedTabIndex.Set(selection, false, false, true);
				return;
			}

			// `found` records whether the old focus was still in the list and has been unfocused.
			// If it has left the list, it is unfocused separately below.
			bool found = false;
			for (int i = 0; i < l.Count; i++)
			{
				TabViewModelBase tab = l[i];
				tab.Selected.Set(i == selection, false, true, true);
				if (tab is ExpandTabVM expandTab)
				{
					if (tab != focus)
					{
						await expandTab.Expand.Value.Focused.SetAsync(false, false, true, true);
						if (tab == lastFocus) found = true;
					}
				}
			}

			if (!found && lastFocus is ExpandTabVM expandTabVM)
			{
				await expandTabVM.Expand.Value.Focused.SetAsync(false, false, true, true);
			}

			// A second pass focuses the new panel only after every other panel has lost focus.
			for (int i = 0; i < l.Count; i++)
			{
				TabViewModelBase tab = l[i];
				tab.Selected.Set(i == selection, false, true, true);
				if (tab is ExpandTabVM expandTab)
				{
					if (expandTab == focus)
					{
						await expandTab.Expand.Value.Focused.SetAsync(true, false, true, true);
					}
				}
			}

			SelectedTabIndex.Set(selection, false, false, true);
		}

		public override bool NeedsThemeUpdates { get => true; }

		public Task OnReactivatingAfterSettingsAsync()
		{
			ToolViewModelBase mainVM = ActiveVM.Value;
			return mainVM is null ? Task.CompletedTask : mainVM.OnReactivatingAfterSettingsAsync();
		}

		/// <summary>
		/// Any one source reporting true sets the flag; an empty list gives false.
		/// </summary>
		private void UpdateCanUndo(IList<bool> list) => CanUndo.Set(list.Any(l => l), false, true, true);

		private void UpdateCanRedo(IList<bool> list) => CanRedo.Set(list.Any(l => l), false, true, true);

		private void UpdateNoHistoryEventsInURPs(IList<bool> list) => NoHistoryEventsInURPs.Set(list.Any(l => l), false, true, true);

		/// <summary>
		/// Each entry is expected as "hexKey#SEP#caption". Undo shows the caption with the highest
		/// key. Entries that do not split into exactly two parts get `long.MinValue`, so they sort
		/// last, and an unparsable key counts as 0. Example: "1A#SEP#Trim" and "0F#SEP#Move" give
		/// 26 and 15, so the caption is "Trim". An empty list gives an empty caption.
		/// </summary>
		private void UpdateUndoCaption(IList<string> list)
		{
			var parsedList = list.Select(s =>
			{
				var pair = s.Split("#SEP#");
				return pair.Length != 2 ? new Tuple<long, string>(long.MinValue, string.Empty) : new Tuple<long, string>(Conversions.AsHexLong(pair[0]) ?? 0, pair[1]);
			});
			var orderedList = parsedList.OrderByDescending(l => l.Item1);
			var first = orderedList.FirstOrDefault();
			UndoCaption.Set(first?.Item2 ?? string.Empty, false, true, true);
		}

		/// <summary>
		/// Mirrors the undo caption but picks the lowest key; malformed entries get `long.MaxValue`
		/// so they sort last in ascending order.
		/// </summary>
		private void UpdateRedoCaption(IList<string> list)
		{
			var parsedList = list.Select(s =>
			{
				var pair = s.Split("#SEP#");
				return pair.Length != 2 ? new Tuple<long, string>(long.MaxValue, string.Empty) : new Tuple<long, string>(Conversions.AsHexLong(pair[0]) ?? 0, pair[1]);
			});
			var orderedList = parsedList.OrderBy(l => l.Item1);
			var first = orderedList.FirstOrDefault();
			RedoCaption.Set(first?.Item2 ?? string.Empty, false, true, true);
		}

		private async Task OnCurrentStepChangedAsync(bool enforce, AsyncUIPropertyBase<Step> self)
		{
			// The step is passed on only when a history manager instance exists; the update runs
			// either way.
			HistoryManager.Instance?.CurrentStep.Set(self.Value, false, true, true);
			await UpdateAsync();
		}

		internal static Task ResetPivotPointIfUnmanagedAsync(bool enforce, AsyncUIPropertyBase<ToolViewModelBase> self)
		{
			// The pivot point is cleared unless the view model manages it itself; a null view
			// model also clears it.
			if (self.Value?.ManagesPivotPoint() ?? false) return Task.CompletedTask;
			return App.Current.D3DMain.SetPivotPointAsync(null);
		}

		private bool GetMainVMCanGoNext(ITypeSafeChain c)
		{
			// Missing view model or value yields true, so navigation is not blocked.
			return MainVM.ChainValue(c)?.CanGoNext.ChainValueOrNull(c) ?? true;
		}

		private bool GetOptionalVMCanGoNext(ITypeSafeChain c)
		{
			return OptionalVM.ChainValue(c)?.CanGoNext.ChainValueOrNull(c) ?? true;
		}

		/// <summary>
		/// Both the optional view model's permission and a non-zero activation count are required.
		/// </summary>
		internal static bool CombineOptionalCanGoNext(bool optionalCanGoNext, int inStaticActivation) => optionalCanGoNext && inStaticActivation != 0;

		private IPropertyByType<BreadcrumbViewModel> GetBreadcrumbsProperty() => Breadcrumbs;

		private IPropertyByType<bool> GetBreadcrumbsHaveMultipleSteps() => Breadcrumbs.Value?.StepsCW.ContainsMultipleItems;

		private IPropertyByType<bool> GetNavigationFunctionalityProperty() => NavigationFunctionality;

		/// <summary>
		/// Swaps the overlaying view model. When it changes between two non-null view models, the
		/// step's main view model stays hidden throughout. Going to null restores the main view
		/// model, and going from null hides it.
		/// </summary>
		private async Task OnMainVMChangedAsync(bool enforce, AsyncUIPropertyBase<ToolViewModelBase> self)
		{
			ToolViewModelBase vm = self.Value;
			if (!(vm?.ManagesPivotPoint() ?? false))
			{
				await App.Current.D3DMain.SetPivotPointAsync(null);
			}

			ToolViewModelBase before = self.GetAndResetPrevious();
			// When the previous view model is torn down and nothing replaces it, the current
			// step's main view model is shown again. It gets its slot matches refreshed, objects
			// displayed, becomes visible and is reactivated.
			bool skipMainVMActivation = before is not null && vm is not null;

			if (before is not null)
			{
				await before.SetIsVisible(false);
				await before.UninitializeAsync(true);
				before.IsStaticOrOptionalActivation = false;

				if (!skipMainVMActivation)
				{
					ToolViewModelBase mainVM = CurrentStep.Value?.MainVM;
					if (mainVM is not null)
					{
						await mainVM.UpdateSlotMatchesAsync(true, true);
						// `EarlyInit` decides whether objects are displayed before or after the
						// view model becomes visible; the same rule applies to the incoming view
						// model below.
						bool earlyInit = mainVM.EarlyInit();
						if (earlyInit)
						{
							await DisplayObjectsOfCurrentVM(mainVM);
						}
						await mainVM.SetIsVisible(true);
						if (!earlyInit)
						{
							await DisplayObjectsOfCurrentVM(mainVM);
						}
						await mainVM.OnReactivationAsync();
					}
				}
			}

			if (vm is not null)
			{
				if (!skipMainVMActivation)
				{
					ToolViewModelBase mainVM = CurrentStep.Value?.MainVM;
					if (mainVM is not null)
					{
						// The main view model gets its activation hook and is then hidden before
						// the overlay takes over.
						await mainVM.BeforeActivationAsync();
						await mainVM.SetIsVisible(false);
					}
				}

				// The flag is set here and cleared on teardown above, marking the view model as
				// activated outside its step.
				vm.IsStaticOrOptionalActivation = true;
				vm.ResetToStandardView();
				await vm.DoNotSavePersistentCoreObjectsAsync();
				await vm.CodeInitializeAsync();
				bool earlyInit = vm.EarlyInit();
				if (earlyInit)
				{
					await DisplayObjectsOfCurrentVM(vm);
				}
				await vm.SetIsVisible(true);
				if (!earlyInit)
				{
					await DisplayObjectsOfCurrentVM(vm);
				}
			}
		}

		private string GetActiveNextCaption(ITypeSafeChain c) => ActiveVM.ChainValue(c)?.CustomNextCaption.ChainValue(c);

		private string GetActiveIssues(ITypeSafeChain c) => ActiveVM.ChainValue(c)?.Issues.ChainValue(c);

		private IPropertyByType<ToolViewModelBase> GetActiveVMProperty() => ActiveVM;

		private IPropertyByType<bool> GetActiveDisableViewButtons() => ActiveVM.Value?.DisableViewButtons;

		private TabViewModelBase CreateTabVMFromExpand(IExpandVM ex) => new ExpandTabVM(this, ex);

		/// <summary>
		/// Reacts to a rebuilt tab list with the index unchanged, using the same focus rules as
		/// `FocusToTabAsync`. Panel focus changes run on a background task that is not awaited.
		/// </summary>
		private void OnAvailableTabsChanged(List<TabViewModelBase> list)
		{
			int selection = SelectedTabIndex.Value;
			TabViewModelBase lastFocus = _focusedTab.Value;
			TabViewModelBase focus = selection >= 0 && selection < list.Count ? list[selection] : null;
			if (focus != null && focus.Focusable) _focusedTab.Set(focus, false, true, true);
			focus = _focusedTab.Value;
			for (int i = 0; i < list.Count; i++)
			{
				list[i].Selected.Set(i == selection, false, true, true);
			}
			if (focus == lastFocus) return;

			_ = Task.Run(async () =>
			{
				bool found = false;
				for (int i = 0; i < list.Count; i++)
				{
					TabViewModelBase tab = list[i];
					tab.Selected.Set(i == selection, false, true, true);
					if (tab is ExpandTabVM expandTab)
					{
						if (tab != focus)
						{
							await expandTab.Expand.Value.Focused.SetAsync(false, false, true, true);
							if (tab == lastFocus) found = true;
						}
					}
				}
				if (!found && lastFocus is ExpandTabVM expandTabVM)
				{
					await expandTabVM.Expand.Value.Focused.SetAsync(false, false, true, true);
				}
				for (int i = 0; i < list.Count; i++)
				{
					TabViewModelBase tab = list[i];
					tab.Selected.Set(i == selection, false, true, true);
					if (tab is ExpandTabVM expandTab)
					{
						if (expandTab == focus)
						{
							await expandTab.Expand.Value.Focused.SetAsync(true, false, true, true);
						}
					}
				}
			});
		}

		private bool GetActiveLicenseProblem(ITypeSafeChain c) => ActiveVM.ChainValue(c)?.LicenseProblem.ChainValueOrNull(c) ?? false;

		private string GetActiveLicenseProblemDescription(ITypeSafeChain c) => ActiveVM.ChainValue(c)?.LicenseProblemDescription.ChainValue(c);

		private string GetSymbolImagePath(ToolViewModelBase activeVM, Step currentStep)
		{
			// Falls back from the active view model's icon to the step's breadcrumb icon, and then
			// to the generic wizard icon.
			string path = RemoveMissingIcons(activeVM?.SymbolImagePath.Value);
			if (path is null)
			{
				path = RemoveMissingIcons(currentStep?.Breadcrumb?.IconPath.Value) ?? AsyncTasks.GetImagePath("WizardIcon");
			}
			return path;
		}

		/// <summary>
		/// A focused tab that is not an expand tab yields null.
		/// </summary>
		private IExpandVM GetFocusedExpand(ITypeSafeChain c) => (_focusedTab.ChainValue(c) as ExpandTabVM)?.Expand.ChainValue(c);

		private ISyncPropertyByType<int> GetFlipMaxIndex(ITypeSafeChain c) => _actualFlipEntity.ChainValue(c)?.AdapterMaxIndex;

		private ISyncPropertyByType<string> GetFlipTextLabel(ITypeSafeChain c) => _actualFlipEntity.ChainValue(c)?.AdapterTextLabel;

		private IAsyncPropertyByType<int> GetFlipSelectedIndex(ITypeSafeChain c) => _actualFlipEntity.ChainValue(c)?.AdapterSelectedIndex;

		/// <summary>
		/// With no flip entity, switching is reported as impossible.
		/// </summary>
		private bool GetFlipCanSwitch(ITypeSafeChain c) => _actualFlipEntity.ChainValue(c)?.CanSwitch.ChainValueOrNull(c) ?? false;
	}
}
