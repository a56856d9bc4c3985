/*
 * Maps a bool to the Visible or Hidden password reveal mode and back; a parameter containing "!"
 * makes false the value that reveals.
 */
using Microsoft.UI.Xaml.Controls;
using Dental.Utils.Core.Converters;

namespace Dental.Utils.Controls;

/// <summary>
/// Base1: Boolean (param:"!", default false)
/// </summary>
public class SetPasswordRevealModeConverterBase : DataConverterBase<bool, PasswordRevealMode> {

    public override bool GetImpl(PasswordRevealMode value, object? parameter) {
        var param = (parameter as string)?.Contains("!") != true;
        // This evaluates as (value == Visible) == param, so Peek and Hidden both read back as not
        // revealed.
        return value == PasswordRevealMode.Visible == param;
    }

    public override PasswordRevealMode SetImpl(bool value, object? parameter) {
        var param = (parameter as string)?.Contains("!") != true;
        if (param != value) return PasswordRevealMode.Hidden;
        return PasswordRevealMode.Visible;

    }

}

/// <summary>
/// Composite converter
/// </summary>
public class SetPasswordRevealModeConverter : CompositeConverter {

    /// <summary>
    /// Wraps the single base converter in a CompositeConverter.
    /// </summary>
    public SetPasswordRevealModeConverter() : base(new SetPasswordRevealModeConverterBase()) { }

}
