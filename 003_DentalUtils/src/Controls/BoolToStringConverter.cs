using Dental.Utils.Core.Converters;

namespace Dental.Utils.Controls;

/// <summary>
/// Composite converter: a bool (or null) gives the "Bool_True"/"Bool_False" text (Base1); any other
/// value gives bool.FalseString (Base2).
/// </summary>
public class BoolToStringConverter : CompositeConverter {

    public BoolToStringConverter() : base(AllConverters.BTSC1, AllConverters.BTSC2) { }

}
