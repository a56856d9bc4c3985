/*
 * Wraps either a printer work type or a material as a selectable list entry whose name starts as
 * that item's display name.
 */
namespace Dental.CAD.Logic.PrSt
{
    using Utils.MVVM;
    using Utils.MVVM.ManagedProperties;
    using Utils.WorkTypes.Json;

    public class PrinterMaterialAssociation : PropertyChangedBase
    {
        public readonly UIPropertyS<bool> Selected;
        /// <summary>
        /// Each constructor sets only one of Printer and Material and leaves the other null, which
        /// tells callers what kind of entry this is.
        /// </summary>
        public readonly WorkType Printer;
        public readonly Material Material;
        public readonly UIPropertyC<string> Name;

        public PrinterMaterialAssociation(WorkType p)
        {
            Printer = p;
            Selected = new UIPropertyS<bool>(UID(nameof(Selected)),null);
            // The default name is read from the printer's DisplayName once, at construction.
            Name = new UIPropertyC<string>(UID(nameof(Name)),
                new UIPropertyCA<string>(
                    defaultValue:p.DisplayName),false);
        }

        public PrinterMaterialAssociation(Material m)
        {
            Material = m;
            Selected = new UIPropertyS<bool>(UID(nameof(Selected)),null);
            // Same as the printer constructor, but the name comes from the material.
            Name = new UIPropertyC<string>(UID(nameof(Name)),
                new UIPropertyCA<string>(
                    defaultValue:m.DisplayName),false);
        }
    }
}
