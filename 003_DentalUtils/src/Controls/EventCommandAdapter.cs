/*
 * Lets XAML attach view-model commands to control events through attached properties set on
 * elements. Each command setter stores the value and subscribes its handler only on the
 * null-to-value transition, and unsubscribes on value-to-null. When an event fires, the handler
 * reads the stored value again. A Binding is resolved by asking the element's DataContext, as
 * IPropertyChanged, for the relay command at the binding path, and anything that is not an
 * IRelayCommand makes the handler do nothing. A few properties drive control state directly:
 * numeric filtering, Enter-to-set, DataGrid sort state, tree expansion, collapse glyphs, menu
 * icons, focus and web view teardown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.WorkTypes.Json;

using CommunityToolkit.WinUI.UI.Controls;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Storage;
using Windows.System;



namespace Dental.Utils.Controls;

/// <summary>
/// All members are static. Per-element state lives in the attached property values, except the
/// scroll viewer size history kept in Sizes.
/// </summary>
public static class EventCommandAdapter
{
	/// <summary>
	/// Parameter handed to the load, unload, double-tap, tap, right-tap, pointer and accelerator
	/// commands. The focus, drag, selection, toggle, text and size handlers pass their own data and
	/// never read it.
	/// </summary>
	public static readonly DependencyProperty CommandParameterProperty =
		DependencyProperty.Register(
			"CommandParameter",
			typeof(object),
			typeof(FrameworkElement),
			new PropertyMetadata(null));
	public static object GetCommandParameter(DependencyObject obj) => obj.GetValue(CommandParameterProperty);
	/// <summary>
	/// When handed a Binding whose path is empty, it stores the element itself instead of the
	/// binding, so commands reading the parameter receive that element. Any other value, including
	/// null, is stored as given.
	/// </summary>
	public static void SetCommandParameter(DependencyObject obj, object value)
	{
		if (value is Binding bind && String.IsNullOrEmpty(bind.Path?.Path))
		{
			//!!! WinUI bug https://github.com/microsoft/microsoft-ui-xaml/issues/5587
			obj.SetValue(CommandParameterProperty, obj); //workaround
			return;
		}
		obj.SetValue(CommandParameterProperty, value);
	}

	/// <summary>
	/// Registered with object as its type so that XAML can store either a command or a Binding. The
	/// command properties below all share this shape and the same setter pattern.
	/// </summary>
	public static readonly DependencyProperty LoadedCommandProperty =
		DependencyProperty.Register(
			"LoadedCommand",
			typeof(object),
			typeof(FrameworkElement),
			new PropertyMetadata(null));
	public static object GetLoadedCommand(DependencyObject obj) => obj.GetValue(LoadedCommandProperty);
	/// <summary>
	/// Reference comparison with the stored value makes setting the same object again a no-op.
	/// Subscription follows null transitions only: null to command adds the handler, command to
	/// null removes it, and command to another command keeps the existing handler, which re-reads
	/// the property on each event. Targets that are not FrameworkElements just store the value.
	/// </summary>
	public static void SetLoadedCommand(DependencyObject obj, object value)
	{
		object oldValue = GetLoadedCommand(obj);
		if (oldValue == value) return;

		obj.SetValue(LoadedCommandProperty, value);

		if (obj is not FrameworkElement casted) return;

		if (value is null) casted.Loaded -= CastOnLoaded;
		if (oldValue is null) casted.Loaded += CastOnLoaded;

		void CastOnLoaded(object sender, RoutedEventArgs args)
		{
			if (sender is not FrameworkElement casted) return;

			// The command is looked up each time the event fires, so a later DataContext change is
			// honoured. A missing DataContext, or one that is not IPropertyChanged, yields null
			// and the event is ignored.
			object data = GetLoadedCommand(casted);
			if (data is Binding binding) data = (casted.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

			if (data is not IRelayCommand cmd) return;

			cmd.Execute(GetCommandParameter(casted)); //parameter set in xaml
		}
	}

	public static readonly DependencyProperty UnloadedCommandProperty =
		DependencyProperty.Register(
			"UnloadedCommand",
			typeof(object),
			typeof(FrameworkElement),
			new PropertyMetadata(null));
	public static object GetUnloadedCommand(DependencyObject obj) => obj.GetValue(UnloadedCommandProperty);
	/// <summary>
	/// Same null-transition subscription as the loaded command, bound to Unloaded. The command runs
	/// with CommandParameter and Unloaded carries no Handled flag to set.
	/// </summary>
	public static void SetUnloadedCommand(DependencyObject obj, object value)
	{
		object oldValue = GetUnloadedCommand(obj);
		if (oldValue == value) return;

		obj.SetValue(UnloadedCommandProperty, value);

		if (obj is not FrameworkElement casted) return;

		if (value is null) casted.Unloaded -= CastOnUnloaded;
		if (oldValue is null) casted.Unloaded += CastOnUnloaded;

		void CastOnUnloaded(object sender, RoutedEventArgs args)
		{
			if (sender is not FrameworkElement casted) return;

			object data = GetUnloadedCommand(casted);
			if (data is Binding binding) data = (casted.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

			if (data is not IRelayCommand cmd) return;

			cmd.Execute(GetCommandParameter(casted)); //parameter set in xaml
		}
	}

	public static readonly DependencyProperty DoubleClickCommandProperty =
		DependencyProperty.Register(
			"DoubleClickCommand",
			typeof(object),
			typeof(FrameworkElement),
			new PropertyMetadata(null));
	public static object GetDoubleClickCommand(DependencyObject obj) => obj.GetValue(DoubleClickCommandProperty);
	public static void SetDoubleClickCommand(DependencyObject obj, object value)
	{
		object oldValue = GetDoubleClickCommand(obj);
		if (oldValue == value) return;

		obj.SetValue(DoubleClickCommandProperty, value);

		if (obj is not FrameworkElement casted) return;

		if (value is null) casted.DoubleTapped -= CastOnDoubleTapped;
		if (oldValue is null) casted.DoubleTapped += CastOnDoubleTapped;

		void CastOnDoubleTapped(object sender, DoubleTappedRoutedEventArgs args)
		{
			if (sender is not FrameworkElement casted) return;

			object data = GetDoubleClickCommand(casted);
			if (data is Binding binding) data = (casted.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

			if (data is not IRelayCommand cmd) return;

			// Handled is set only after a command resolved, so an element without a usable command
			// lets the event keep routing to its ancestors. The tap, right-tap and pointer
			// handlers below follow the same rule.
			args.Handled = true;
			cmd.Execute(GetCommandParameter(casted)); //parameter set in xaml
		}
	}

	public static readonly DependencyProperty TappedCommandProperty =
		DependencyProperty.Register(
			"TappedCommand",
			typeof(object),
			typeof(FrameworkElement),
			new PropertyMetadata(null));
	public static object GetTappedCommand(DependencyObject obj) => obj.GetValue(TappedCommandProperty);
	public static void SetTappedCommand(DependencyObject obj, object value)
	{
		object oldValue = GetTappedCommand(obj);
		if (oldValue == value) return;

		obj.SetValue(TappedCommandProperty, value);

		if (obj is not FrameworkElement casted) return;

		if (value is null) casted.Tapped -= CastOnTapped;
		if (oldValue is null) casted.Tapped += CastOnTapped;

		void CastOnTapped(object sender, TappedRoutedEventArgs args)
		{
			if (sender is not FrameworkElement casted) return;

			object data = GetTappedCommand(casted);
			if (data is Binding binding) data = (casted.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

			if (data is not IRelayCommand cmd) return;

			args.Handled = true;
			cmd.Execute(GetCommandParameter(casted)); //parameter set in xaml
		}
	}

	public static readonly DependencyProperty RightClickCommandProperty =
		DependencyProperty.Register(
			"RightClickCommand",
			typeof(object),
			typeof(FrameworkElement),
			new PropertyMetadata(null));
	public static object GetRightClickCommand(DependencyObject obj) => obj.GetValue(RightClickCommandProperty);
	public static void SetRightClickCommand(DependencyObject obj, object value)
	{
		object oldValue = GetRightClickCommand(obj);
		if (oldValue == value) return;

		obj.SetValue(RightClickCommandProperty, value);

		if (obj is not FrameworkElement casted) return;

		if (value is null) casted.RightTapped -= CastOnRightTapped;
		if (oldValue is null) casted.RightTapped += CastOnRightTapped;

		void CastOnRightTapped(object sender, RightTappedRoutedEventArgs args)
		{
			if (sender is not FrameworkElement casted) return;

			object data = GetRightClickCommand(casted);
			if (data is Binding binding) data = (casted.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

			if (data is not IRelayCommand cmd) return;

			args.Handled = true;
			cmd.Execute(GetCommandParameter(casted)); //parameter set in xaml
		}
	}

	public static readonly DependencyProperty EnteredCommandProperty =
		DependencyProperty.Register(
			"EnteredCommand",
			typeof(object),
			typeof(FrameworkElement),
			new PropertyMetadata(null));
	public static object GetEnteredCommand(DependencyObject obj) => obj.GetValue(EnteredCommandProperty);
	public static void SetEnteredCommand(DependencyObject obj, object value)
	{
		object oldValue = GetEnteredCommand(obj);
		if (oldValue == value) return;

		obj.SetValue(EnteredCommandProperty, value);

		if (obj is not FrameworkElement casted) return;

		if (value is null) casted.PointerEntered -= CastOnPointerEntered;
		if (oldValue is null) casted.PointerEntered += CastOnPointerEntered;

		// Runs on every pointer entry and marks the event handled, which stops it from bubbling to
		// ancestors' normal handlers.
		void CastOnPointerEntered(object sender, PointerRoutedEventArgs args)
		{
			if (sender is not FrameworkElement casted) return;

			object data = GetEnteredCommand(casted);
			if (data is Binding binding) data = (casted.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

			if (data is not IRelayCommand cmd) return;

			args.Handled = true;
			cmd.Execute(GetCommandParameter(casted)); //parameter set in xaml
		}
	}

	public static readonly DependencyProperty ExitedCommandProperty =
		DependencyProperty.Register(
			"ExitedCommand",
			typeof(object),
			typeof(FrameworkElement),
			new PropertyMetadata(null));
	public static object GetExitedCommand(DependencyObject obj) => obj.GetValue(ExitedCommandProperty);
	public static void SetExitedCommand(DependencyObject obj, object value)
	{
		object oldValue = GetExitedCommand(obj);
		if (oldValue == value) return;

		obj.SetValue(ExitedCommandProperty, value);

		if (obj is not FrameworkElement casted) return;

		if (value is null) casted.PointerExited -= CastOnPointerExited;
		if (oldValue is null) casted.PointerExited += CastOnPointerExited;

		void CastOnPointerExited(object sender, PointerRoutedEventArgs args)
		{
			if (sender is not FrameworkElement casted) return;

			object data = GetExitedCommand(casted);
			if (data is Binding binding) data = (casted.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

			if (data is not IRelayCommand cmd) return;

			args.Handled = true;
			cmd.Execute(GetCommandParameter(casted)); //parameter set in xaml
		}
	}

	public static readonly DependencyProperty PressedCommandProperty =
		DependencyProperty.Register(
			"PressedCommand",
			typeof(object),
			typeof(FrameworkElement),
			new PropertyMetadata(null));
	public static object GetPressedCommand(DependencyObject obj) => obj.GetValue(PressedCommandProperty);
	public static void SetPressedCommand(DependencyObject obj, object value)
	{
		object oldValue = GetPressedCommand(obj);
		if (oldValue == value) return;

		obj.SetValue(PressedCommandProperty, value);

		if (obj is not FrameworkElement casted) return;

		if (value is null) casted.PointerPressed -= CastOnPressed;
		if (oldValue is null) casted.PointerPressed += CastOnPressed;

		void CastOnPressed(object sender, PointerRoutedEventArgs args)
		{
			if (sender is not FrameworkElement casted) return;

			object data = GetPressedCommand(casted);
			if (data is Binding binding) data = (casted.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

			if (data is not IRelayCommand cmd) return;

			args.Handled = true;
			cmd.Execute(GetCommandParameter(casted)); //parameter set in xaml
		}
	}

	public static readonly DependencyProperty ItemTappedCommandProperty =
		DependencyProperty.Register(
			"ItemTappedCommand",
			typeof(object),
			typeof(Selector),
			new PropertyMetadata(null));
	public static object GetItemTappedCommand(DependencyObject obj) => obj.GetValue(ItemTappedCommandProperty);
	/// <summary>
	/// Acts only on Selector targets. Unlike the plain tap command, it ignores CommandParameter and
	/// sends whatever SelectedItem holds when Tapped is raised, which is null if nothing is
	/// selected.
	/// </summary>
	public static void SetItemTappedCommand(DependencyObject obj, object value)
	{
		object oldValue = GetItemTappedCommand(obj);
		if (oldValue == value) return;

		obj.SetValue(ItemTappedCommandProperty, value);

		if (obj is not Selector casted) return;

		if (value is null) casted.Tapped -= CastOnItemTapped;
		if (oldValue is null) casted.Tapped += CastOnItemTapped;

		void CastOnItemTapped(object sender, TappedRoutedEventArgs args)
		{
			if (sender is not Selector casted) return;

			object data = GetItemTappedCommand(casted);
			if (data is Binding binding) data = (casted.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

			if (data is not IRelayCommand cmd) return;

			args.Handled = true;
			cmd.Execute(casted.GetValue(Selector.SelectedItemProperty));
		}
	}

	public static readonly DependencyProperty ManipulationDeltaCommandProperty =
		DependencyProperty.Register(
			"ManipulationDeltaCommand",
			typeof(object),
			typeof(FrameworkElement),
			new PropertyMetadata(null));
	public static object GetManipulationDeltaCommand(DependencyObject obj) => obj.GetValue(ManipulationDeltaCommandProperty);
	public static void SetManipulationDeltaCommand(DependencyObject obj, object value)
	{
		object oldValue = GetManipulationDeltaCommand(obj);
		if (oldValue == value) return;

		obj.SetValue(ManipulationDeltaCommandProperty, value);

		if (obj is not FrameworkElement casted) return;

		if (value is null) casted.ManipulationDelta -= CastOnManipulationDelta;
		if (oldValue is null) casted.ManipulationDelta += CastOnManipulationDelta;

		// The command receives the raw ManipulationDelta args, with their translation, scale and
		// rotation deltas, and the event is marked handled.
		void CastOnManipulationDelta(object sender, ManipulationDeltaRoutedEventArgs args)
		{
			if (sender is not FrameworkElement casted) return;

			object data = GetManipulationDeltaCommand(casted);
			if (data is Binding binding) data = (casted.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

			if (data is not IRelayCommand cmd) return;

			args.Handled = true;
			cmd.Execute(args);
		}
	}

	/// <summary>
	/// Key that AcceleratorKeyCommand listens for. It defaults to Enter.
	/// </summary>
	public static readonly DependencyProperty AcceleratorKeyProperty =
		DependencyProperty.Register(
			"AcceleratorKey",
			typeof(VirtualKey),
			typeof(FrameworkElement),
			new PropertyMetadata(VirtualKey.Enter, (o, args) =>
			{
				if(args.NewValue is VirtualKey casted)
					SetAcceleratorKey(o, casted);
			}));
	public static VirtualKey GetAcceleratorKey(DependencyObject obj) => (VirtualKey)obj.GetValue(AcceleratorKeyProperty);
	public static void SetAcceleratorKey(DependencyObject obj, VirtualKey value) => obj.SetValue(AcceleratorKeyProperty, value);

	/// <summary>
	/// Modifier flags that must match the pressed ones exactly. They default to None.
	/// </summary>
	public static readonly DependencyProperty AcceleratorKeyModifiersProperty =
		DependencyProperty.Register(
			"AcceleratorKeyModifiers",
			typeof(VirtualKeyModifiers),
			typeof(FrameworkElement),
			new PropertyMetadata(VirtualKeyModifiers.None, (o, args) =>
			{
				if(args.NewValue is VirtualKeyModifiers casted)
					SetAcceleratorKeyModifiers(o, casted);
			}));
	public static VirtualKeyModifiers GetAcceleratorKeyModifiers(DependencyObject obj) => (VirtualKeyModifiers)obj.GetValue(AcceleratorKeyModifiersProperty);
	public static void SetAcceleratorKeyModifiers(DependencyObject obj, VirtualKeyModifiers value) => obj.SetValue(AcceleratorKeyModifiersProperty, value);

	public static readonly DependencyProperty AcceleratorKeyCommandProperty =
		DependencyProperty.Register(
			"AcceleratorKeyCommand",
			typeof(object),
			typeof(FrameworkElement),
			new PropertyMetadata(null));
	public static object GetAcceleratorKeyCommand(DependencyObject obj) => obj.GetValue(AcceleratorKeyCommandProperty);
	/// <summary>
	/// Hooks ProcessKeyboardAccelerators, so key presses reach the handler through the keyboard
	/// accelerator processing of this element.
	/// </summary>
	public static void SetAcceleratorKeyCommand(DependencyObject obj, object value)
	{
		object oldValue = GetAcceleratorKeyCommand(obj);
		if (oldValue == value) return;

		obj.SetValue(AcceleratorKeyCommandProperty, value);

		if (obj is not FrameworkElement casted) return;

		if (value is null) casted.ProcessKeyboardAccelerators -= OnAcceleratorKeyCommand;
		if (oldValue is null) casted.ProcessKeyboardAccelerators += OnAcceleratorKeyCommand;

		void OnAcceleratorKeyCommand(UIElement sender, ProcessKeyboardAcceleratorEventArgs args)
		{
			// Key and modifiers are read on every press and compared for exact equality. Example:
			// with key S and modifiers Control, Ctrl+S runs the command but Ctrl+Shift+S does not,
			// because the modifier flags differ.
			if (args.Key != GetAcceleratorKey(obj) || args.Modifiers != GetAcceleratorKeyModifiers(obj)) return;

			if (sender is not FrameworkElement casted) return;

			object data = GetAcceleratorKeyCommand(casted);
			if (data is Binding binding) data = (casted.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

			if (data is not IRelayCommand cmd) return;

			args.Handled = true;
			cmd.Execute(GetCommandParameter(casted)); //parameter set in xaml
		}
	}

	public static readonly DependencyProperty GotFocusCommandProperty =
		DependencyProperty.Register(
			"GotFocusCommand",
			typeof(object),
			typeof(FrameworkElement),
			new PropertyMetadata(null));
	public static object GetGotFocusCommand(DependencyObject obj) => obj.GetValue(GotFocusCommandProperty);
	public static void SetGotFocusCommand(DependencyObject obj, object value)
	{
		object oldValue = GetGotFocusCommand(obj);
		if (oldValue == value) return;

		obj.SetValue(GotFocusCommandProperty, value);

		if (obj is not FrameworkElement casted) return;

		if (value is null) casted.GotFocus -= CastOnGotFocus;
		if (oldValue is null) casted.GotFocus += CastOnGotFocus;

		// Sends the element itself as the parameter and leaves the event unhandled, so focus
		// handling elsewhere still sees it. The lost-focus handler below does the same.
		void CastOnGotFocus(object sender, RoutedEventArgs args)
		{
			if (sender is not FrameworkElement casted) return;

			object data = GetGotFocusCommand(casted);
			if (data is Binding binding) data = (casted.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

			if (data is not IRelayCommand cmd) return;

			cmd.Execute(casted);
		}
	}

	public static readonly DependencyProperty LostFocusCommandProperty =
		DependencyProperty.Register(
			"LostFocusCommand",
			typeof(object),
			typeof(FrameworkElement),
			new PropertyMetadata(null));
	public static object GetLostFocusCommand(DependencyObject obj) => obj.GetValue(LostFocusCommandProperty);
	public static void SetLostFocusCommand(DependencyObject obj, object value)
	{
		object oldValue = GetLostFocusCommand(obj);
		if (oldValue == value) return;

		obj.SetValue(LostFocusCommandProperty, value);

		if (obj is not FrameworkElement casted) return;

		if (value is null) casted.LostFocus -= CastOnLostFocus;
		if (oldValue is null) casted.LostFocus += CastOnLostFocus;

		void CastOnLostFocus(object sender, RoutedEventArgs args)
		{
			if (sender is not FrameworkElement casted) return;

			object data = GetLostFocusCommand(casted);
			if (data is Binding binding) data = (casted.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

			if (data is not IRelayCommand cmd) return;

			cmd.Execute(casted);
		}
	}

	public static readonly DependencyProperty DragOverCommandProperty =
		DependencyProperty.Register(
			"DragOverCommand",
			typeof(object),
			typeof(FrameworkElement),
			new PropertyMetadata(null));
	public static object GetDragOverCommand(DependencyObject obj) => obj.GetValue(DragOverCommandProperty);
	public static void SetDragOverCommand(DependencyObject obj, object value)
	{
		object oldValue = GetDragOverCommand(obj);
		if (oldValue == value) return;

		obj.SetValue(DragOverCommandProperty, value);

		if (obj is not FrameworkElement casted) return;

		if (value is null) casted.DragOver -= CastOnDragOver;
		if (oldValue is null) casted.DragOver += CastOnDragOver;

		// Passes the DragEventArgs themselves, so the command can read the dragged data or change
		// the args. An exception from the command is logged instead of escaping the event handler.
		// Drop, DragEnter and DragLeave below work the same way.
		void CastOnDragOver(object sender, DragEventArgs args)
		{
			if (sender is not FrameworkElement casted) return;

			object data = GetDragOverCommand(casted);
			if (data is Binding binding) data = (casted.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

			if (data is not IRelayCommand cmd) return;

			try
			{
				cmd.Execute(args);
			}
			catch (Exception exc)
			{
				RunningLog.Instance.LogException(exc);
			}
		}
	}

	public static readonly DependencyProperty DropCommandProperty =
		DependencyProperty.Register(
			"DropCommand",
			typeof(object),
			typeof(FrameworkElement),
			new PropertyMetadata(null));
	public static object GetDropCommand(DependencyObject obj) => obj.GetValue(DropCommandProperty);
	public static void SetDropCommand(DependencyObject obj, object value)
	{
		object oldValue = GetDropCommand(obj);
		if (oldValue == value) return;

		obj.SetValue(DropCommandProperty, value);

		if (obj is not FrameworkElement casted) return;

		if (value is null) casted.Drop -= CastOnDrop;
		if (oldValue is null) casted.Drop += CastOnDrop;

		void CastOnDrop(object sender, DragEventArgs args)
		{
			if (sender is not FrameworkElement casted) return;

			object data = GetDropCommand(casted);
			if (data is Binding binding) data = (casted.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

			if (data is not IRelayCommand cmd) return;

			try
			{
				cmd.Execute(args);
			}
			catch (Exception exc)
			{
				RunningLog.Instance.LogException(exc);
			}
		}
	}

	public static readonly DependencyProperty DragEnterCommandProperty =
		DependencyProperty.Register(
			"DragEnterCommand",
			typeof(object),
			typeof(FrameworkElement),
			new PropertyMetadata(null));
	public static object GetDragEnterCommand(DependencyObject obj) => obj.GetValue(DragEnterCommandProperty);
	public static void SetDragEnterCommand(DependencyObject obj, object value)
	{
		object oldValue = GetDragEnterCommand(obj);
		if (oldValue == value) return;

		obj.SetValue(DragEnterCommandProperty, value);

		if (obj is not FrameworkElement casted) return;

		if (value is null) casted.DragEnter -= CastOnDragEnter;
		if (oldValue is null) casted.DragEnter += CastOnDragEnter;

		void CastOnDragEnter(object sender, DragEventArgs args)
		{
			if (sender is not FrameworkElement casted) return;

			object data = GetDragEnterCommand(casted);
			if (data is Binding binding) data = (casted.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

			if (data is not IRelayCommand cmd) return;

			try
			{
				cmd.Execute(args);
			}
			catch (Exception exc)
			{
				RunningLog.Instance.LogException(exc);
			}
		}
	}

	public static readonly DependencyProperty DragLeaveCommandProperty =
		DependencyProperty.Register(
			"DragLeaveCommand",
			typeof(object),
			typeof(FrameworkElement),
			new PropertyMetadata(null));
	public static object GetDragLeaveCommand(DependencyObject obj) => obj.GetValue(DragLeaveCommandProperty);
	public static void SetDragLeaveCommand(DependencyObject obj, object value)
	{
		object oldValue = GetDragLeaveCommand(obj);
		if (oldValue == value) return;

		obj.SetValue(DragLeaveCommandProperty, value);

		if (obj is not FrameworkElement casted) return;

		if (value is null) casted.DragLeave -= CastOnDragLeave;
		if (oldValue is null) casted.DragLeave += CastOnDragLeave;

		void CastOnDragLeave(object sender, DragEventArgs args)
		{
			if (sender is not FrameworkElement casted) return;

			object data = GetDragLeaveCommand(casted);
			if (data is Binding binding) data = (casted.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

			if (data is not IRelayCommand cmd) return;

			try
			{
				cmd.Execute(args);
			}
			catch (Exception exc)
			{
				RunningLog.Instance.LogException(exc);
			}
		}
	}

	public static readonly DependencyProperty PastedTextCommandProperty =
		DependencyProperty.Register(
			"PastedTextCommand",
			typeof(object),
			typeof(TextBox),
			new PropertyMetadata(null));
	public static object GetPastedTextCommand(DependencyObject obj) => obj.GetValue(PastedTextCommandProperty);
	/// <summary>
	/// Only TextBox targets are hooked. The handler claims a paste only when the clipboard offers
	/// text, so other pastes fall through to the box's default behaviour.
	/// </summary>
	public static void SetPastedTextCommand(DependencyObject obj, object value)
	{
		object oldValue = GetPastedTextCommand(obj);
		if (oldValue == value) return;

		obj.SetValue(PastedTextCommandProperty, value);

		if (obj is not TextBox casted) return;

		if (value is null) casted.Paste -= CastOnPasted;
		if (oldValue is null) casted.Paste += CastOnPasted;


		void CastOnPasted(object sender, TextControlPasteEventArgs args)
		{
			if (sender is not TextBox senderCast) return;

			object data = GetPastedTextCommand(senderCast);
			if (data is Binding binding) data = (senderCast.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

			if (data is not IRelayCommand casted) return;
			try
			{
				// Clipboard access can throw. The outer catch logs that, and because Handled is
				// set only after the text check, the default paste then still proceeds.
				DataPackageView dataPackageView = Clipboard.GetContent();

				if (dataPackageView.Contains(StandardDataFormats.Text))
				{
					// Marking the event handled stops the box's own paste. The whole Text is then
					// replaced rather than inserted at the caret. Example: the box holds "abc",
					// the clipboard holds "12", and after the paste the box shows "12".
					args.Handled = true;
					_ = Task.Run(async () =>
					{
						try
						{
							// The text is read on a worker thread. Its assignment to the box is
							// posted to the UI thread without waiting, and the command runs on the
							// worker with the same text, so it may run before the box shows it.
							string text = await dataPackageView.GetTextAsync();
							AsyncTasks.RunInUINoWait(() => senderCast.Text = text);
							casted.Execute(text);
						}
						catch (Exception exc)
						{
							RunningLog.Instance.LogException(exc);
						}
					});
				}
			}
			catch (Exception exc)
			{
				RunningLog.Instance.LogException(exc);
			}
		}
	}

	public static readonly DependencyProperty CutTextCommandProperty =
		DependencyProperty.Register(
			"CutTextCommand",
			typeof(object),
			typeof(TextBox),
			new PropertyMetadata(null));
	public static object GetCutTextCommand(DependencyObject obj) => obj.GetValue(CutTextCommandProperty);
	public static void SetCutTextCommand(DependencyObject obj, object value)
	{
		object oldValue = GetCutTextCommand(obj);
		if (oldValue == value) return;

		obj.SetValue(CutTextCommandProperty, value);

		if (obj is not TextBox casted) return;

		if (value is null) casted.CuttingToClipboard -= CastOnCut;
		if (oldValue is null) casted.CuttingToClipboard += CastOnCut;

		void CastOnCut(TextBox sender, TextControlCuttingToClipboardEventArgs args)
		{
			if (sender is not TextBox senderCast) return;

			object data = GetCutTextCommand(senderCast);
			if (data is Binding binding) data = (senderCast.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

			if (data is not IRelayCommand casted) return;
			try
			{
				// Reads the clipboard as it is when the event fires; the command runs only when it
				// already holds text.
				DataPackageView dataPackageView = Clipboard.GetContent();

				if (dataPackageView.Contains(StandardDataFormats.Text))
				{
					// The event is left unhandled so the box performs its own cut; the command
					// receives the selected text.
					string selected = senderCast.SelectedText;
					// SelectedText is read on the UI thread before the task starts, so the worker
					// never touches the TextBox. The command then runs off the UI thread with that
					// text.
					_ = Task.Run(() =>
					{
						try
						{
							string text = selected;
							casted.Execute(text);
						}
						catch (Exception exc)
						{
							RunningLog.Instance.LogException(exc);
						}
					});
				}
			}
			catch (Exception exc)
			{
				RunningLog.Instance.LogException(exc);
			}
		}
	}

	public static readonly DependencyProperty CopyTextCommandProperty =
		DependencyProperty.Register(
			"CopyTextCommand",
			typeof(object),
			typeof(TextBox),
			new PropertyMetadata(null));
	public static object GetCopyTextCommand(DependencyObject obj) => obj.GetValue(CopyTextCommandProperty);
	public static void SetCopyTextCommand(DependencyObject obj, object value)
	{
		object oldValue = GetCopyTextCommand(obj);
		if (oldValue == value) return;

		obj.SetValue(CopyTextCommandProperty, value);

		if (obj is not TextBox casted) return;

		if (value is null) casted.CopyingToClipboard -= CastOnCopy;
		if (oldValue is null) casted.CopyingToClipboard += CastOnCopy;

		// Same flow as the cut handler: the clipboard must already hold text, the event stays
		// unhandled so the box copies as usual, and the command gets the selection on a worker
		// thread.
		void CastOnCopy(TextBox sender, TextControlCopyingToClipboardEventArgs args)
		{
			if (sender is not TextBox senderCast) return;

			object data = GetCopyTextCommand(senderCast);
			if (data is Binding binding) data = (senderCast.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

			if (data is not IRelayCommand casted) return;
			try
			{
				DataPackageView dataPackageView = Clipboard.GetContent();

				if (dataPackageView.Contains(StandardDataFormats.Text))
				{
					// Captured before Task.Run. With no selection this is an empty string, and the
					// command still runs with it.
					string selected = senderCast.SelectedText;
					_ = Task.Run(() =>
					{
						try
						{
							string text = selected;
							casted.Execute(text);
						}
						catch (Exception exc)
						{
							RunningLog.Instance.LogException(exc);
						}
					});
				}
			}
			catch (Exception exc)
			{
				RunningLog.Instance.LogException(exc);
			}
		}
	}

	public static readonly DependencyProperty NumericOnlyTextCommandProperty =
		DependencyProperty.Register(
			"NumericOnlyTextCommand",
			typeof(object),
			typeof(TextBox),
			new PropertyMetadata(null));
	public static object GetNumericOnlyTextCommand(DependencyObject obj) => obj.GetValue(NumericOnlyTextCommandProperty);
	/// <summary>
	/// The stored value only switches the filter on. No command is ever executed, and the value is
	/// never read by the handler.
	/// </summary>
	public static void SetNumericOnlyTextCommand(DependencyObject obj, object value)
	{
		object oldValue = GetNumericOnlyTextCommand(obj);
		if (oldValue == value) return;

		obj.SetValue(NumericOnlyTextCommandProperty, value);

		if (obj is not TextBox casted) return;

		if (value is null) casted.BeforeTextChanging -= CastOnNumericOnly;
		if (oldValue is null) casted.BeforeTextChanging += CastOnNumericOnly;

		void CastOnNumericOnly(TextBox sender, TextBoxBeforeTextChangingEventArgs args)
		{
			// Empty text is always allowed, so the user can clear the box.
			if (String.IsNullOrEmpty(args.NewText)) return;

			// Cancels any edit whose resulting text AsUIDouble returns null for, keeping the
			// previous text. Example: from "12", typing "5" gives "12.5" only if that parses; if
			// AsUIDouble returns null for "12x", that keystroke is dropped.
			args.Cancel = Conversions.AsUIDouble(args.NewText) == null;
		}
	}

	public static readonly DependencyProperty EnterSetsPropertyProperty =
		DependencyProperty.Register(
			"EnterSetsProperty",
			typeof(object),
			typeof(TextBox),
			new PropertyMetadata(null));
	public static object GetEnterSetsProperty(DependencyObject obj) => obj.GetValue(EnterSetsPropertyProperty);
	/// <summary>
	/// Any non-null value turns the behaviour on. The handler re-reads the value on each Enter to
	/// find the property it writes to.
	/// </summary>
	public static void SetEnterSetsProperty(DependencyObject obj, object value)
	{
		object oldValue = GetEnterSetsProperty(obj);
		if (oldValue == value) return;

		obj.SetValue(EnterSetsPropertyProperty, value);

		if (obj is not TextBox casted) return;

		if (value is null) casted.PreviewKeyDown -= CastOnKey;
		if (oldValue is null) casted.PreviewKeyDown += CastOnKey;

		void CastOnKey(object sender, KeyRoutedEventArgs args)
		{
			if (sender is not TextBox senderCast) return;

			// Only Enter acts; every other key passes through untouched.
			if (args.Key != VirtualKey.Enter) return;

			// Enter is consumed before the target is checked, so even a box whose target matches
			// none of the types below never receives Enter.
			args.Handled = true;

			object data = GetEnterSetsProperty(senderCast);
			// A Binding resolves through GetRelayCommand as the command properties do, but the
			// result is then tested against property interfaces rather than IRelayCommand.
			if (data is Binding binding) data = (senderCast.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

			// Types are tried in a fixed order: string, decimal, double, the numeric field, int,
			// then uint, with sync before async for each. The first match wins and returns, so
			// later parses never run for it.
			if (data is ISyncPropertyByType<string> castedS)
			{
				castedS.Set(senderCast.Text, false, true, true);
				return;
			}
			if (data is IAsyncPropertyByType<string> castedAsyncS)
			{
				// Text is captured on the UI thread so the background SetAsync call never reads
				// the TextBox.
				string text = senderCast.Text;
				_ = Task.Run(() => castedAsyncS.SetAsync(text, false, true, true));
				return;
			}

			// Parsed once and shared by the four decimal cases. Nullable targets receive null when
			// parsing fails, which clears them, while non-nullable targets are left unchanged.
			// Example: text "abc" sets a decimal? property to null but leaves a decimal property
			// as it was.
			decimal? value2Set = Conversions.AsUIDecimal(senderCast.Text);
			if (data is ISyncPropertyByType<decimal?> casted2)
			{
				casted2.Set(value2Set, false, true, true);
				return;
			}
			if (data is IAsyncPropertyByType<decimal?> casted2async)
			{
				_ = Task.Run(() => casted2async.SetAsync(value2Set, false, true, true));
				return;
			}

			if (data is ISyncPropertyByType<decimal> casted4)
			{
				if (value2Set.HasValue)
					casted4.Set(value2Set.Value, false, true, true);
				return;
			}
			if (data is IAsyncPropertyByType<decimal> casted4async)
			{
				if (value2Set.HasValue)
					_ = Task.Run(() => casted4async.SetAsync(value2Set.Value, false, true, true));
				return;
			}

			// Same rule for double. The numeric field below also uses this parsed value and is
			// updated only when parsing succeeded.
			double? value4Set = Conversions.AsUIDouble(senderCast.Text);
			if (data is ISyncPropertyByType<double?> casted3)
			{
				casted3.Set(value4Set, false, true, true);
				return;
			}
			if (data is IAsyncPropertyByType<double?> casted3async)
			{
				_ = Task.Run(() => casted3async.SetAsync(value4Set, false, true, true));
				return;
			}

			if (data is ISyncPropertyByType<double> casted6)
			{
				if (value4Set.HasValue)
					casted6.Set(value4Set.Value, false, true, true);
				return;
			}
			if (data is IAsyncPropertyByType<double> casted6async)
			{
				if (value4Set.HasValue)
					_ = Task.Run(() => casted6async.SetAsync(value4Set.Value, false, true, true));
				return;
			}

			// A DentalNumericField gets the parsed double through ValidatedValue instead of a Set
			// call.
			if (data is DentalNumericField casted7)
			{
				if (value4Set.HasValue)
					casted7.ValidatedValue = value4Set.Value;
				return;
			}

			// Integers are parsed with AsInt, not with the AsUI parsers used for decimal and
			// double. The null-versus-unchanged rule is the same as above.
			int? value3Set = Conversions.AsInt(senderCast.Text);
			if (data is ISyncPropertyByType<int?> casted10)
			{
				casted10.Set(value3Set, false, true, true);
				return;
			}
			if (data is IAsyncPropertyByType<int?> casted10async)
			{
				_ = Task.Run(() => casted10async.SetAsync(value3Set, false, true, true));
				return;
			}

			if (data is ISyncPropertyByType<int> casted5)
			{
				if (value3Set.HasValue)
					casted5.Set(value3Set.Value, false, true, true);
				return;
			}
			if (data is IAsyncPropertyByType<int> casted5async)
			{
				if (value3Set.HasValue)
					_ = Task.Run(() => casted5async.SetAsync(value3Set.Value, false, true, true));
				return;
			}

			// Last group. A target that matches none of the types is silently ignored, with Enter
			// already consumed.
			uint? value5Set = Conversions.AsUInt(senderCast.Text);
			if (data is ISyncPropertyByType<uint?> casted8)
			{
				casted8.Set(value5Set, false, true, true);
				return;
			}
			if (data is IAsyncPropertyByType<uint?> casted8async)
			{
				_ = Task.Run(() => casted8async.SetAsync(value5Set, false, true, true));
				return;
			}

			if (data is ISyncPropertyByType<uint> casted9)
			{
				if (value5Set.HasValue)
					casted9.Set(value5Set.Value, false, true, true);
				return;
			}
			if (data is IAsyncPropertyByType<uint> casted9async)
			{
				if (value5Set.HasValue)
					_ = Task.Run(() => casted9async.SetAsync(value5Set.Value, false, true, true));
				return;
			}
		}
	}

	public static readonly DependencyProperty QueryCommandProperty =
		DependencyProperty.Register(
			"QueryCommand",
			typeof(object),
			typeof(AutoSuggestBox),
			new PropertyMetadata(null));
	public static object GetQueryCommand(DependencyObject obj) => obj.GetValue(QueryCommandProperty);
	public static void SetQueryCommand(DependencyObject obj, object value)
	{
		object oldValue = GetQueryCommand(obj);
		if (oldValue == value) return;

		obj.SetValue(QueryCommandProperty, value);

		if (obj is not AutoSuggestBox casted) return;

		if (value is null) casted.QuerySubmitted -= CastOnQuerySubmitted;
		if (oldValue is null) casted.QuerySubmitted += CastOnQuerySubmitted;

		// Sends args.QueryText, the text in the box when the query was submitted, as the command
		// parameter.
		void CastOnQuerySubmitted(object sender, AutoSuggestBoxQuerySubmittedEventArgs args)
		{
			if (sender is not AutoSuggestBox casted) return;

			object data = GetQueryCommand(casted);
			if (data is Binding binding) data = (casted.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

			if (data is not IRelayCommand cmd) return;

			cmd.Execute(args.QueryText);
		}
	}

	public static readonly DependencyProperty SuggestionCommandProperty =
		DependencyProperty.Register(
			"SuggestionCommand",
			typeof(object),
			typeof(AutoSuggestBox),
			new PropertyMetadata(null));
	public static object GetSuggestionCommand(DependencyObject obj) => obj.GetValue(SuggestionCommandProperty);
	public static void SetSuggestionCommand(DependencyObject obj, object value)
	{
		object oldValue = GetSuggestionCommand(obj);
		if (oldValue == value) return;

		obj.SetValue(SuggestionCommandProperty, value);

		if (obj is not AutoSuggestBox casted) return;

		if (value is null) casted.SuggestionChosen -= CastOnSuggestionChosen;
		if (oldValue is null) casted.SuggestionChosen += CastOnSuggestionChosen;

		// Sends the chosen suggestion object itself, not its text.
		void CastOnSuggestionChosen(object sender, AutoSuggestBoxSuggestionChosenEventArgs args)
		{
			if (sender is not AutoSuggestBox casted) return;

			object data = GetSuggestionCommand(casted);
			if (data is Binding binding) data = (casted.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

			if (data is not IRelayCommand cmd) return;

			cmd.Execute(args.SelectedItem);
		}
	}

	public static readonly DependencyProperty ItemSelectedCommandProperty =
		DependencyProperty.Register(
			"ItemSelectedCommand",
			typeof(object),
			typeof(Selector),
			new PropertyMetadata(null));
	public static object GetItemSelectedCommand(DependencyObject obj) => obj.GetValue(ItemSelectedCommandProperty);
	public static void SetItemSelectedCommand(DependencyObject obj, object value)
	{
		object oldValue = GetItemSelectedCommand(obj);
		if (oldValue == value) return;

		obj.SetValue(ItemSelectedCommandProperty, value);

		if (obj is not Selector casted) return;

		if (value is null) casted.SelectionChanged -= CastOnItemSelected;
		if (oldValue is null) casted.SelectionChanged += CastOnItemSelected;

		// Sends the single SelectedItem after each selection change, which is null once the
		// selection is cleared.
		void CastOnItemSelected(object sender, SelectionChangedEventArgs args)
		{
			if (sender is not Selector casted) return;

			object data = GetItemSelectedCommand(casted);
			if (data is Binding binding) data = (casted.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

			if (data is not IRelayCommand cmd) return;

			cmd.Execute(casted.GetValue(Selector.SelectedItemProperty));
		}
	}

	public static readonly DependencyProperty SelectionChangedCommandProperty =
		DependencyProperty.Register(
			"SelectionChangedCommand",
			typeof(object),
			typeof(ListViewBase),
			new PropertyMetadata(null));
	public static object GetSelectionChangedCommand(DependencyObject obj) => obj.GetValue(SelectionChangedCommandProperty);
	/// <summary>
	/// Requires a ListViewBase because it passes the SelectedItems list, so the command sees every
	/// selected item in a multi-select list.
	/// </summary>
	public static void SetSelectionChangedCommand(DependencyObject obj, object value)
	{
		object oldValue = GetSelectionChangedCommand(obj);
		if (oldValue == value) return;

		obj.SetValue(SelectionChangedCommandProperty, value);

		if (obj is not ListViewBase casted) return;

		if (value is null) casted.SelectionChanged -= CastOnSelectionChanged;
		if (oldValue is null) casted.SelectionChanged += CastOnSelectionChanged;

		void CastOnSelectionChanged(object sender, SelectionChangedEventArgs args)
		{
			if (sender is not ListViewBase casted) return;

			object data = GetSelectionChangedCommand(casted);
			if (data is Binding binding) data = (casted.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

			if (data is not IRelayCommand cmd) return;

			cmd.Execute(casted.SelectedItems);
		}
	}

	public static readonly DependencyProperty ToggledCommandProperty =
		DependencyProperty.Register(
			"ToggledCommand",
			typeof(object),
			typeof(ToggleButton),
			new PropertyMetadata(null));
	public static object GetToggledCommand(DependencyObject obj) => obj.GetValue(ToggledCommandProperty);
	/// <summary>
	/// Handles both ToggleButton and ToggleSwitch. For ToggleButton the Checked, Unchecked and
	/// Indeterminate events map to true, false and null, and a ToggleSwitch sends IsOn. Example: a
	/// three-state check box moving to indeterminate runs the command with null. These events also
	/// fire when IsChecked changes through code or binding.
	/// </summary>
	public static void SetToggledCommand(DependencyObject obj, object value)
	{
		object oldValue = GetToggledCommand(obj);
		if (oldValue == value) return;

		obj.SetValue(ToggledCommandProperty, value);

		if (obj is ToggleButton cast1)
		{
			if (value is null)
			{
				cast1.Checked -= CastOnChecked;
				cast1.Unchecked -= CastOnUnchecked;
				cast1.Indeterminate -= CastOnIndeterminate;
			}
			if (oldValue is null)
			{
				cast1.Checked += CastOnChecked;
				cast1.Unchecked += CastOnUnchecked;
				cast1.Indeterminate += CastOnIndeterminate;
			}
		}
		if (obj is ToggleSwitch cast2)
		{
			if (value is null)
			{
				cast2.Toggled -= CastOnToggled2;
			}
			if (oldValue is null)
			{
				cast2.Toggled += CastOnToggled2;
			}
		}

		void CastOnChecked(object sender, RoutedEventArgs args)
		{
			if (sender is not ToggleButton casted) return;

			object data = GetToggledCommand(casted);
			if (data is Binding binding) data = (casted.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

			if (data is not IRelayCommand cmd) return;

			cmd.Execute(true);
		}
		void CastOnUnchecked(object sender, RoutedEventArgs args)
		{
			if (sender is not ToggleButton casted) return;

			object data = GetToggledCommand(casted);
			if (data is Binding binding) data = (casted.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

			if (data is not IRelayCommand cmd) return;

			cmd.Execute(false);
		}
		void CastOnIndeterminate(object sender, RoutedEventArgs args)
		{
			if (sender is not ToggleButton casted) return;

			object data = GetToggledCommand(casted);
			if (data is Binding binding) data = (casted.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

			if (data is not IRelayCommand cmd) return;
			cmd.Execute(null);
		}
		void CastOnToggled2(object sender, RoutedEventArgs args)
		{
			if (sender is not ToggleSwitch casted) return;

			object data = GetToggledCommand(casted);
			if (data is Binding binding) data = (casted.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

			if (data is not IRelayCommand cmd) return;

			cmd.Execute(casted.IsOn);
		}
	}

	public static readonly DependencyProperty CellEditingCommandProperty =
		DependencyProperty.Register(
			"CellEditingCommand",
			typeof(object),
			typeof(DataGrid),
			new PropertyMetadata(null));
	public static object GetCellEditingCommand(DependencyObject obj) => obj.GetValue(CellEditingCommandProperty);
	public static void SetCellEditingCommand(DependencyObject obj, object value)
	{
		object oldValue = GetCellEditingCommand(obj);
		if (oldValue == value) return;

		obj.SetValue(CellEditingCommandProperty, value);

		if (obj is not DataGrid casted) return;

		if (value is null) casted.CellEditEnding -= CastOnEditing;
		if (oldValue is null) casted.CellEditEnding += CastOnEditing;

		// Fires as a cell edit ends and passes the DataGridCellEditEndingEventArgs, so the command
		// can read the row, column and editing element or set Cancel.
		void CastOnEditing(object sender, DataGridCellEditEndingEventArgs args)
		{
			if (sender is not DataGrid casted) return;

			object data = GetCellEditingCommand(casted);
			if (data is Binding binding) data = (casted.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

			if (data is not IRelayCommand cmd) return;

			cmd.Execute(args);
		}
	}

	public static readonly DependencyProperty CellEditedCommandProperty =
		DependencyProperty.Register(
			"CellEditedCommand",
			typeof(object),
			typeof(DataGrid),
			new PropertyMetadata(null));
	public static object GetCellEditedCommand(DependencyObject obj) => obj.GetValue(CellEditedCommandProperty);
	public static void SetCellEditedCommand(DependencyObject obj, object value)
	{
		object oldValue = GetCellEditedCommand(obj);
		if (oldValue == value) return;

		obj.SetValue(CellEditedCommandProperty, value);

		if (obj is not DataGrid casted) return;

		if (value is null) casted.CellEditEnded -= CastOnEdited;
		if (oldValue is null) casted.CellEditEnded += CastOnEdited;

		// Fires after the edit is committed or cancelled and passes the
		// DataGridCellEditEndedEventArgs.
		void CastOnEdited(object sender, DataGridCellEditEndedEventArgs args)
		{
			if (sender is not DataGrid casted) return;

			object data = GetCellEditedCommand(casted);
			if (data is Binding binding) data = (casted.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

			if (data is not IRelayCommand cmd) return;

			cmd.Execute(args);
		}
	}

	public static readonly DependencyProperty DateSelectedCommandProperty =
		DependencyProperty.Register(
			"DateSelectedCommand",
			typeof(object),
			typeof(DatePicker),
			new PropertyMetadata(null));
	public static object GetDateSelectedCommand(DependencyObject obj) => obj.GetValue(DateSelectedCommandProperty);
	public static void SetDateSelectedCommand(DependencyObject obj, object value)
	{
		object oldValue = GetDateSelectedCommand(obj);
		if (oldValue == value) return;

		obj.SetValue(DateSelectedCommandProperty, value);

		if (obj is not DatePicker casted) return;

		if (value is null) casted.DateChanged -= CastOnEditing;
		if (oldValue is null) casted.DateChanged += CastOnEditing;

		// Sends a Tuple of the picker and its new date, so a single command can tell several
		// pickers apart.
		void CastOnEditing(object sender, DatePickerValueChangedEventArgs args)
		{
			if (sender is not DatePicker casted) return;

			object data = GetDateSelectedCommand(casted);
			if (data is Binding binding) data = (casted.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

			if (data is not IRelayCommand cmd) return;

			cmd.Execute(new Tuple<DatePicker, DateTimeOffset>(casted, args.NewDate));
		}
	}

	public static readonly DependencyProperty SingleTapTreeViewItemProperty =
		DependencyProperty.Register(
			"SingleTapTreeViewItem",
			typeof(object),
			typeof(TreeView),
			new PropertyMetadata(null));
	public static object GetSingleTapTreeViewItem(DependencyObject obj) => obj.GetValue(SingleTapTreeViewItemProperty);
	/// <summary>
	/// Makes one tap on a TreeView either expand or collapse a parent node or run the command for a
	/// leaf.
	/// </summary>
	public static void SetSingleTapTreeViewItem(DependencyObject obj, object value)
	{
		object oldValue = GetSingleTapTreeViewItem(obj);
		if (oldValue == value) return;

		obj.SetValue(SingleTapTreeViewItemProperty, value);

		if (obj is not TreeView casted) return;

		if (value is null) casted.Tapped -= SelectedItemChanged;
		if (oldValue is null) casted.Tapped += SelectedItemChanged;

		void SelectedItemChanged(object sender, TappedRoutedEventArgs args)
		{
			if (sender is not TreeView casted) return;

			// When the selected item has no realized TreeViewItem container, including when
			// nothing is selected, the command runs with SelectedItem directly and the tap is left
			// unhandled.
			if (casted.ContainerFromItem(casted.SelectedItem) is not TreeViewItem element)
			{
				object data = GetSingleTapTreeViewItem(casted);
				if (data is Binding binding) data = (casted.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

				if (data is IRelayCommand cmd)
					cmd.Execute(casted.SelectedItem);

				return;
			}

			// A tap that another handler has already marked handled causes no expansion and no
			// command.
			if (args.Handled) return;
			args.Handled = true;

			// An item whose ItemsSource is an ICollection with at least one entry toggles
			// expansion instead of running the command. Example: a node with three children
			// expands or collapses, while a leaf, or a node whose ItemsSource is not an
			// ICollection, runs the command with SelectedItem.
			if ((element.ItemsSource as ICollection)?.Count > 0)
			{
				element.IsExpanded = !element.IsExpanded;
			}
			else
			{
				object data = GetSingleTapTreeViewItem(casted);
				if (data is Binding binding) data = (casted.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

				if (data is IRelayCommand cmd)
					cmd.Execute(casted.SelectedItem);
			}

			// The container is deselected after either branch, so no item stays selected after a
			// handled tap.
			element.IsSelected = false;
		}
	}

	public static readonly DependencyProperty EmptyWebViewCommandProperty =
		DependencyProperty.Register(
			"EmptyWebViewCommand",
			typeof(object),
			typeof(WebView2),
			new PropertyMetadata(null));
	public static object GetEmptyWebViewCommand(DependencyObject obj) => obj.GetValue(EmptyWebViewCommandProperty);
	/// <summary>
	/// The value only switches on the teardown; no command runs. On Unloaded, a web view whose core
	/// exists navigates to a minimal HTML page and is then closed.
	/// </summary>
	public static void SetEmptyWebViewCommand(DependencyObject obj, object value)
	{
		object oldValue = GetEmptyWebViewCommand(obj);
		if (oldValue == value) return;

		obj.SetValue(EmptyWebViewCommandProperty, value);

		if (obj is not WebView2 casted) return;

		if (value is null) casted.Unloaded -= CastOnEditing;
		if (oldValue is null) casted.Unloaded += CastOnEditing;

		void CastOnEditing(object sender, RoutedEventArgs args)
		{
			if (sender is not WebView2 casted) return;

			// CoreWebView2 stays null until the control has been initialized, so a web view that
			// never loaded content is left alone.
			if (casted.CoreWebView2 != null)
			{
				casted.NavigateToString(@"<!DOCTYPE HTML PUBLIC ""-//W3C//DTD HTML 3.2 Final//EN""><TITLE>Empty</TITLE>");
				casted.Close(); //dispose/release cache
			}
		}
	}

	public static readonly DependencyProperty HeaderClickingCommandProperty =
		DependencyProperty.Register(
			"HeaderClickingCommand",
			typeof(object),
			typeof(DataGrid),
			new PropertyMetadata(null));
	public static object GetHeaderClickingCommand(DependencyObject obj) => obj.GetValue(HeaderClickingCommandProperty);
	/// <summary>
	/// Runs its command with null on every DataGrid Sorting event, which a header click raises.
	/// SortingCommand also listens to Sorting, so both can run for the same click.
	/// </summary>
	public static void SetHeaderClickingCommand(DependencyObject obj, object value)
	{
		object oldValue = GetHeaderClickingCommand(obj);
		if (oldValue == value) return;

		obj.SetValue(HeaderClickingCommandProperty, value);

		if (obj is not DataGrid casted) return;

		if (value is null) casted.Sorting -= CastOnHeaderClicking;
		if (oldValue is null) casted.Sorting += CastOnHeaderClicking;

		void CastOnHeaderClicking(object sender, DataGridColumnEventArgs args)
		{
			if (sender is not DataGrid casted) return;

			object data = GetHeaderClickingCommand(casted);
			if (data is Binding binding) data = (casted.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

			if (data is not IRelayCommand cmd) return;

			cmd.Execute(null);
		}
	}

	public static readonly DependencyProperty SortingCommandProperty =
		DependencyProperty.Register(
			"SortingCommand",
			typeof(object),
			typeof(DataGrid),
			new PropertyMetadata(null));
	public static object GetSortingCommand(DependencyObject obj) => obj.GetValue(SortingCommandProperty);
	/// <summary>
	/// Here the attached value is not a command but an ISortedObservableCollection that keeps the
	/// sort state as a string. CanUserSortColumns is forced on at every call, including one that
	/// clears the value.
	/// </summary>
	public static void SetSortingCommand(DependencyObject obj, object value)
	{
		object oldValue = GetSortingCommand(obj);
		if (oldValue == value) return;

		obj.SetValue(SortingCommandProperty, value);

		if (obj is not DataGrid casted) return;

		casted.CanUserSortColumns = true; //cancels header custom template!

		if (value is null) casted.Sorting -= CastOnSorting;
		if (oldValue is null) casted.Sorting += CastOnSorting;

		if (value is null) casted.Loaded -= CastOnLoaded;
		if (oldValue is null) casted.Loaded += CastOnLoaded;

		void CastOnSorting(object sender, DataGridColumnEventArgs args)
		{
			if (sender is not DataGrid casted) return;
			// Only columns whose Tag has a non-empty string form take part. A click on any other
			// column changes no direction and saves nothing.
			if (args.Column.Tag is null) return;

			string stag = args.Column.Tag.ToString();
			if (String.IsNullOrEmpty(stag)) return;

			// Cycles the clicked column from Ascending to Descending, then to unsorted, then back
			// to Ascending.
			args.Column.SortDirection = args.Column.SortDirection switch
			{
				DataGridSortDirection.Ascending  => DataGridSortDirection.Descending,
				DataGridSortDirection.Descending => null,
				_                                => DataGridSortDirection.Ascending,
			};

			// Clears every other tagged column, so at most one tagged column shows a direction.
			// Columns with a null Tag keep whatever direction they had.
			foreach (DataGridColumn column in casted.Columns)
			{
				if (column.Tag is null || column.Tag.ToString() == stag) continue;

				column.SortDirection = null;
			}

			// The state is "tag:A" or "tag:D", or empty when unsorted. Example: a column tagged
			// Name clicked twice starting from unsorted gives "Name:D".
			string state = args.Column.SortDirection.HasValue ? $"{stag}:{(args.Column.SortDirection == DataGridSortDirection.Ascending ? 'A' : 'D')}" :
				                                                string.Empty;

			// The raw property value is used here, so a Binding is not resolved. Any value that is
			// not an ISortedObservableCollection means the state is not saved.
			ISortedObservableCollection data = casted.GetValue(SortingCommandProperty) as ISortedObservableCollection;
			data?.SetState(state);
		}

		// On load, restores the saved direction onto the matching column, so the grid's header
		// reflects the state held by the collection.
		void CastOnLoaded(object sender, RoutedEventArgs args)
		{
			if (sender is not DataGrid casted) return;

			ISortedObservableCollection data = casted.GetValue(SortingCommandProperty) as ISortedObservableCollection;
			string state = data?.GetState();

			if (String.IsNullOrEmpty(state)) return;

			// Exactly two parts are required, so a tag containing a colon splits into more parts
			// and nothing is restored. Any second part other than "A" means Descending. Example:
			// "Name:A" sets the column tagged Name to Ascending.
			string[] states = state.Split(':', StringSplitOptions.RemoveEmptyEntries);
			if (states.Length != 2) return;

			bool state6Set = states[1] == "A";

			foreach (DataGridColumn column in casted.Columns)
			{
				if (column.Tag is null || column.Tag.ToString() != states[0]) continue;

				column.SortDirection = state6Set ? DataGridSortDirection.Ascending : DataGridSortDirection.Descending;

				// Only the first column whose tag matches is updated.
				break;
			}
		}
	}

	public static readonly DependencyProperty FocusingCommandProperty =
		DependencyProperty.Register(
			"FocusingCommand",
			typeof(object),
			typeof(Control),
			new PropertyMetadata(null));
	public static object GetFocusingCommand(DependencyObject obj) => obj.GetValue(FocusingCommandProperty);
	/// <summary>
	/// Targets Control. The value is a bool property rather than a command, and focus moves with
	/// FocusState.Programmatic.
	/// </summary>
	public static void SetFocusingCommand(DependencyObject obj, object value)
	{
		object oldValue = GetFocusingCommand(obj);
		if (oldValue == value) return;

		obj.SetValue(FocusingCommandProperty, value);

		if (obj is not Control cast) return;

		// Subscribes to the new bool property so that each change notice with the value true moves
		// focus here. A value already true at attach time focuses at once.
		if (value is IPropertyByType<bool> newData)
			_ = new ChangeResponse<bool>(newData, _ =>
			{
				if(_.ReadonlyValue)
					cast.Focus(FocusState.Programmatic);
			});

		if(value is IPropertyByType<bool> oldData && oldData.ReadonlyValue)
			cast.Focus(FocusState.Programmatic);
	}

	public static readonly DependencyProperty VisibilitySourceProperty =
		DependencyProperty.Register(
			"VisibilitySource",
			typeof(Boolean),
			typeof(FrameworkElement),
			new PropertyMetadata(null));
	public static object GetVisibilitySource(DependencyObject obj) => obj.GetValue(VisibilitySourceProperty);
	/// <summary>
	/// Turns on collapse toggling for an element whose DataContext is an ICollapsableGroup. A null
	/// value returns early, so clearing never detaches the handlers. Removing before adding keeps a
	/// single subscription when the setter runs repeatedly, and this works because the handlers are
	/// static methods.
	/// </summary>
	public static void SetVisibilitySource(DependencyObject obj, object value)
	{
		if (value is null) return;
		if (obj is not FrameworkElement casted) return;

		casted.Tapped -= VisibilityToggling;
		casted.Tapped += VisibilityToggling;
		casted.DataContextChanged -= VisibilitySetting;
		casted.DataContextChanged += VisibilitySetting;

		if (casted.DataContext is not ICollapsableGroup ctxCast)
			return;

		SetState(casted, ctxCast);
	}
	/// <summary>
	/// Refreshes the element's content whenever its DataContext changes to an ICollapsableGroup.
	/// Other new contexts leave the content as it was.
	/// </summary>
	private static void VisibilitySetting(FrameworkElement sender, DataContextChangedEventArgs args)
	{
		if (sender is not FrameworkElement casted) return;

		if (args.NewValue is not ICollapsableGroup ctxCast)
			return;

		SetState(casted, ctxCast);
	}
	/// <summary>
	/// Each tap flips IsCollapsed on the group and then updates the element's content to match the
	/// new value.
	/// </summary>
	private static void VisibilityToggling(object sender, TappedRoutedEventArgs _)
	{
		if (sender is not FrameworkElement casted) return;

		if (casted.DataContext is not ICollapsableGroup ctxCast) return;

		ctxCast.IsCollapsed.Set(!ctxCast.IsCollapsed.Value, false, true, true);
		SetState(casted, ctxCast);
	}
	/// <summary>
	/// Only ButtonBase elements show the state, as one of two glyph strings chosen by IsCollapsed.
	/// Other elements keep their content.
	/// </summary>
	private static void SetState(FrameworkElement objCast, ICollapsableGroup ctxCast)
	{
		if (objCast is ButtonBase visibilityToggleButton)
			visibilityToggleButton.Content = ctxCast.IsCollapsed.Value ? "\uE70D" : "\uE70E";
	}

	public static readonly DependencyProperty IconSourceProperty =
		DependencyProperty.Register(
			"IconSource",
			typeof(String),
			typeof(MenuFlyoutItem),
			new PropertyMetadata(null));
	public static object GetIconSource(DependencyObject obj) => obj.GetValue(IconSourceProperty);
	/// <summary>
	/// Sets the menu item's Icon from the string value through ImageLoader.GetPathGeometry. A null
	/// value leaves the icon unchanged, and a non-string value is passed on as null.
	/// </summary>
	public static void SetIconSource(DependencyObject obj, object value)
	{
		if (value is null) return;
		if (obj is not MenuFlyoutItem casted) return;

		casted.Icon = new PathIcon { Data = ImageLoader.GetPathGeometry(value as string) };
	}

	public static readonly DependencyProperty SizeChangedCommandProperty =
		DependencyProperty.Register(
			"SizeChangedCommand",
			typeof(object),
			typeof(FrameworkElement),
			new PropertyMetadata(null));
	public static object GetSizeChangedCommand(DependencyObject obj) => obj.GetValue(SizeChangedCommandProperty);
	/// <summary>
	/// On first attach, a resolved command runs at once with the current ActualWidth and
	/// ActualHeight, which are zero before the first layout pass. This gives the command a starting
	/// size without waiting for a resize.
	/// </summary>
	public static void SetSizeChangedCommand(DependencyObject obj, object value)
	{
		object oldValue = GetSizeChangedCommand(obj);
		if (oldValue == value) return;

		obj.SetValue(SizeChangedCommandProperty, value);

		if (obj is not FrameworkElement casted) return;

		if (value is null) casted.SizeChanged -= CastOnSizeChanged;

		if (oldValue is null)
		{
			casted.SizeChanged += CastOnSizeChanged;

			object data = GetSizeChangedCommand(casted);
			if (data is Binding binding) data = (casted.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

			if (data is IRelayCommand cmd)
				cmd.Execute(new Size(casted.ActualWidth, casted.ActualHeight));
		}

		void CastOnSizeChanged(object sender, SizeChangedEventArgs args)
		{
			if (sender is not FrameworkElement casted) return;

			object data = GetSizeChangedCommand(casted);
			if (data is Binding binding) data = (casted.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

			// Later calls receive the new size carried by the event.
			if (data is IRelayCommand cmd)
				cmd.Execute(args.NewSize);
		}
	}

	public static readonly DependencyProperty ContentSizeChangedCommandProperty =
		DependencyProperty.Register(
			"ContentSizeChangedCommand",
			typeof(object),
			typeof(ScrollViewer),
			new PropertyMetadata(null));
	/// <summary>
	/// Per-viewer history of recently sent sizes, used by Invoke to drop repeats. Entries are added
	/// for each viewer that raises a size and removed when the viewer unloads or is detached.
	/// </summary>
	private static readonly Dictionary<ScrollViewer, List<Size>> Sizes = new();
	public static object GetContentSizeChangedCommand(DependencyObject obj) => obj.GetValue(ContentSizeChangedCommandProperty);
	/// <summary>
	/// Reports the usable viewport of a ScrollViewer when it attaches, on every resize and on every
	/// view change. Repeated sizes are dropped by Invoke.
	/// </summary>
	public static void SetContentSizeChangedCommand(DependencyObject obj, object value)
	{
		object oldValue = GetContentSizeChangedCommand(obj);
		if (oldValue == value) return;

		obj.SetValue(ContentSizeChangedCommandProperty, value);

		if (obj is not ScrollViewer casted) return;

		// Clearing the value also forgets this viewer's size history.
		if (value is null)
		{
			casted.SizeChanged -= CastOnSizeChanged;
			casted.ViewChanged -= CastOnViewChanged;
			casted.Unloaded -= CastOnUnloaded;
			Sizes.Remove(casted);
		}

		if (oldValue is null)
		{
			casted.SizeChanged += CastOnSizeChanged;
			casted.ViewChanged += CastOnViewChanged;
			casted.Unloaded += CastOnUnloaded;

			object data = GetContentSizeChangedCommand(casted);
			if (data is Binding binding) data = (casted.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

			if (data is IRelayCommand cmd)
			{
				// Subtracts 18 from a dimension when the scroll bar across it is visible, and
				// clamps the result at zero. Example: a viewport of 500 by 300 with only the
				// vertical bar visible gives Size(482, 300).
				int dV = casted.ComputedVerticalScrollBarVisibility == Visibility.Visible ? 18 : 0;
				int dH = casted.ComputedHorizontalScrollBarVisibility == Visibility.Visible ? 18 : 0;

				Invoke(cmd, new Size(Math.Max(0d, casted.ViewportWidth - dV), Math.Max(0d, casted.ViewportHeight - dH)), casted);
			}
		}

		void CastOnSizeChanged(object sender, SizeChangedEventArgs args)
		{
			if (sender is not ScrollViewer casted) return;

			object data = GetContentSizeChangedCommand(casted);
			if (data is Binding binding) data = (casted.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

			if (data is not IRelayCommand cmd) return;

			int dV = casted.ComputedVerticalScrollBarVisibility == Visibility.Visible ? 18 : 0;
			int dH = casted.ComputedHorizontalScrollBarVisibility == Visibility.Visible ? 18 : 0;

			Invoke(cmd, new Size(Math.Max(0d, casted.ViewportWidth - dV), Math.Max(0d, casted.ViewportHeight - dH)), casted);
		}

		void CastOnViewChanged(object sender, ScrollViewerViewChangedEventArgs args)
		{
			if (sender is not ScrollViewer casted) return;

			object data = GetContentSizeChangedCommand(casted);
			if (data is Binding binding) data = (casted.DataContext as IPropertyChanged)?.GetRelayCommand(binding.Path.Path);

			if (data is not IRelayCommand cmd) return;

			int dV = casted.ComputedVerticalScrollBarVisibility == Visibility.Visible ? 18 : 0;
			int dH = casted.ComputedHorizontalScrollBarVisibility == Visibility.Visible ? 18 : 0;

			Invoke(cmd, new Size(Math.Max(0d, casted.ViewportWidth - dV), Math.Max(0d, casted.ViewportHeight - dH)), casted);
		}

		// Dropping the history on unload means the first size reported after a reload is never
		// skipped, even if it is unchanged.
		void CastOnUnloaded(object sender, RoutedEventArgs args)
		{
			if (sender is ScrollViewer unloaded) Sizes.Remove(unloaded);
		}

		// Skips a size equal to the last one sent, so a resize and a view change reporting the
		// same viewport run the command once. Before adding, the list is cut to at most three
		// entries, so it holds up to four. Example: sizes A, B, A in turn run the command each
		// time, so the command ends with A; A, A runs it once.
		void Invoke(IRelayCommand cmd, Size sz, ScrollViewer sv)
		{
			if (!Sizes.ContainsKey(sv)) Sizes.Add(sv, new List<Size>());

			List<Size> list = Sizes[sv];
			
			while (list.Count > 3) list.RemoveAt(0);

			if (list.Count > 0 && list[^1] == sz) return;

			list.Add(sz);
			// The size is recorded before the command runs, so if the command throws, the same
			// size is still skipped the next time it is reported.
			cmd.Execute(sz);
		}
	}

	public static readonly DependencyProperty AutoReleaseProperty =
		DependencyProperty.Register(
			"AutoRelease",
			typeof(Object),
			typeof(ButtonBase),
			new PropertyMetadata(null));
	public static object GetAutoRelease(DependencyObject obj) => obj.GetValue(AutoReleaseProperty);
	/// <summary>
	/// The value only switches the behaviour on. After each Click, the button releases every
	/// pointer capture it holds.
	/// </summary>
	public static void SetAutoRelease(DependencyObject obj, object value)
	{
		object oldValue = GetAutoRelease(obj);
		if (oldValue == value) return;

		obj.SetValue(AutoReleaseProperty, value);

		if (obj is not ButtonBase casted) return;

		if (value is null) casted.Click -= CastOnClick;
		if (oldValue is null) casted.Click += CastOnClick;

		void CastOnClick(object sender, RoutedEventArgs args) => (sender as ButtonBase)?.ReleasePointerCaptures();
	}
}
