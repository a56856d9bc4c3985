/*
 * Represents one pointer event together with its results. It is built from a point in rendering
 * pixels and derives the interface point and a screen-space position. It carries button and key
 * state, and the handlers that process it fill in the hit result, tooltip and grabbed renderer.
 */
using Vortice.Mathematics;

using Windows.Foundation;
using Windows.System;

using Dental.Utils;
using Dental.Utils.Interaction;
using System.Numerics;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Application3D;

namespace Dental.VisLibPP.Interaction;

public class InteractionSource
{
    /// <summary>
    /// Set by the dispatcher once processing ends.
    /// </summary>
    public bool Completed;
    public HitTestResult HitTestResult;
    public EInteractionType InteractionType;
    public bool IsLeftMouseButtonClicked;
    public bool IsRightMouseButtonClicked;
    public bool IsMiddleMouseButtonClicked;
    public bool Mark;
    public long Time;
    /// <summary>
    /// Set by the dispatcher when no later move waits in its queue.
    /// </summary>
    public bool LastOne { get; set; }
    public readonly VirtualKeyModifiers KeyModifiers;
    public readonly bool ForceApply;
    public string ToolTipMessage { get; set; }
    public Vector3 GlobalHitPoint { get; set; }
    public readonly D3DApp Target;
    public InteractionSource(D3DApp target, Point pt, VirtualKeyModifiers keyModifiers = VirtualKeyModifiers.None, bool forceApply = false)
    {
        KeyModifiers = keyModifiers;
        ForceApply = forceApply;
        ToolTipMessage = null;
        Target = target;
        ClickPointRendering = pt;

        // PointScreenSpace uses the center of the pixel the point falls in, mapped to -1..1 with y
        // up; for example, width 800 and x 400.3 give 400, so 400.5/800·2−1 = 0.00125, and height
        // 600 and y 10.2 give 10, so 1−10.5/600·2 = 0.965.
        var x = (int)Math.Round(pt.X - 0.5);
        var y = (int)Math.Round(pt.Y - 0.5);

        var scale = Target.DPIScale;
        // Interface coordinates are rendering pixels divided by DPIScale.
        ClickPointInterface = new Point(pt.X / scale, pt.Y / scale);
        PointScreenSpace = new Vector2(
            (x + 0.5f) / Target.Width * 2 - 1,
            1f - (y + 0.5f) / Target.Height * 2);
    }

    public Point ClickPointInterface { get; }
    public Point ClickPointRendering { get; }
    public Vector2 PointScreenSpace { get; }

    public bool IsAltPressed => KeyModifiers.HasFlag(VirtualKeyModifiers.Menu);
    public bool IsCtrlPressed => KeyModifiers.HasFlag(VirtualKeyModifiers.Control);
    public bool IsShiftPressed => KeyModifiers.HasFlag(VirtualKeyModifiers.Shift);

    public bool IsArea => HitTestResult?.HitsArea is not null && HitTestResult.HitsArea.Count != 0;

    public override string ToString() => $"{InteractionType} @ {Time}";

    public Ray GetScreenRay()
    {
        // Uses the unsnapped point; the ray starts at z = -1 and points along +Z.
        var p = ClickPointRendering;
        var o = new Vector3((float)(p.X / Target.Width * 2 - 1), (float)(1 - p.Y / Target.Height * 2), -1) ;
        var d = new Vector3(0, 0, 1);
        
        return new Ray(ref o, ref d);
    }

    public Ray GetGlobalRay()
    {
        // The inverse world-view-projection carries the screen ray into world space;
        // TransformNormal leaves out translation for the direction.
        var plane = Target.GetWorldViewProjection().InvertM();
        var screenRay = GetScreenRay();
        var o = Vector3.Transform(screenRay.Position, plane);
        var d = Vector3.TransformNormal(screenRay.Direction, plane);
        
        return new Ray(ref o, ref d);
    }

    public Renderers.RendererBase GrabbedRenderer { get; set; }
    
    /// <summary>
    /// The hit renderer takes precedence over the grabbed one.
    /// </summary>
    public Renderers.RendererBase ActiveRenderer => HitTestResult?.Renderer ?? GrabbedRenderer;

    /// <summary>
    /// Copies every settable member, including Completed; the hit result and renderers are shared
    /// references.
    /// </summary>
    public InteractionSource Copy() => new(Target, ClickPointRendering, KeyModifiers, ForceApply)
    { 
        Completed = Completed,
        HitTestResult = HitTestResult,
        InteractionType = InteractionType,
        IsLeftMouseButtonClicked = IsLeftMouseButtonClicked,
        IsRightMouseButtonClicked = IsRightMouseButtonClicked,
        IsMiddleMouseButtonClicked = IsMiddleMouseButtonClicked,
        Mark = Mark,
        Time = Time,
        LastOne = LastOne,
        ToolTipMessage = ToolTipMessage,
        GlobalHitPoint = GlobalHitPoint,
        GrabbedRenderer = GrabbedRenderer
    };
}
