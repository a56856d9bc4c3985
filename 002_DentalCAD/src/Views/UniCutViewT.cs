/*
 * Gives UniCutVM views a non-generic typed user-control base.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;

namespace Dental.CAD.Views;

public abstract class UniCutViewT() : TypedUserControl<UniCutVM>(false, false);
