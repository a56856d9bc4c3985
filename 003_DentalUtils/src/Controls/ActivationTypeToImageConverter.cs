/*
 * Maps an activation target to an image resource looked up through Resources.GetResource, for
 * one-way binding.
 */
using System;
using Dental.Utils.Core;
using Dental.Utils.Core.Converters;

namespace Dental.Utils.Controls;

[Obsolete("Inefficient coding! Must be UIProperty with autocomputation")]
public class ActivationTypeToImageConverter : OneWayConverter<EActivationTarget, string> {
    /// <summary>
    /// User, Machine and Organization each get their own resource key; any other enum value falls
    /// back to the MI_QRCode resource.
    /// </summary>
    public override string SetImpl(EActivationTarget value, object? parameter) => value switch {
      EActivationTarget.User         => Resources.GetResource("MI_RegisterLizenzUser"),
      EActivationTarget.Machine      => Resources.GetResource("MI_RegisterLizenzLocal"),
      EActivationTarget.Organization => Resources.GetResource("MI_RegisterLizenzOrg"),
      _                              => Resources.GetResource("MI_QRCode")
    };

}
