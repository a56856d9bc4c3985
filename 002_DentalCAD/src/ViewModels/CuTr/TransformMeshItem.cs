/*
 * Pairs a display-name key and an async bool value with the dental object the entry refers to,
 * which is fixed at construction.
 */
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.Pairs;

namespace Dental.CAD.ViewModels.CuTr;

public class TransformMeshItem : SyncCKeyAsyncSValuePair<string, bool>
{
    public readonly VisLibPP.Core.eDentalObject DO;

    public TransformMeshItem(UIPropertyCA<string> key, AsyncUIPropertyCA<bool> value, VisLibPP.Core.eDentalObject @do) : base(key, value)
    {
        DO = @do;
    }
}
