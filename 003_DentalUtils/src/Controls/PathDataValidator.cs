using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Markup;
using Dental.Utils.Core.Converters;

namespace Dental.Utils.Controls;

public class PathDataValidator : OneWayConverter<string, Geometry> {

    /// <summary>
    /// only set
    /// </summary>
    /// <param name="value">The incoming datatype to be converted</param>
    /// <param name="parameter">converters must adhere to this object for parameterization. If your converter
    /// does not require parameterisation, leave the converter as-is and ignore this parameter object. If you need to pass more
    /// than one parameter, use a delimited string, and perform string splitting inside your converter.
    /// </param>
    /// <returns>
    /// The converted datatype
    /// </returns>
    public override Geometry? SetImpl(string? value, object? parameter) {
        try {
            // Invalid or null path data is caught below, so the control still gets a geometry.
            return (Geometry)XamlBindingHelper.ConvertValue(typeof(Geometry), value);
        } catch {
            // This fallback geometry is drawn whenever the input cannot be parsed. It is a
            // hard-coded path that ignores the input.
            return (Geometry)XamlBindingHelper.ConvertValue(typeof(Geometry), "M6.1999817,0L16,9.8000031 25.799988,0 32,6.1999969 22.199982,16 32,25.800003 25.799988,32 16,22.199997 6.1999817,32 0,25.800003 9.7999878,16 0,6.1999969z");
        }
    }


}
