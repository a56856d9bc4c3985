/*
 * Declares a view model for one global action: a visibility flag, a label, a button caption and
 * help text, a menu caption given as a plain string rather than a UI property, and the
 * asynchronous action itself.
 */
using System;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.CAD.ViewModels.BaseClasses;

public interface IGlobalActionVM : IPropertyChanged
{
    UIPropertyS<bool> DisplayGlobalAction { get; }
    UIPropertyC<string> GlobalActionLabel { get; }
    UIPropertyC<string> GlobalActionButtonCaption { get; }
    UIPropertyC<string> GlobalActionButtonHelp { get; }
    String GlobalActionMenuCaption { get; }
    System.Threading.Tasks.Task GlobalActionAsync();
}
