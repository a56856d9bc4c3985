/*
 * Maps an activation target to a localized label fetched through Resources.GetString, for one-way
 * binding.
 */
using System;
using Dental.Utils.Core;
using Dental.Utils.Core.Converters;

namespace Dental.Utils.Controls;

[Obsolete("Inefficient coding! Must be UIProperty with autocomputation")]
public class ActivationTypeToTextConverter : OneWayConverter<EActivationTarget, string> {
    /// <summary>
    /// Only the three named targets get a label; any other value yields an empty string without a
    /// resource lookup.
    /// </summary>
    public override string SetImpl(EActivationTarget value, object? parameter) => value switch {
      EActivationTarget.User         => Resources.GetString("License_User")!,
      EActivationTarget.Machine      => Resources.GetString("License_Machine")!,
      EActivationTarget.Organization => Resources.GetString("License_Organization")!,
      _                              => string.Empty
    };

}
