/*
 * Extends the sidebar with a title, a subtitle, primary, secondary and help commands, their button
 * texts, a button-visibility flag, enable flags and an overlay flag, all as dependency properties
 * for this type's own template. The constructor supplies a close command that sets IsShownUIP to
 * false, so closing goes through the same shared property that the base class passes to
 * _showResponse. The string properties default to empty text and the command properties other than
 * CloseCommand stay null unless assigned.
 */
using System;
using Dental.Utils.MVVM.RelayCommands;
using Microsoft.UI.Xaml;

namespace Dental.Utils.Controls;

public class SidebarControlManagerDefault : SidebarControl
{
    /// <summary>
    /// Code that calls this constructor directly compiles with an obsolete warning carrying the
    /// attribute's message; the type itself is not marked.
    /// </summary>
    [Obsolete("ISSUE HERE")]
    public SidebarControlManagerDefault()
    {
        // Replaces the base style key, so the implicit style for this type supplies the template
        // instead of the base sidebar style.
        DefaultStyleKey = typeof(SidebarControlManagerDefault);

        // The lambda reads IsShownUIP when the command runs, not now, so it acts on whichever
        // property is attached then; at construction it is still null.
        var closeCommand = new RelayCommand(new RCCA(null, null, false, false, false, false), null,
            () => { IsShownUIP.Set(false); });

        // Stored as a local value, so a CloseCommand assigned later from XAML or code replaces
        // this one.
        SetValue(CloseCommandProperty, closeCommand);
    }
    
    /// <summary>
    /// The string properties default to string.Empty, so text bound in the template starts empty
    /// rather than null.
    /// </summary>
    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(
            nameof(Title),
            typeof(string),
            typeof(SidebarControlManagerDefault),
            new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty SubtitleProperty =
        DependencyProperty.Register(
            nameof(Subtitle),
            typeof(string),
            typeof(SidebarControlManagerDefault),
            new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty PrimaryButtonTextProperty =
        DependencyProperty.Register(
            nameof(PrimaryButtonText),
            typeof(string),
            typeof(SidebarControlManagerDefault),
            new PropertyMetadata(string.Empty));

    /// <summary>
    /// Kept beside HelpCommand as a plain string; nothing in this class reads it.
    /// </summary>
    public static readonly DependencyProperty HelpCommandParameterProperty =
        DependencyProperty.Register(
            nameof(HelpCommandParameter),
            typeof(string),
            typeof(SidebarControlManagerDefault),
            new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty SecondaryButtonTextProperty =
        DependencyProperty.Register(
            nameof(SecondaryButtonText),
            typeof(string),
            typeof(SidebarControlManagerDefault),
            new PropertyMetadata(string.Empty));

    /// <summary>
    /// No metadata is given, so this holds null until the constructor stores the close command.
    /// </summary>
    public static readonly DependencyProperty CloseCommandProperty =
        DependencyProperty.Register(
            nameof(CloseCommand),
            typeof(IRelayCommand),
            typeof(SidebarControlManagerDefault),
            null);

    /// <summary>
    /// The help, primary and secondary commands are never set in this class and stay null unless
    /// the control's user assigns them.
    /// </summary>
    public static readonly DependencyProperty HelpCommandProperty =
        DependencyProperty.Register(
            nameof(HelpCommand),
            typeof(IRelayCommand),
            typeof(SidebarControlManagerDefault),
            null);

    public static readonly DependencyProperty PrimaryCommandProperty =
        DependencyProperty.Register(
            nameof(PrimaryCommand),
            typeof(IRelayCommand),
            typeof(SidebarControlManagerDefault),
            null);

    public static readonly DependencyProperty SecondaryCommandProperty =
        DependencyProperty.Register(
            nameof(SecondaryCommand),
            typeof(IRelayCommand),
            typeof(SidebarControlManagerDefault),
            null);

    /// <summary>
    /// Defaults to true; the change callback writes the new value back through the CLR setter into
    /// the same property.
    /// </summary>
    public static readonly DependencyProperty ShowButtonsProperty =
        DependencyProperty.Register(
            nameof(ShowButtons),
            typeof(bool), typeof(SidebarControlManagerDefault), new PropertyMetadata(true,
                (o, args) =>
                {
                    if (o is not SidebarControlManagerDefault scmd)
                        return;

                    scmd.ShowButtons = (bool)args.NewValue;
                })
        );

    /// <summary>
    /// Both enable flags default to true, so the buttons start enabled; their callbacks follow the
    /// ShowButtons pattern.
    /// </summary>
    public static readonly DependencyProperty IsPrimaryButtonEnabledProperty =
        DependencyProperty.Register(
            nameof(IsPrimaryButtonEnabled),
            typeof(bool),
            typeof(SidebarControlManagerDefault),
            new PropertyMetadata(true,
                (o, args) =>
                {
                    if (o is not SidebarControlManagerDefault scmd)
                        return;

                    scmd.IsPrimaryButtonEnabled = (bool)args.NewValue;
                }));

    public static readonly DependencyProperty IsSecondaryButtonEnabledProperty =
        DependencyProperty.Register(
            nameof(IsSecondaryButtonEnabled),
            typeof(bool),
            typeof(SidebarControlManagerDefault),
            new PropertyMetadata(true,
                (o, args) =>
                {
                    if (o is not SidebarControlManagerDefault scmd)
                        return;

                    scmd.IsSecondaryButtonEnabled = (bool)args.NewValue;
                }));

    public IRelayCommand PrimaryCommand
    {
        get => (IRelayCommand)GetValue(PrimaryCommandProperty);
        set => SetValue(PrimaryCommandProperty, value);
    }
    
    public IRelayCommand SecondaryCommand
    {
        get => (IRelayCommand)GetValue(SecondaryCommandProperty);
        set => SetValue(SecondaryCommandProperty, value);
    }

    public IRelayCommand CloseCommand
    {
        get => (IRelayCommand)GetValue(CloseCommandProperty);
        set => SetValue(CloseCommandProperty, value);
    }

    public IRelayCommand HelpCommand
    {
        get => (IRelayCommand)GetValue(HelpCommandProperty);
        set => SetValue(HelpCommandProperty, value);
    }

    public string HelpCommandParameter
    {
        get => (string)GetValue(HelpCommandParameterProperty);
        set => SetValue(HelpCommandParameterProperty, value);
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string Subtitle
    {
        get => (string)GetValue(SubtitleProperty);
        set => SetValue(SubtitleProperty, value);
    }

    public string PrimaryButtonText
    {
        get => (string)GetValue(PrimaryButtonTextProperty);
        set => SetValue(PrimaryButtonTextProperty, value);
    }

    public string SecondaryButtonText
    {
        get => (string)GetValue(SecondaryButtonTextProperty);
        set => SetValue(SecondaryButtonTextProperty, value);
    }

    public bool ShowButtons
    {
        get => (bool)GetValue(ShowButtonsProperty);
        set => SetValue(ShowButtonsProperty, value);
    }

    public bool IsPrimaryButtonEnabled
    {
        get => (bool)GetValue(IsPrimaryButtonEnabledProperty);
        set => SetValue(IsPrimaryButtonEnabledProperty, value);
    }

    public bool IsSecondaryButtonEnabled
    {
        get => (bool)GetValue(IsSecondaryButtonEnabledProperty);
        set => SetValue(IsSecondaryButtonEnabledProperty, value);
    }

    /// <summary>
    /// Defaults to false and has no change callback, so setting it does nothing inside this class
    /// itself.
    /// </summary>
    public static readonly DependencyProperty IsOverlayVisibleProperty =
        DependencyProperty.Register(
            nameof(IsOverlayVisible),
            typeof(bool),
            typeof(SidebarControlManagerDefault),
            new PropertyMetadata(false));

    public bool IsOverlayVisible
    {
        get => (bool)GetValue(IsOverlayVisibleProperty);
        set => SetValue(IsOverlayVisibleProperty, value);
    }
}
