using Dental.CAD.ViewModels.CuTr;
using Dental.Utils.Controls;

namespace Dental.CAD.Views.CuTr;

/// <summary>
/// Abstract shared base type for the CT outflow-channel-related views.
/// </summary>
public abstract class CTOutflowChannelViewT : TypedUserControl<CTOutflowChannelVM>
{
    /// <summary>
    /// Both base constructor flags are false, so derived views never enable those optional control
    /// features.
    /// </summary>
    protected CTOutflowChannelViewT() : base(false, false)
    {
    }
}
