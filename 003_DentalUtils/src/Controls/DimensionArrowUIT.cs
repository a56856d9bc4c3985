/*
 * Gives subclasses a TypedUserControl over DimensionArrow, built with both base constructor flags
 * false.
 */
namespace Dental.Utils.Controls;

    public abstract class DimensionArrowUIT : TypedUserControl<DimensionArrow>
    {
        protected DimensionArrowUIT() : base(false, false) { }
    }
