/*
 * Special text renderer with a fixed SpecialRendererId. It reads a value shaped like "upper-lower"
 * and emits a Dynamic named LoadSize with DataType "ignore". For an upper-jaw tooth it takes the
 * part before the dash, otherwise the part after: "2-3" gives "2" for upper teeth and "3" for
 * lower teeth.
 */
using System;

namespace Dental.Utils.Core
{
    /// <summary>
    /// Renderer for dynamic select teeth
    /// </summary>
    public class SolbeNorelectionRenderer : DentalProjectFieldRendererBase<Dynamic, JsonTextField>
    {
        public SolbeNorelectionRenderer()
        {
            SpecialRendererId = Guid.Parse("{85BA55EE-3893-4D17-BD94-42F400C47314}");
        }

        public override Dynamic Render(int toothNumber, JsonTextField field)
        {
            string[] selection = field.Value.Split('-');

            Dynamic dynamicElement = new Dynamic
            {
                Name = "LoadSize",
                DataType = "ignore",
            };
            if (Tooth.GetIsOnUpperJaw(toothNumber))
            {
                dynamicElement.Value = selection[0];
            }
            else
            {
                dynamicElement.Value = selection[1];
            }
            return dynamicElement;
        }
    }
}
