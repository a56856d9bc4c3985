/*
 * Dialog enums for default buttons, dialog results and message-box button sets, and a content box
 * control that exposes its view model.
 */
using System;

namespace Dental.Utils.Popups
{
    public enum ContentDialogButton
    {
        None = 0,
        Primary = 1,
        Secondary = 2,
        Close = 3,
    }

    /// <summary>
    /// Unlike ContentDialogButton, this enum has no Close value.
    /// </summary>
    public enum ContentDialogResult
    {
        None = 0,
        Primary = 1,
        Secondary = 2,
    }

    public enum EDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
        Yes = 3,
        No = 4,
        Skip = 5,
        YesToAll = 6,
        NoToAll = 7,
        Primary = 8,
        Secondary = 9,
        Tertiary = 10,
        PrimaryToAll = 11,
        SecondaryToAll = 12,
        TertiaryToAll = 13,
    }

    /// <summary>
    /// Each button is a distinct bit; ButtonNo (8) is declared after ButtonSkip (16), but they do
    /// not overlap, so ButtonYes | ButtonNo is 12.
    /// </summary>
    [Flags]
    public enum EMessageBoxButton
    {
        ButtonNone = 0,
        ButtonOK = 1,
        ButtonCancel = 2,
        ButtonYes = 4,
        ButtonSkip = 16,
        ButtonNo = 8,
    }

    public interface IContentBoxControl
    {
        ContentBoxViewModelBase Model { get; }
    }
}
