/*
 * Selects at most one tooth from a 32-tooth schema and reports each press to an optional async
 * callback. The jaw flags follow whether each jaw mesh exists in the state machine. A press on a
 * selected tooth clears the selection and reports 0. A press on an unselected, unhandled tooth
 * selects it and reports its number. Handled teeth ignore presses.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.Multi;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;

namespace Dental.CAD.ViewModels.Encode
{
  public class EncodeTeethOverviewViewModel : ToothSchemaBase
  {
    private readonly Func<int, Task> _toothPressedAsync;
    public EncodeTeethOverviewViewModel()
      : this(null)
    { }

    public EncodeTeethOverviewViewModel(Func<int, Task> toothPressedAsync)
      : base(CtorArgs.Default)
    {
      // Initialize 32 tooth list elements and add to ToothList
      for (uint i = 0; i < 32; i++)
      {
        var item = new ToothListElement { Color = uint.MaxValue };
        item.Index.Set(i);
        ToothList.Add(item);
      }

      // A null callback becomes a no-op, so later Invoke calls never need a null check.
      _toothPressedAsync = toothPressedAsync ?? (o => Task.CompletedTask);
      // Necessary for the tool that are deactivated on load to select the correct teeth
      var dataSource = StateMachine.Instance;
      _ = new PropertyOneWaySetter<bool>(
        dataSource.GetExistenceProperty(eDentalObject.Upper_Jaw_UMesh), IsUpperJaw);
      _ = new PropertyOneWaySetter<bool>(
        dataSource.GetExistenceProperty(eDentalObject.Lower_Jaw_UMesh), IsLowerJaw);
    }


    protected override async Task PointerPressedImplAsync(string selectedTooth)
    {
      // The index is stored in the shared field before SelectCurrentToothAsync runs, because that
      // call takes no argument. An index that can't be parsed falls back to 0: "7" gives 7, and
      // "x" gives 0.
      _currentToothIndex = selectedTooth.AsInt() ?? 0;
      var tooth = ToothList.At(_currentToothIndex);
      if (tooth is null)
        return;
      if (tooth.Selected.Value)
      {
        await ClearSelectionAsync();
        // 0 tells the callback that nothing is selected now.
        await _toothPressedAsync.Invoke(0);
      }
      else if (tooth.Handled.Value == EHandled.NotHandled)
      {
        await SelectCurrentToothAsync();
        // The tooth's Number value is reported, not its list index.
        await _toothPressedAsync.Invoke((int)tooth.Number.Value);
      }
    }

    /// <summary>
    /// Public wrapper, so owners can clear the selection from outside the press path.
    /// </summary>
    public async Task ClearSelectionAsync()
    {
      await ClearToothSelectionAsync();
    }
  }

}
