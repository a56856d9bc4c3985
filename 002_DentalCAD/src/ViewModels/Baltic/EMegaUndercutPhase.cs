/*
 * Orders three phases, with Undercut as the zero default.
 */
using Dental.Utils.MVVM.ManagedProperties;
using Dental.CAD.Manager;

namespace Dental.CAD.ViewModels.Baltic;

public enum EMegaUndercutPhase
{
    Undercut,
    Milling,
    Final
}
