/*
 * Lets the user check and correct which way each jaw mesh faces, one renderer at a time.
 * OnShowAsync collects the renderers for the objects in input slot 0 and selects the first one.
 * When exactly two meshes were registered together and their upper/lower flags mirror each other,
 * it flips their normals automatically, verifies everything and allows skipping. Selecting a
 * renderer or flipping it runs ContinueWithRendererAsync, which restyles every renderer, recenters
 * the camera and restores or computes a view for that object. The flip and selection paths share
 * _storedViews and _lastObject, and the store is emptied on every show.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Numerics;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Core;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLib.Renderer;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using Dental.Utils;

namespace Dental.CAD.ViewModels
{
  public class ValidateOrientationVM : FlipControlledVMBase<DentalMeshRenderer>
  {
    private readonly ObservableCollection<DentalMeshRenderer> _objects = [];
    /// <summary>
    /// Camera matrix remembered per dental object, so returning to an object restores its view
    /// instead of computing a new one.
    /// </summary>
    private readonly ConcurrentDictionary<eDentalObject, Matrix4x4> _storedViews = new();
    /// <summary>
    /// Object whose view was stored most recently; a flip uses it to choose between the live camera
    /// and the stored matrix as its starting view.
    /// </summary>
    private eDentalObject _lastObject = eDentalObject.Null;

    public ValidateOrientationVM() : this(CtorArgs.Default)
    {
    }
    public ValidateOrientationVM(CtorArgs args) : base(args)
    {
      // The flip command is enabled only while a renderer is selected.
      Property<bool> selectionIsValid = new(AutoCompute.Get<bool, DentalMeshRenderer>(Adapter.SelectedItem, e => e is not null));
      FlipCmd = new AsyncRelayCommand(RCCA("FlipCmd"), new(true, selectionIsValid), FlipImplAsync);
      AddCondition(VerifiedEverything);
    }

    public IRelayCommand FlipCmd { get; }

    private async Task FlipImplAsync()
    {
      var selectedRenderer = Adapter.SelectedItem.Value;
      if (selectedRenderer is null) return;
      var currentDentalObject = selectedRenderer.CurrentDentalObject;

      // The normal flip has to finish before the view for this object is adjusted.
      _ = await VisLib.Core.Tools.FlipNormals([currentDentalObject], false).WaitUntilFinishedAndReportStatusEx();

      // If the object has no stored view yet, the current camera is stored without rotation.
      // Otherwise the view is rotated by π about its own up axis. When this object was the last
      // one stored, the live camera is the base, so any orbiting since then is kept; otherwise the
      // stored matrix is the base.
      _ = _storedViews.AddOrUpdate(currentDentalObject, App.Current.D3DMain.GlobalView.View, 
        (o, matrix) => {
          var mat = _lastObject == currentDentalObject ? App.Current.D3DMain.GlobalView.View : matrix;
          return (mat * Matrix4x4.CreateFromAxisAngle(mat.GetUp().PatchedNormalize(), (float)Math.PI));
        });
      _lastObject = currentDentalObject;

      // Reapplies the styles and shows the matrix that was just stored.
      await ContinueWithRendererAsync(selectedRenderer);
    }

    public override VisLibPP.XMLUtils.Style GetStyle(int slot, eDentalObject o)
    {
      // Slot 0 gets a style built from whether o is the selected object; with no selection, o is
      // compared with eDentalObject.Null.
      if (slot == 0)
      {
        eDentalObject currentDentalObject = Adapter.SelectedItem.Value?.CurrentDentalObject ?? eDentalObject.Null;
        return new(o == currentDentalObject);
      }
      return base.GetStyle(slot, o);
    }

    protected override ObservableCollection<DentalMeshRenderer> GetAdapterDataOnce() => _objects;

    protected override async Task AdapterCallbackImplAsync(DentalMeshRenderer selValue, int selIndex)
    {
      await ContinueWithRendererAsync(selValue);
    }


    private async Task ContinueWithRendererAsync(DentalMeshRenderer selValue)
    {
      foreach (DentalMeshRenderer scr in _objects)
        await scr.RefreshToStyle();

      var selection = selValue;
      eDentalObject currentDentalObject = selection?.CurrentDentalObject ?? eDentalObject.Null;
      // The negated world centroid becomes the centering target; with no selection, the lifted
      // negation gives null and clears the override.
      App.Current.D3DMain.ToCenterOverride = -selection?.CentroidW;      
      if (selection is not null)
      {
        if (_storedViews.TryGetValue(currentDentalObject, out var storedView))
        {
          // Always prefer the stored view if there is one.
          App.Current.D3DMain.GlobalView.View = storedView;
        }
        else
        {
          // With no stored view, a suggested view is tilted by jaw: lower jaws turn π about Z and
          // then -π/3 about X, upper jaws turn π/3 about X. The result is stored so that selecting
          // the object again restores it.
          Matrix4x4 suggestedView = await VisLib.Core.Tools.SuggestJawMeshViewEx([currentDentalObject], false);
          Matrix4x4 rot = suggestedView;

          if (currentDentalObject.IsLower())
            rot *= Matrix4x4.CreateRotationZ((float)Math.PI) * Matrix4x4.CreateRotationX(-(float)Math.PI / 3f);
          if (currentDentalObject.IsUpper())
            rot *= Matrix4x4.CreateRotationX((float)Math.PI / 3f);
          App.Current.D3DMain.GlobalView.View = rot;
          _ = _storedViews.AddOrUpdate(currentDentalObject, rot, (_, __) => rot);
          _lastObject = currentDentalObject;
        }
      }
      // Any object that is not upper gets the Lower illustration.
      if (selection is not null)
        Manager.StepSequence.Instance.CurrentStep.ContentSlider?.ShowSliderImage($"ValidateOrientation_Illustration_{(selection.CurrentDentalObject.IsUpper() ? "Upper" : "Lower")}");
    }

    protected override string AdapterText(DentalMeshRenderer selValue, int _, int __) =>
      selValue is not null ? Resources.GetString("ValidateOrientation_ValidatingX", selValue.CurrentDentalObject.DisplayName()) : Resources.GetString("ValidateOrientation_NotValidating");

    public override bool AllowReiteration => false;
    public override bool AllowNoSelection => false;

    public override async Task OnShowAsync()
    {
      // Cleared before base.OnShowAsync, so views from an earlier visit do not carry over.
      _storedViews.Clear();
      await base.OnShowAsync();

      List<DentalMeshRenderer> rs = [];
      // Null objects, and objects with no DentalMeshRenderer, are dropped.
      foreach (var v in ConvertInputSlot(0, ETernary.Yes))
      {
        if (v.IsNull()) continue;
        DentalMeshRenderer? r = App.Current.D3DMain.GetRenderer<DentalMeshRenderer>(v);
        if (r is not null) rs.Add(r);
      }

      await _objects.SyncCollectionAsync(rs);

      if (rs.Any())
        await Adapter.SelectedIndex.SetAsync(0);

      bool canSkip = false;
      if (_objects.Count == 2 && StateMachine.Instance.TestAttribute("meshesregisteredtogether"))
      {
        DentalMeshRenderer r0 = _objects[0];
        DentalMeshRenderer r1 = _objects[1];
        eDentalObject cdo0 = r0.CurrentDentalObject;
        eDentalObject cdo1 = r1.CurrentDentalObject;
        // True when one object's lower flag equals the other's upper flag in both directions, for
        // example one upper and one lower jaw.
        if (cdo0.IsLower() == cdo1.IsUpper() && cdo1.IsLower() == cdo0.IsUpper())
        {
          Vector3 n0 = await r0.GetMedianNormalAsync();
          Vector3 n1 = await r1.GetMedianNormalAsync();

          // Each mesh's median normal is compared with the direction from its bounding center
          // toward the center of both meshes together. A negative dot product means the normals
          // face away from the other mesh, so they are flipped. For example, if the upper mesh's
          // center lies above the combined center, v0 points down, and a median normal pointing up
          // gives a dot product below zero and is flipped.
          Vector3[] vs0 = [.. r0.ExtVertices.Select(v => v.Position)];
          Vector3[] vs1 = [.. r1.ExtVertices.Select(v => v.Position)];
          Vector3[] vs01 = new Vector3[vs0.Length + vs1.Length];
          vs0.CopyTo(vs01, 0);
          vs1.CopyTo(vs01, vs0.Length);
          Vector3 c0 = vs0.ComputeBoundingBodyCenter();
          Vector3 c1 = vs1.ComputeBoundingBodyCenter();
          Vector3 c01 = vs01.ComputeBoundingBodyCenter();
          Vector3 v0 = (c01 - c0).PatchedNormalize();
          Vector3 v1 = (c01 - c1).PatchedNormalize();

          if (Vector3.Dot(v0, n0) < 0)
          {
            _ = await VisLib.Core.Tools.FlipNormals([cdo0], false).WaitUntilFinishedAndReportStatusEx();
          }
          if (Vector3.Dot(v1, n1) < 0)
          {
            _ = await VisLib.Core.Tools.FlipNormals([cdo1], false).WaitUntilFinishedAndReportStatusEx();
          }
          await VerifyAllAsync();
          canSkip = true;
        }
      }

      // canSkip becomes true only when the automatic two-mesh correction ran.
      SkipExpertInteraction.Set(canSkip);
    }


    public override async Task OnHideAsync()
    {
      // The centering override is released so that later steps use the default centering.
      App.Current.D3DMain.ToCenterOverride = null;
      await base.OnHideAsync();
    }
    public override void AfterInitialization()
    {
      base.AfterInitialization();
      GetNameAndIcon("SymbolImage_ValidateOrientation");
    }
  }
}
