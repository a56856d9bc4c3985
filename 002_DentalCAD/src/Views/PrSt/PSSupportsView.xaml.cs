/*
 * Declares a non-generic abstract base that fixes the supports view's control type to
 * PSSupportsVM.
 */
using Dental.CAD.ViewModels.PrSt;
using Dental.Utils.Controls;

namespace Dental.CAD.Views.PrSt;

public abstract class PSSupportsViewT : TypedUserControl<PSSupportsVM>;
