/*
 * Links the views widget to the main 3D view: a zoom slider, a pivot-point toggle, six fixed-view
 * commands, and stop-tasks and help commands, along with a button brush and a theme. Zoom is held
 * as a percentage clamped to 10–1000 and sent to the 3D view as a factor of percentage/100.
 * Initialize must run once D3DMain exists, because it uses it without a null check. It subscribes
 * to the view's change events so that zoom and pivot changes made in the 3D view flow back into
 * the properties. Each fixed view sets its projection and resets the zoom to the default.
 */
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.VisLib.Core;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.HID;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Dental.Utils.Controls;

namespace Dental.CAD.ViewModels
{
  public class ViewsWidgetViewModel : ViewModelBase
  {
    public readonly UIPropertyS<double> SliderZoom;
    public readonly UIPropertyS<bool> AssignPivotPoint;
    public readonly UIPropertyC<Brush?> ButtonBrush;
    public readonly UIPropertyS<ElementTheme> Theme;
    /// <summary>
    /// The default zoom percentage is clamped to 10–1000 and starts at 100, which is a factor of 1.
    /// </summary>
    public Property<double> DefaultSliderZoom;

    public ViewsWidgetViewModel(MainViewModel mainVM) 
    {
      DefaultSliderZoom = new(new PropertyCA<double>((value, _) => Math.Clamp(value, 10d, 1000d), 100d));
      // The second lambda clamps values to 10–1000. The first sends value/100 to the 3D view, so
      // 250 becomes a factor of 2.5. The null-conditional call skips the update when no 3D app
      // exists.
      SliderZoom = new(UID(nameof(SliderZoom)), new(
        (_, self) => App.Current.D3DMain?.SetZoomFactor((float)(self.Value / 100d)),
        (value, _) => Math.Clamp(value, 10d, 1000d),
        DefaultSliderZoom.Value));

      AssignPivotPoint = new(UID(nameof(AssignPivotPoint)), new((_, self) => {
        // Checked for null because this property may change before the 3D app exists.
        var d3dApp = App.Current.D3DMain;
        if (d3dApp is not null) d3dApp.AssignPivotPoint = self.Value;
      }));

      // All six view commands share one availability setting built from mainVM.DisableViewButtons.
      var commandCA = new RelayCommand.CA(false, mainVM.DisableViewButtons);
      FrontViewCommand = new RelayCommand(RCCA(nameof(FrontViewCommand), false, true), commandCA, ShowFrontView);
      BackViewCommand = new RelayCommand(RCCA(nameof(BackViewCommand), false, true), commandCA, ShowBackView);
      LeftViewCommand = new RelayCommand(RCCA(nameof(LeftViewCommand), false, true), commandCA, ShowLeftView);
      RightViewCommand = new RelayCommand(RCCA(nameof(RightViewCommand), false, true), commandCA, ShowRightView);
      TopViewCommand = new RelayCommand(RCCA(nameof(TopViewCommand), false, true), commandCA, ShowTopView);
      BottomViewCommand = new RelayCommand(RCCA(nameof(BottomViewCommand), false, true), commandCA, ShowBottomView);

      StopTasksCommand = new RelayCommand(RCCA(nameof(StopTasksCommand), true, true, true), () => ParallelAsyncTaskDispatcher.Instance.TryToStop());
      HelpCommand = new AsyncRelayCommand(HelpCommandRCCA, () => Help.OpenHelpAsync("Help_Views"));

      ButtonBrush = new(UID(nameof(ButtonBrush)), new UIPropertyCA<Brush?>(defaultValue: App.Current.Resources["FixedSystemControlHighlightAltBaseHighBrush"] as Brush));
      // Whenever DisableViewButtons changes, the button brush switches between the disabled and
      // highlight resources. The change is queued on the UI thread without waiting.
      Property<bool> buttonsDisabled = new(AutoCompute.Get(mainVM.DisableViewButtons, d => d, (_, _, self) => Utils.Core.Async.AsyncTasks.RunInUINoWait(() => ButtonBrush.Set(
        App.Current.Resources[self.Value ? "FixedSystemControlDisabledBaseMediumLowBrush" : "FixedSystemControlHighlightAltBaseHighBrush"] as Brush))));

      Theme = new(UID(nameof(Theme)), Themer.Instance.GetConnector());
    }

    public void Initialize()
    {
      // The handlers convert the 3D view's zoom factor back to a percentage, so a factor of 1.5
      // shows as 150. The explicit Set calls that follow load the starting values, since the
      // events only report later changes.
      App.Current.D3DMain.ZoomFactorChanged += (s, e) => SliderZoom.Set(App.Current.D3DMain.GetZoomFactor() * 100);
      App.Current.D3DMain.AssignPivotPointChanged += (s, e) => AssignPivotPoint.Set(App.Current.D3DMain.AssignPivotPoint);
      SliderZoom.Set(App.Current.D3DMain.GetZoomFactor() * 100);
      AssignPivotPoint.Set(App.Current.D3DMain.AssignPivotPoint);

      // Hardware input messages are routed to ReceiveMessage.
      VisLibPP.HID.HIDManager.HIDEvent += (s, e) => ReceiveMessage(e);
    }

    private void ReceiveMessage(HIDMessage action)
    {
      // Only the right, top and front view buttons are mapped; any other button is ignored.
      switch (action.Button)
      {
        case HIDMessage.EButtons.ViewRight: ShowRightView(); break;
        case HIDMessage.EButtons.ViewTop: ShowTopView(); break;
        case HIDMessage.EButtons.ViewFront: ShowFrontView(); break;
      }
    }

    /// <summary>
    /// Each fixed view sets its projection first and then resets the slider to DefaultSliderZoom,
    /// which also resets the 3D zoom factor through the slider's callback.
    /// </summary>
    private void ShowBottomView()
    {
      App.Current.D3DMain.SetViewProjection(D3DApp.EViewProjection.BottomView);
      SliderZoom.Set(DefaultSliderZoom.Value, true);
    }
    private void ShowTopView()
    {
      App.Current.D3DMain.SetViewProjection(D3DApp.EViewProjection.TopView);
      SliderZoom.Set(DefaultSliderZoom.Value, true);
    }
    private void ShowLeftView()
    {
      App.Current.D3DMain.SetViewProjection(D3DApp.EViewProjection.LeftView);
      SliderZoom.Set(DefaultSliderZoom.Value, true);
    }
    private void ShowRightView()
    {
      App.Current.D3DMain.SetViewProjection(D3DApp.EViewProjection.RightView);
      SliderZoom.Set(DefaultSliderZoom.Value, true);
    }
    private void ShowFrontView()
    {
      App.Current.D3DMain.SetViewProjection(D3DApp.EViewProjection.FrontView);
      SliderZoom.Set(DefaultSliderZoom.Value, true);
    }
    private void ShowBackView()
    {
      App.Current.D3DMain.SetViewProjection(D3DApp.EViewProjection.BackView);
      SliderZoom.Set(DefaultSliderZoom.Value, true);
    }

    public IRelayCommand FrontViewCommand { get; }
    public IRelayCommand BackViewCommand { get; }
    public IRelayCommand RightViewCommand { get; }
    public IRelayCommand LeftViewCommand { get; }
    public IRelayCommand TopViewCommand { get; }
    public IRelayCommand BottomViewCommand { get; }
    public IRelayCommand StopTasksCommand { get; }
  }
}
