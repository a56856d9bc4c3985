using System.Collections.Generic;
using System.Numerics;
using Dental.Utils.Core.IO;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Widget;

namespace Dental.VisLibPP.DirectX.Controls
{
    public abstract partial class D3DApplicationBase
    {
        /// <summary>
        /// One screenshot to capture: the file and folder it is saved to, the view, its size (the panel
        /// size where none is given) and which renderers and widgets it shows.
        /// </summary>
        public class ScreenshotSettings
        {
            public string FileName { get; set; }

            public LTSFolder Destination { get; set; }

            public Matrix4x4 View { get; set; } = Matrix4x4.Identity;

            public int? Width { get; set; }

            public int? Height { get; set; }

            /// <summary>
            /// Centres the camera on the shown renderers before the capture.
            /// </summary>
            public bool? AdjustView { get; set; }

            /// <summary>
            /// Styles the renderers for the capture: the ones not in OnlyRenderers are hidden.
            /// </summary>
            public bool AutoStyleRenderers { get; set; }

            /// <summary>
            /// When not empty, only these renderers are shown.
            /// </summary>
            public List<RendererBase> OnlyRenderers { get; } = new();

            public List<RendererBase> HideRenderers { get; } = new();

            public List<WidgetBase> HideWidgets { get; } = new();

            /// <summary>
            /// Encodes the image fast (larger file), as for thumbnails.
            /// </summary>
            public bool Fast { get; set; }
        }
    }
}
