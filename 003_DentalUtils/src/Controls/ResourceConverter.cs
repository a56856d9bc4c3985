using Dental.Utils.Core.Converters;

namespace Dental.Utils.Controls;

/// <summary>
/// Composite converter: a string value is the resource key itself (Base1); any other value is
/// combined with the parameter and the app mode (Base2).
/// </summary>
public class ResourceConverter : CompositeConverter {

    public ResourceConverter() : base(AllConverters.RC1, AllConverters.RC2) { }

}
