/*
 * Turns an app category into a localized name, which a string parameter can route through a
 * further resource lookup.
 */
using System;
using Dental.Utils.Core.Converters;
using Dental.Utils.Portal;

namespace Dental.Utils.Controls;

[Obsolete("Inefficient coding! Must be UIProperty with autocomputation")]
public class AppCategoryToStringConverter : OneWayConverter<EAppCategory, string> {
    public override string SetImpl(EAppCategory value, object? parameter) {
        // Categories not listed here leave resValue null.
        string  resValue = value switch {
          EAppCategory.CAD          => Resources.GetString("AppCategory_CAD")!,
          EAppCategory.Scanner      => Resources.GetString("AppCategory_Scanner")!,
          EAppCategory.ModelCreator => Resources.GetString("AppCategory_ModelCreator")!,
          EAppCategory.CAM          => Resources.GetString("AppCategory_CAM")!,
          _                         => null
        };
        // Without a string parameter, the category name, or null, is returned unchanged.
        if (parameter is not string prm) return resValue;
        // A string parameter is looked up as a resource key, with the category name passed as the
        // second argument.
        return Resources.GetString(prm, resValue);

    }

}
