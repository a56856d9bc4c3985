using Dental.Utils.Core.Converters;

namespace Dental.Utils.Controls;

/// <summary>
/// Composite converter: a bool passes through, a string is true when not empty, any other value is
/// true when not null. Parameter "!" inverts.
/// </summary>
public class NonNullBoolConverter : CompositeConverter {

    public NonNullBoolConverter() : base(AllConverters.VTBC1, AllConverters.VTBC2, AllConverters.VTBC3) { }

}
