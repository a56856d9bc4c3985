/*
 * Free-forming brush modes, and a renderer interface that switches to a mode given a brush id,
 * size, strength and the dental objects used as colliders.
 */
using System.Threading.Tasks;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Core;

namespace Dental.VisLib.Renderer;

public enum EFreeFormingMode {

    Undefined = -1,

    Smooth    = 0,
    Flatten   = 1,
    Add       = 2,
    Remove    = 3,

};

public interface IFreeFormingRender : IRendererBase {
    Task<bool> SetModeAsync(EFreeFormingMode mode, uint brushID, float brushSize, float strength,
        eDentalObject[] colliders);
}
