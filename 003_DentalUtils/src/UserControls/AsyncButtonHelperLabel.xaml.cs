/*
 * Shows the state of an AsyncButtonHelper as status flags and a text. The attached helper is
 * copied into a managed property. Chains built in the constructor watch that helper's State,
 * InProgress and Message, and recompute the ShowError, ShowWarning, ShowSuccess, ShowProgress and
 * Text dependency properties from them. Every setter writes through Set, which calls SetValue only
 * when the value differs. Each change callback sends a value set from outside, such as by a
 * binding, back through the matching CLR setter.
 */
using Dental.Utils.Controls;
using Microsoft.UI.Xaml;
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains;
using Dental.Utils.MVVM.ManagedProperties.Chains.Multi;
using Microsoft.UI;
using EState = Dental.Utils.Controls.EState;

namespace Dental.Utils.UserControls;

public sealed partial class AsyncButtonHelperLabel
{
    /// <summary>
    /// Holds the helper that the constructor's chains observe; it is fed only from the
    /// AsyncButtonHelper setter.
    /// </summary>
    private readonly Property<AsyncButtonHelper> _helper = new();

    public AsyncButtonHelper AsyncButtonHelper
    {
        get => (AsyncButtonHelper)GetValue(AsyncButtonHelperProperty);
        set
        {
            Set(AsyncButtonHelperProperty, value);
            // The dependency property is updated first. The helper is then pushed into _helper,
            // which makes the chains recompute all five outputs.
            _helper.Set(value, false, true, true);
        }
    }

    public static readonly DependencyProperty AsyncButtonHelperProperty =
        DependencyProperty.Register
        (    
            nameof(AsyncButtonHelper),
            typeof(AsyncButtonHelper),
            typeof(AsyncButtonHelperLabel),
            new PropertyMetadata(null, (o, args) =>
            {
                // The callback reroutes values assigned directly to the dependency property
                // through the CLR setter, so _helper stays in step with bindings.
                if (o is not AsyncButtonHelperLabel p)
                {
                    return;
                }

                // At this point the dependency property already holds the new value, so Set is a
                // no-op and only the _helper update takes effect.
                p.AsyncButtonHelper = (AsyncButtonHelper)args.NewValue;
            })
        );
    
    public bool ShowError
    {
        get => (bool)GetValue(ShowErrorProperty);
        set => Set(ShowErrorProperty, value);
    }

    public static readonly DependencyProperty ShowErrorProperty =
        DependencyProperty.Register
        (    
            nameof(ShowError),
            typeof(bool),
            typeof(AsyncButtonHelperLabel),
            new PropertyMetadata(false, (o, args) =>
            {
                if (o is not AsyncButtonHelperLabel p)
                {
                    return;
                }

                // Assigning the value the property already holds makes Set return false, so this
                // self-assignment stops here.
                p.ShowError = (bool)args.NewValue;
            })
        );
    
    public bool ShowWarning
    {
        get => (bool)GetValue(ShowWarningProperty);
        set => Set(ShowWarningProperty, value);
    }

    public static readonly DependencyProperty ShowWarningProperty =
        DependencyProperty.Register
        (    
            nameof(ShowWarning),
            typeof(bool),
            typeof(AsyncButtonHelperLabel),
            new PropertyMetadata(false, (o, args) =>
            {
                if (o is not AsyncButtonHelperLabel p)
                {
                    return;
                }

                p.ShowWarning = (bool)args.NewValue;
            })
        );
    
    public bool ShowSuccess
    {
        get => (bool)GetValue(ShowSuccessProperty);
        set => Set(ShowSuccessProperty, value);
    }

    public static readonly DependencyProperty ShowSuccessProperty =
        DependencyProperty.Register
        (    
            nameof(ShowSuccess),
            typeof(bool),
            typeof(AsyncButtonHelperLabel),
            new PropertyMetadata(false, (o, args) =>
            {
                if (o is not AsyncButtonHelperLabel p)
                {
                    return;
                }

                p.ShowSuccess = (bool)args.NewValue;
            })
        );
    
    public bool ShowProgress
    {
        get => (bool)GetValue(ShowProgressProperty);
        set => Set(ShowProgressProperty, value);
    }

    public static readonly DependencyProperty ShowProgressProperty =
        DependencyProperty.Register
        (    
            nameof(ShowProgress),
            typeof(bool),
            typeof(AsyncButtonHelperLabel),
            new PropertyMetadata(false, (o, args) =>
            {
                if (o is not AsyncButtonHelperLabel p)
                {
                    return;
                }

                p.ShowProgress = (bool)args.NewValue;
            })
        );
    
    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => Set(TextProperty, value);
    }

    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register
        (    
            nameof(Text),
            typeof(string),
            typeof(AsyncButtonHelperLabel),
            new PropertyMetadata(null, (o, args) =>
            {
                if (o is not AsyncButtonHelperLabel p)
                {
                    return;
                }

                p.Text = (string)args.NewValue;
            })
        );

    public AsyncButtonHelperLabel()
    {
        // The generated components are initialized before the chains are built, because the chain
        // callbacks write dependency properties at once.
        InitializeComponent();

        // The error flag is true only when the first chained value is non-null, State is Error and
        // the helper is not in progress. For example, State Error with InProgress true gives false
        // here and true for ShowProgress, so the progress display replaces the status.
        _ = new Property<bool>(MultiChain.Get(() => _helper, () => _helper.Value?.State, () => _helper.Value?.InProgress,
            (a, b, c) => a is not null && b == EState.Error && !c, (_, _, self) => ShowError = self.Value));

        // Same rule as the error flag, but for the Warning state.
        _ = new Property<bool>(MultiChain.Get(() => _helper, () => _helper.Value?.State, () => _helper.Value?.InProgress,
            (a, b, c) => a is not null && b == EState.Warning && !c, (_, _, self) => ShowWarning = self.Value));

        // Same rule for Success. At most one of the three status flags can be true at a time,
        // since State has one value.
        _ = new Property<bool>(MultiChain.Get(() => _helper, () => _helper.Value?.State, () => _helper.Value?.InProgress,
            (a, b, c) => a is not null && b == EState.Success && !c, (_, _, self) => ShowSuccess = self.Value));

        // Progress depends only on InProgress and ignores State.
        _ = new Property<bool>(MultiChain.Get(() => _helper, () => _helper.Value?.InProgress, (a, b) => a is not null && b,
            (_, _, self) => ShowProgress = self.Value));

        // With no helper the text becomes an empty string rather than the last message.
        _ = new Property<string>(MultiChain.Get(() => _helper, () => _helper.Value?.Message,
            (a, b) => a is not null ? b : string.Empty, (_, _, self) => Text = self.Value));
    }

    /// <returns>True if the value has been updated,
    /// False if it has not changed.</returns>
    public bool Set<T>(DependencyProperty property, T field)
    {
        // The stored value is read back as T, so T must match the property's registered type.
        var prev = (T)GetValue(property);
        // The default comparer decides equality, so equal strings or equal booleans skip the write
        // and raise no change callback.
        if (EqualityComparer<T>.Default.Equals(field, prev))
        {
            return false;
        }

        // The write happens only on a real change; the caller learns this from the returned true.
        SetValue(property, field);
        return true;
    }
}
