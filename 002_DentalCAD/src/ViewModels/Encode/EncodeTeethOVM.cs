/*
 * Builds a read-only 32-tooth schema whose jaw flags follow the 3D view rather than only the data.
 * For each jaw, two chains read the jaw renderer's orientation visibility and external opacity.
 * These are combined with the jaw mesh's existence in the state machine into LowerShow and
 * UpperShow, which are pushed one way into IsLowerJaw and IsUpperJaw. Pressing a tooth does
 * nothing. UpdateConnections tells the four chains to update from their renderer lookups.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.Multi;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;

namespace Dental.CAD.ViewModels.Encode
{
  public class EncodeTeethOVM : ToothSchemaBase
  {
    #region Fields
    /// <summary>
    /// Kept as fields, not only wrapped in properties, so that UpdateConnections can refresh them.
    /// </summary>
    private readonly MultiChainImpl<bool> _lowerOrientation;
    private readonly MultiChainImpl<bool> _upperOrientation;
    private readonly MultiChainImpl<float> _lowerOpacity;
    private readonly MultiChainImpl<float> _upperOpacity;
    
    public readonly Property<bool> LowerShow;
    public readonly Property<bool> UpperShow;
    #endregion

    #region Constructor

    public EncodeTeethOVM()
      : base(CtorArgs.Default)
    {
      // Initialize 32 tooth list elements and add to ToothList
      for (uint i = 0; i < 32; i++)
      {
        // uint.MaxValue sets every bit of the color value.
        var item = new ToothListElement { Color = uint.MaxValue };
        item.Index.Set(i);
        ToothList.Add(item);
      }

      var target = App.Current.D3DMain;
      // The lambda looks the renderer up again each time it runs, and ?. gives null instead of
      // throwing when that jaw has no renderer.
      _lowerOrientation = MultiChain.Get(() => target.GetRenderer<RendererBase>(eDentalObject.Lower_Jaw_UMesh)?.VisibleAtOrientation);
      _upperOrientation = MultiChain.Get(() => target.GetRenderer<RendererBase>(eDentalObject.Upper_Jaw_UMesh)?.VisibleAtOrientation);
      _lowerOpacity = MultiChain.Get(() => target.GetRenderer<RendererBase>(eDentalObject.Lower_Jaw_UMesh)?.ExtOpacity);
      _upperOpacity = MultiChain.Get(() => target.GetRenderer<RendererBase>(eDentalObject.Upper_Jaw_UMesh)?.ExtOpacity);
      var lowerOrientationShow = new Property<bool>(_lowerOrientation);
      var upperOrientationShow = new Property<bool>(_upperOrientation);
      var lowerOpacityShow = new Property<float>(_lowerOpacity);
      var upperOpacityShow = new Property<float>(_upperOpacity);
      // The jaw counts as shown only when it is visible at this orientation and fully opaque:
      // visible with opacity 0.5 gives false, and visible with opacity 1.0 gives true.
      var lowerExtUIShow = new Property<bool>(AutoCompute.Get(lowerOrientationShow, lowerOpacityShow, (a, b) => a && b >= 1));
      var upperExtUIShow = new Property<bool>(AutoCompute.Get(upperOrientationShow, upperOpacityShow, (a, b) => a && b >= 1));
      var dataSource = StateMachine.Instance;
      var lowerExistence = dataSource.GetExistenceProperty(eDentalObject.Lower_Jaw_UMesh);
      var upperExistence = dataSource.GetExistenceProperty(eDentalObject.Upper_Jaw_UMesh);
      // Adds the rule that the jaw mesh must exist, so a hidden jaw and a missing jaw both give
      // false.
      LowerShow = new Property<bool>(AutoCompute.Get(lowerExtUIShow, lowerExistence, (a, b) => a & b));
      UpperShow = new Property<bool>(AutoCompute.Get(upperExtUIShow, upperExistence, (a, b) => a & b));

      // The setter object is discarded after it is built, and it copies LowerShow into IsLowerJaw
      // in one direction only.
      _ = new PropertyOneWaySetter<bool>(LowerShow, IsLowerJaw);
      _ = new PropertyOneWaySetter<bool>(UpperShow, IsUpperJaw);
    }
    #endregion

    /// <summary>
    /// Tooth presses are ignored in this view.
    /// </summary>
    protected override Task PointerPressedImplAsync(string index) => Task.CompletedTask;

    /// <summary>
    /// The chains update in the same order as they were declared.
    /// </summary>
    public void UpdateConnections()
    {
      _lowerOrientation.Update();
      _upperOrientation.Update();
      _lowerOpacity.Update();
      _upperOpacity.Update();
    }
  }
}
