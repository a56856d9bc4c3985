/*
 * Pairs a display-name key and an async checkbox value with the dental object it stands for,
 * serving as a stop-area list entry.
 */
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.Pairs;

namespace Dental.CAD.ViewModels.CuTr;

public class StopAreasPolylineItem : SyncCKeyAsyncSValuePair<string, bool>
{
    public readonly VisLibPP.Core.eDentalObject DO;

    public StopAreasPolylineItem(UIPropertyCA<string> key, AsyncUIPropertyCA<bool> value, VisLibPP.Core.eDentalObject @do) : base(key, value)
    {
        DO = @do;
    }
}
