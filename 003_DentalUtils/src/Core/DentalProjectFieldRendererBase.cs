/*
 * Base class that maps a field and a tooth number to an output element, with an optional
 * special-renderer id.
 */
using System;

namespace Dental.Utils.Core
{
    public abstract class DentalProjectFieldRendererBase<TReturn, TField>
    {
        public Guid SpecialRendererId { get; set; } = Guid.Empty;

        public abstract TReturn Render(int toothNumber, TField field);
    }
}
