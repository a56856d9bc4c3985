/*
 * Shows content in a popup that animates in at the right, the left or the centre of its parent
 * panel or of the main window, and keeps the popup's offsets, width and height in step as either
 * one resizes. IsOpen opens and closes the popup. A UIPropertyS<bool> assigned to IsShownUIP goes
 * to _showResponse, whose callback writes reported values into IsOpen. The same property is handed
 * to content implementing IInSidebarControl, so view-model code and the hosted content can both
 * show or hide the sidebar. The resize handlers are attached only once OnApplyTemplate has found
 * PART_Popup.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using Dental.Utils.MVVM.ManagedProperties;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.Foundation;

namespace Dental.Utils.Controls;

/// <summary>
/// The template must hold a Popup named PART_Popup whose Child is a FrameworkElement;
/// OnApplyTemplate sizes and positions that child.
/// </summary>
[TemplatePart(Name = "PART_Popup", Type = typeof(Popup))]
public class SidebarControl : Control
{

    /// <summary>
    /// _counter is shared by all instances and raised atomically in the constructor, so _id numbers
    /// controls 1, 2, 3 in creation order; ToString returns it to tell instances apart.
    /// </summary>
    private static int _counter;
    private readonly int _id;
    
    #region DependencyProperty

    /// <summary>
    /// Every change runs through OnIsOpenPropertyChanged into OnIsOpenChanged, which opens or
    /// closes the popup.
    /// </summary>
    public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(nameof(IsOpen),
        typeof(bool), typeof(SidebarControl), new PropertyMetadata(false, OnIsOpenPropertyChanged));

    public static readonly DependencyProperty SizeProperty = DependencyProperty.Register(nameof(Size),
        typeof(EFlyInSize), typeof(SidebarControl), new PropertyMetadata(EFlyInSize.Small));

    /// <summary>
    /// Copied to the popup's IsLightDismissEnabled only in OnApplyTemplate; the Closed handler
    /// reads the current value to decide whether a dismiss also clears IsOpen.
    /// </summary>
    public static readonly DependencyProperty IsLightDismissOnProperty =
        DependencyProperty.Register(nameof(IsLightDismissOn), typeof(bool),
            typeof(SidebarControl), new PropertyMetadata(false, null));

    public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(nameof(Content),
        typeof(object), typeof(SidebarControl), null);

    public static readonly DependencyProperty LocationProperty = DependencyProperty.Register(nameof(Location),
        typeof(EFlyInLocation), typeof(SidebarControl), new PropertyMetadata(EFlyInLocation.Right));

    /// <summary>
    /// When true, placement and child height come from the main window instead of the parent panel;
    /// see HorizontalOffset, PopupHeight, SetChildHeight and Current_SizeChanged.
    /// </summary>
    public static readonly DependencyProperty UseMainWindowBoundsProperty =
        DependencyProperty.Register(nameof(UseMainWindowBounds), typeof(bool), typeof(SidebarControl), null);

    /// <summary>
    /// Top offset of the popup; with UseMainWindowBounds it is measured from the window's top and
    /// also shortens the child, since SetChildHeight subtracts it from PopupHeight.
    /// </summary>
    public static readonly DependencyProperty VertialTopOffsetProperty =
        DependencyProperty.Register(nameof(VertialTopOffset), typeof(double), typeof(SidebarControl), null);
    
    /// <summary>
    /// When true, SetChildHeight leaves the child's height alone unless UseMainWindowBounds is set,
    /// and PopupHeight returns the last assigned height if there is one.
    /// </summary>
    public static readonly DependencyProperty IsHeightLockedProperty =
        DependencyProperty.Register(nameof(IsHeightLocked), typeof(bool), typeof(SidebarControl), null);

    public static readonly DependencyProperty IsShownUIPProperty =
        DependencyProperty.Register(nameof(IsShownUIP), typeof(UIPropertyS<bool>), typeof(SidebarControl),
            new PropertyMetadata(null, OnIsShownUIPPropertyChanged));
    
    /// <summary>
    /// Moves the control between the template's Loading and Loaded visual states; the separate
    /// Loaded property is not tied to it here.
    /// </summary>
    public static readonly DependencyProperty LoadingProperty =
        DependencyProperty.Register(nameof(Loading), typeof(bool), typeof(SidebarControl), new PropertyMetadata(false,OnLoadingChanged));
   
    public static readonly DependencyProperty LoadedProperty =
        DependencyProperty.Register(nameof(Loaded), typeof(bool), typeof(SidebarControl), new PropertyMetadata(true));


    public bool Loading
    {
        get => (bool)GetValue(LoadingProperty);
        set => SetValue(LoadingProperty, value);
    }

    public bool Loaded
    {
        get => (bool)GetValue(LoadedProperty);
        set => SetValue(LoadedProperty, value);
    }
    
    public bool IsOpen
    {
        get => (bool)GetValue(IsOpenProperty);
        set => SetValue(IsOpenProperty, value);
    }

    public bool IsHeightLocked
    {
        get => (bool)GetValue(IsHeightLockedProperty);
        set => SetValue(IsHeightLockedProperty, value);
    }

    public EFlyInSize Size
    {
        get => (EFlyInSize)GetValue(SizeProperty);
        set => SetValue(SizeProperty, value);
    }

    public bool IsLightDismissOn
    {
        get => (bool)GetValue(IsLightDismissOnProperty);
        set => SetValue(IsLightDismissOnProperty, value);
    }

    public object Content
    {
        get => GetValue(ContentProperty);
        set
        {
            SetValue(ContentProperty, value);
            // Only this CLR setter and the IsShownUIP setter link content to IsShownUIP, so
            // whichever of the two is assigned second completes the link.
            BindContentToProperty();
        }
    }

    public EFlyInLocation Location
    {
        get => (EFlyInLocation)GetValue(LocationProperty);
        set => SetValue(LocationProperty, value);
    }

    public bool UseMainWindowBounds
    {
        get => (bool)GetValue(UseMainWindowBoundsProperty);
        set => SetValue(UseMainWindowBoundsProperty, value);
    }

    public double VertialTopOffset
    {
        get => (double)GetValue(VertialTopOffsetProperty);
        set => SetValue(VertialTopOffsetProperty, value);
    }

    public UIPropertyS<bool> IsShownUIP
    {
        get => (UIPropertyS<bool>)GetValue(IsShownUIPProperty);
        set
        {
            SetValue(IsShownUIPProperty, value);
            // Switch hands the new property to _showResponse, whose callback writes reported
            // values into IsOpen.
            _showResponse.Switch(value);
            BindContentToProperty();
        }
    }

    #endregion

    public SidebarControl()
    {
        _id = Interlocked.Increment(ref _counter);
        
        // Built before anything can assign IsShownUIP, because that property's setter calls
        // _showResponse.Switch.
        _showResponse = new ChangeResponse<bool>(e => { IsOpen = e.ReadonlyValue; }, true);

        // Selects the implicit style keyed on this type, which supplies the template with
        // PART_Popup; subclasses replace the key with their own type.
        DefaultStyleKey = typeof(SidebarControl);
        Size = EFlyInSize.Small;
        Location = EFlyInLocation.Right;
    }

    public override string ToString()
    {
        return _id.ToString();
    }

    private static void OnLoadingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = d as SidebarControl;
        var bvalue = e.NewValue as bool?;
        if (control == null && bvalue == null)
            return;
       

        if (bvalue.Value)
        {
            // useTransitions is true, so the switch animates if the template defines visual
            // transitions.
            VisualStateManager.GoToState(control, "Loading",true);
        }
        else
        {
            VisualStateManager.GoToState(control, "Loaded",true);
        }
    }
   
    private readonly ChangeResponse<bool> _showResponse;
    private FrameworkElement _child;
    /// <summary>
    /// Starts as a detached Popup so OnIsOpenChanged has an object to write to before the template
    /// is applied; OnApplyTemplate replaces it with PART_Popup and copies IsOpen across.
    /// </summary>
    private Popup _popup = new Popup();
    
    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        if (Template == null)
            return;

        _popup = GetTemplateChild("PART_Popup") as Popup;
        if (_popup == null)
            return;

        // Both resize events lead to Current_SizeChanged, so placement follows the window as well
        // as the control itself.
        Utils.Core.AppInitializer.MainWindow.SizeChanged += Current_SizeChanged;
        SizeChanged += SidebarControl_SizeChanged;

        _child = _popup.Child as FrameworkElement;

        _child.Width = PopupWidth;
        _child.Height = PopupHeight;
        _popup.IsOpen = IsOpen;
        // A light dismiss closes the popup without touching IsOpen; resetting IsOpen keeps the two
        // in step, so a later IsOpen = true is a real change again.
        _popup.Closed += (s, e) =>
        {
            if (IsLightDismissOn)
                IsOpen = false;
        };

        _popup.VerticalOffset = VertialTopOffset;
        _popup.IsLightDismissEnabled = IsLightDismissOn;
        _popup.HorizontalOffset = HorizontalOffset;
        // The transition edge is picked from Location at this moment; a later Location change
        // keeps the old edge until the template is applied again.
        _popup.ChildTransitions = new TransitionCollection {FlyInTransition};
    }

    void SidebarControl_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Nulls are passed because Current_SizeChanged reads neither argument.
        Current_SizeChanged(null,null);
    }

    void Current_SizeChanged(object sender, WindowSizeChangedEventArgs e)
    {
        _popup.HorizontalOffset = HorizontalOffset;
        SetChildHeight();
        if (UseMainWindowBounds)
        {
            // Popup offsets count from the control's own position, so the control's origin in
            // window-content coordinates is subtracted. Example: control at (100, 50),
            // HorizontalOffset 848, VertialTopOffset 0 give offsets 748 and -50, placing the popup
            // at window point (848, 0).
            var pt = TransformToVisual(Utils.Core.AppInitializer.MainWindow.Content).TransformPoint(new Point(0, 0));
            _popup.HorizontalOffset = HorizontalOffset - pt.X;
            _popup.VerticalOffset = VertialTopOffset - pt.Y;
        }

        _popup.InvalidateArrange();
    }

    private static void OnIsOpenPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = d as SidebarControl;
        var bvalue = (bool)e.NewValue;
        if (control == null)
            return;
        control.OnIsOpenChanged(bvalue);
    }

    public void OnIsOpenChanged(bool value)
    {
        var prt = Parent;

        // With no Parent the value is ignored and the sidebar is torn down; IsShownUIP is cleared
        // before Content, so BindContentToProperty still reaches the old content and hands it
        // null.
        if (prt == null)
        {
            IsShownUIP = null;
            _popup.Child = null;
            _popup.IsOpen = false;
            Content = null;
            return;
        }

        // Height is refreshed before showing, so the popup opens at the current panel or window
        // size.
        SetChildHeight();

        _popup.IsOpen = value;
        IsShownUIP?.Set(value, false, true);
    }

    private static void OnIsShownUIPPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = d as SidebarControl;
        var uiProperty = (UIPropertyS<bool>)e.NewValue;
        if (control == null)
            return;
        control.OnIsShownUIPChanged(uiProperty);
    }

    /// <summary>
    /// Assigns through the CLR setter so values that arrive by binding or SetValue also run Switch
    /// and BindContentToProperty.
    /// </summary>
    public void OnIsShownUIPChanged(UIPropertyS<bool> value)
    {
        IsShownUIP = value;
    }

    private void BindContentToProperty()
    {
        if (Content is IInSidebarControl r)
            r.IsShownUIP = IsShownUIP;
    }

    /// <summary>
    /// Precedence: main-window bounds first, then a locked height leaves the child as it is, then a
    /// Panel parent's ActualHeight; otherwise nothing changes. Example: unlocked, window height
    /// 900, VertialTopOffset 60 gives a child height of 840.
    /// </summary>
    private void SetChildHeight()
    {
        if (_child == null)
            return;
        if (UseMainWindowBounds)
        {
            _child.Height = PopupHeight - VertialTopOffset;
        }
        else if (IsHeightLocked)
        {
            return;
        }
        else if (Parent is Panel pl)
        {
            _child.Height = pl.ActualHeight;
        }
    }

    /// <summary>
    /// Right aligns the popup's right edge with the parent panel, or with the window when there is
    /// no Panel parent or UseMainWindowBounds is set; Center always uses the window. Example: a
    /// 1280-wide window with Size Small gives 848 for Right and 424 for Center.
    /// </summary>
    public double HorizontalOffset
    {
        get
        {
            if (Location == EFlyInLocation.Right)
            {
                if (Parent as Panel == null ||
                    UseMainWindowBounds)
                {
                    return Utils.Core.AppInitializer.MainWindow.Bounds.Width - PopupWidth;
                }
                else
                {
                    return ((Panel)Parent).ActualWidth - PopupWidth;
                }
            }
            else if (Location == EFlyInLocation.Left)
            {
                return 0;
            }
            else
            {
                return (Utils.Core.AppInitializer.MainWindow.Bounds.Width - PopupWidth) / 2;
            }
        }
    }

    private double? _popupWidth;

    /// <summary>
    /// Only Custom uses the assigned width, falling back to the full window width; Large and Small
    /// ignore any assigned value.
    /// </summary>
    public double PopupWidth
    {
        get
        {
            if (Size == EFlyInSize.Custom)
                return _popupWidth ?? (Utils.Core.AppInitializer.MainWindow.Bounds.Width);
            return Size == EFlyInSize.Large ? 648 : 432;
        }
        set { _popupWidth = value; }
    }

    private double? _popupHeight;

    public double PopupHeight
    {
        // An assigned height counts only while IsHeightLocked is true.
        get
        {
            if (IsHeightLocked && _popupHeight != null)
                return (double)_popupHeight;
            // Without main-window bounds the parent panel's height is used; with no panel parent
            // the window height is used, as HorizontalOffset does for the width.
            return !UseMainWindowBounds && Parent is Panel pl
                ? pl.ActualHeight
                : Utils.Core.AppInitializer.MainWindow.Bounds.Height;
        }
        set { _popupHeight = value; }
    }

    /// <summary>
    /// A new transition is built on every read; OnApplyTemplate reads it once.
    /// </summary>
    public PaneThemeTransition FlyInTransition
    {
        get
        {
            switch (Location)
            {
                case EFlyInLocation.Right:
                    return new PaneThemeTransition {Edge = Microsoft.UI.Xaml.Controls.Primitives.EdgeTransitionLocation.Bottom};
                case EFlyInLocation.Left:
                    return new PaneThemeTransition {Edge = Microsoft.UI.Xaml.Controls.Primitives.EdgeTransitionLocation.Top};
                default:
                    return new PaneThemeTransition {Edge = Microsoft.UI.Xaml.Controls.Primitives.EdgeTransitionLocation.Left};
            }
        }
    }

    public enum EFlyInLocation
    {
        Right,
        Left,
        Center
    }

    /// <summary>
    /// Custom is the first member, yet SizeProperty defaults to Small and the constructor sets
    /// Small as well.
    /// </summary>
    public enum EFlyInSize
    {
        Custom,
        Large,
        Small
    }
}
