/*
 * Extension methods map setting names given as strings to numeric-parameter and
 * reconstruction-type enum values. Blank input returns NULL, and names they cannot match are
 * logged rather than thrown on.
 */
using Dental.Utils;
using Dental.Utils.Core;

namespace Dental.CAD.Manager;
public static class Extensions
{
    public static ENumericParameterEnum ToNumericParameterEnum(this string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return ENumericParameterEnum.NULL;
        // These names differ from their enum members, so they are matched before the generic
        // parse, e.g. "MinThickness" gives DentureBorder_BaseThickness.
        switch (value)
        {
            case "ProstheticBaseBottomBlockOutOffset":
                return ENumericParameterEnum.Undercuts_Offset;
            case "ProstheticBaseBottomBlockOutAngle":
                return ENumericParameterEnum.Undercuts_Angle;
            case "MinThickness" or "MaterialMinimumThickness":
                return ENumericParameterEnum.DentureBorder_BaseThickness;
            case "ProstheticBaseBottomMorphologicalClosureRadius":
                return ENumericParameterEnum.MorphologicalClosureRadius;
        }
        // A failed parse becomes the enum's zero value; any result but NULL is returned at once.
        var pme = value.AsEnum<ENumericParameterEnum>().GetValueOrDefault();
        if (pme is not ENumericParameterEnum.NULL) return pme;
        RunningLog.Instance.WriteLine("{0}.{1} *** Unknown tool object: {2}", nameof(SettingsManager), nameof(ToNumericParameterEnum), value);
        return pme;
    }

    public static EReconstructionType ToReconstructionTypeEnum(this string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return EReconstructionType.NULL;
        // There is no alias table here, so only names AsEnum accepts resolve.
        var ret = value.AsEnum<EReconstructionType>().GetValueOrDefault();
        if (ret is not EReconstructionType.NULL) return ret;
        RunningLog.Instance.WriteLine("{0}.{1} *** Unknown reconstruction type: {2}", nameof(SettingsManager), nameof(ToReconstructionTypeEnum), value);
        return ret;
    }
}
