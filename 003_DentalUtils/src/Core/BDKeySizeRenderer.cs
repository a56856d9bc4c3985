/*
 * Turns a text field into a Dynamic named KeySize that carries the field's raw value, and exposes
 * a fixed SpecialRendererId under which RuleCollection registers this renderer.
 */
using System;


namespace Dental.Utils.Core
{
    public class BDKeySizeRenderer : DentalProjectFieldRendererBase<Dynamic, JsonTextField>
    {
        public override Dynamic Render(int toothNumber, JsonTextField field)
        {
            Dynamic ret = new Dynamic();

            ret.Name = "KeySize";
            ret.DataType = "ignore";
            ret.Value = field.Value;

            return ret;
        }

        public BDKeySizeRenderer() : base()
        {
            SpecialRendererId = Guid.Parse("{E2C1DD8B-70EE-4E5A-AEF1-C80F5499FB7E}");
        }
    }
}
