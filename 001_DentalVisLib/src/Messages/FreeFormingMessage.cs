/*
 * Message carrying the target dental object, the free-forming mode, the brush ID and whether teeth
 * removal was applied.
 */
using Dental.VisLibPP.Core;

namespace Dental.VisLib.Messages
{
    public class FreeFormingMessage
    {
        public eDentalObject DentalObject { get; set; }
        public bool TeethRemovalWasApplied { get; set; }
        public Renderer.EFreeFormingMode FreeFormingMode { get; set; }
        public uint BrushID { get; set; }
    }
}
