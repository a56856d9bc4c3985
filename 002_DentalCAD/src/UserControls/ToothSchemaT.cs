/*
 * Declares an abstract, non-generic base that fixes TypedUserControl's type argument to
 * ToothSchemaBase, passing false for both base constructor arguments.
 */
#pragma warning disable CS8305 // Type is for evaluation purposes only and is subject to change or removal in future updates.
#pragma warning disable CS1591 // Ignore missing doc comments

using Dental.CAD.ViewModels;
using Dental.Utils.Controls;
using Dental.Utils.MVVM;

namespace Dental.CAD.UserControls;

public abstract class ToothSchemaT : TypedUserControl<ToothSchemaBase>
{
    protected ToothSchemaT() : base(false, false) { }
}
