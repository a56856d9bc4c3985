using System.Collections.Generic;
using System.Numerics;

namespace Dental.VisLibPP.Core
{
    /// <summary>
    /// Points a style asks a renderer to highlight: the dental point objects whose positions are
    /// looked up, and the radius and colour of each highlight.
    /// </summary>
    public class HighlightPoints
    {
        public IEnumerable<eDentalObject> DentalPointObjects { get; set; }

        public float Radius { get; set; }

        public Vector4 Color { get; set; }
    }
}
