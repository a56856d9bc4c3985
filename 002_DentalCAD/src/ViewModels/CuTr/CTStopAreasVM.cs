/*
 * Lets the user choose which polylines act as stop areas for a custom tray, and stores that choice
 * for each jaw. On show, the polylines from input slots 1 and 3 become checkable items, and each
 * toggle restyles its object and records a history entry. Execute and history updates copy the
 * checked objects into the upper or lower list of CustomTrayCore, chosen by the jaw of the slot 0
 * object; restore reads them back. Validation rejects checked lower-view polylines that touch the
 * slot 2 object or each other.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Dental.CAD.Logic.CuTr;
using Dental.CAD.History;
using Dental.CAD.Logic;
using Dental.CAD.Messages;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.Utils.Core;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.XMLUtils;
using Extensions = Dental.VisLibPP.Extensions;
using Style = Dental.VisLibPP.XMLUtils.Style;

namespace Dental.CAD.ViewModels.CuTr;

public class CTStopAreasVM : ViewModelWithPolylines
{
    /// <summary>
    /// Holds one item per polyline from input slots 1 and 3; the bool value is the stop-area
    /// checkbox and the key is the display name.
    /// </summary>
    public readonly ObservableCollection<StopAreasPolylineItem> AllPolylines = new();

    public CTStopAreasVM() : this(CtorArgs.Default)
    {
    }

    public CTStopAreasVM(CtorArgs args) : base(args)
    {
    }

    protected override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        DerivePreferredViewFromReference();
    }

    public override Style GetStyle(int slot, eDentalObject o)
    {
        // Slot 0 gets a fixed style, and slots 1 to 3 can be grabbed with the shared reference,
        // but only slot 1 can be grabbed as a whole object.
        switch (slot)
        {
            case 0:
                return new Style(true);
            case 1:
            case 2:
            case 3:
                // The style flag follows the object's checkbox, and objects without a matching
                // item default to true.
                return new Style(AllPolylines.FirstOrDefault(d => d.DO == o)?.Ex__Value.ReadonlyValue ?? true)
                {
                    CanGrab = true, 
                    Reference = GetReference(),
                    CanGrabAsWhole = slot == 1
                };
            default:
                return base.GetStyle(slot, o);
        }
    }

    public override async Task OnShowAsync()
    {
        await base.OnShowAsync();

        IEnumerable<eDentalObject> slot1 = ConvertInputSlot(1);
        IEnumerable<eDentalObject> slot3 = ConvertInputSlot(3);
        // Union drops an object found in both slots, so each polyline gets exactly one item.
        StopAreasPolylineItem[] allObjects = slot1.Union(slot3).Select(e =>
        {
            StopAreasPolylineItem cur = new(new UIPropertyCA<string>(null, e.DisplayName()), new AsyncUIPropertyCA<bool>(
                async (enforce, code, self) =>
                {
                    // The owner is the item this property belongs to, and without it there is no
                    // object to restyle.
                    if (self.Owner is not StopAreasPolylineItem origin) return;

                    await App.Current.D3DMain.RefreshStyleOfAsync(origin.DO);

                    // While history is restoring, the value comes from history itself, so no new
                    // entry is recorded.
                    if (HistoryManager.Instance.IsRestoring) return;

                    UpdateHistory();
                    await HistoryManager.AddHistoryItemAsync(this, "HistoryItem_Changed_Selection");
                }), e);

            return cur;
        }).ToArray();

        await AllPolylines.SyncCollectionAsync(allObjects);
    }

    protected override async Task<bool> ExecuteCoreAsync()
    {
        bool status = await base.ExecuteCoreAsync();
        // Only a successful execute stores the selection.
        if (status) UpdateHistory();

        return status;
    }

    protected override void UpdateHistory()
    {
        base.UpdateHistory();

        eDentalObject o = GetInputSlotItem(0);
        // Keeps checked items only; for example, three items with two checked give a two-object
        // list.
        List<eDentalObject> cur = AllPolylines.Where(p => p.Value).Select(p => p.DO).ToList();
        CustomTrayCore ctc = CustomTrayCore.Instance;
        // The jaw of the slot 0 object picks the target list, and an object that counts as both
        // jaws writes the same selection to both lists.
        if (o.IsUpper())
            ctc.UpperStopAreaPolylines.SyncCollection(cur);
        if (o.IsLower())
            ctc.LowerStopAreaPolylines.SyncCollection(cur);
    }

    protected override async Task RestoreToolStateAsync(RestoreToolStateMessage e)
    {
        await base.RestoreToolStateAsync(e);
        
        eDentalObject o = GetInputSlotItem(0);
        List<eDentalObject> l = new();
        CustomTrayCore ctc = CustomTrayCore.Instance;
        if (o.IsUpper())
        {
            l = ctc.UpperStopAreaPolylines.ToList();
        }
        // This runs after the upper check, so an object that is both jaws restores from the lower
        // list, and an object of neither jaw leaves the list empty.
        if (o.IsLower())
        {
            l = ctc.LowerStopAreaPolylines.ToList();
        }
        
        foreach (StopAreasPolylineItem p in AllPolylines)
        {
            // At tool start every polyline is checked; otherwise only the ones stored for this jaw
            // are checked.
            await p.Ex__Value.SetAsync(e.IsStart || l.Contains(p.DO));
        }
        
        // The styles of slots 1 to 3 read the checkbox values, so they are refreshed after every
        // value is set.
        await RefreshStyleOnSlotAsync(1);
        await RefreshStyleOnSlotAsync(2);
        await RefreshStyleOnSlotAsync(3);
    }

    protected override async Task<bool> ValidateAsync()
    {
        bool status = await base.ValidateAsync();
        if (status)
        {
            eDentalObject db = GetInputSlotItem(2);

            foreach (StopAreasPolylineItem polyline in AllPolylines)
            {
                // Unchecked polylines are not stop areas and are skipped.
                if (!polyline.Ex__Value.ReadonlyValue)
                {
                    continue;
                }
                
                // Only check for lines in the Lower Jaw Tooth View
                if (!polyline.DO.HasFlag(eDentalObject.LowerJawToothView))
                {
                    continue;
                }
                
                bool? isIntersection = await VisLib.Core.Tools.ArePolylinesIntersecting(db, polyline.DO, 0f);
                // A null result counts as intersecting, so a test that cannot decide fails
                // validation.
                if (isIntersection ?? true)
                {
                    status = false;
                    break;
                }
            }
        }

        // The first failure reports the clash with the slot 2 object and returns before the
        // pairwise check.
        if (!status)
        {
            await MainViewModel.InformationDialogByResources("Validation_CTStopAreas_DB_Title",
                "Validation_CTStopAreas_DB_Message");
            return false;
        }

        if (status)
        {
            foreach (StopAreasPolylineItem polyline1 in AllPolylines)
            {
                if (!polyline1.Ex__Value.ReadonlyValue)
                {
                    continue;
                }
                
                // Only check for lines in the Lower Jaw Tooth View
                if (!polyline1.DO.HasFlag(eDentalObject.LowerJawToothView))
                {
                    continue;
                }

                // Pairs each checked lower-view polyline with every checked lower-view polyline in
                // the collection.
                foreach (StopAreasPolylineItem polyline2 in AllPolylines)
                {
                    if (!polyline2.Ex__Value.ReadonlyValue)
                    {
                        continue;
                    }
                    
                    // Only check for lines in the Lower Jaw Tooth View
                    if (!polyline2.DO.HasFlag(eDentalObject.LowerJawToothView))
                    {
                        continue;
                    }

                    bool? isIntersection = await VisLib.Core.Tools.ArePolylinesIntersecting(polyline1.DO, polyline2.DO, 0f);
                    if (isIntersection ?? true)
                    {
                        status = false;
                        break;
                    }
                }

                // Carries the inner break outward, so the search ends at the first intersecting
                // pair.
                if (!status)
                {
                    break;
                }
            }
        }

        if (!status)
        {
            await MainViewModel.InformationDialogByResources("Validation_CTStopAreas_Self_Title",
                "Validation_CTStopAreas_Self_Message");
            return false;
        }

        return status;
    }
}
