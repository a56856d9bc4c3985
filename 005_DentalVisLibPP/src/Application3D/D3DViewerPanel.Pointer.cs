using Dental.Utils.Interaction;
using Dental.VisLibPP.Interaction;
using Microsoft.UI.Input;
using Windows.System;

namespace Dental.VisLibPP.Application3D
{
    public partial class D3DViewerPanel
    {
        /// <summary>
        /// Hands a pointer press on a 3D panel to the panel's event dispatcher.
        /// </summary>
        public static void AddPointerClick(object sender, PointerPoint point, VirtualKeyModifiers keyModifiers, EventDispatcher dispatcher)
            => dispatcher.AddEvent(EInteractionType.PointerPressed, point, keyModifiers);

        /// <summary>
        /// Hands a pointer move on a 3D panel to the panel's event dispatcher.
        /// </summary>
        public static void AddPointerMovement(object sender, PointerPoint point, VirtualKeyModifiers keyModifiers, EventDispatcher dispatcher)
            => dispatcher.AddEvent(EInteractionType.PointerMoved, point, keyModifiers);

        /// <summary>
        /// Hands a pointer release on a 3D panel to the panel's event dispatcher.
        /// </summary>
        public static void AddPointerRelease(object sender, PointerPoint point, VirtualKeyModifiers keyModifiers, EventDispatcher dispatcher)
            => dispatcher.AddEvent(EInteractionType.PointerReleased, point, keyModifiers);
    }
}
