/*
 * Draws the screen-space overlay of the 3D view through a Begin2D/End2D pass on Device. Render2D
 * first copies the interaction state (lasso, brush, boundary selection, widgets, constraint mode)
 * and returns before Begin2D when nothing needs drawing. It then draws the move/rotate/scale
 * gizmos and rectangle selection, the anchor markers, widgets, legend, lasso, brush and boundary
 * points, tooltip and version note. DrawCylinder, DrawCone and DrawBox draw the gizmo parts as
 * line wireframes: each takes a matrix into screen space and keeps only X and Y of each
 * transformed point. DrawGeometry and ComputeRayTo work with the same ComputeMatrices view and
 * projection, for shaded 3D drawing and for picking.
 */
using Dental.Utils.Core;
using Dental.VisLibPP.Widget;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Windows.Foundation;
using DX=Vortice.Mathematics;
using Microsoft.UI.Xaml.Media;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.Renderers;
using Vortice.Mathematics;
using System.Numerics;
using Colors = Vortice.Mathematics.Colors;
using D3D = Vortice.Direct3D;
using D3D11 = Vortice.Direct3D11;
using DWrite = Vortice.DirectWrite;
using DXGI = Vortice.DXGI;
using Dental.Utils;
using Dental.Utils.Interaction;
using Dental.VisLibPP.DirectX.Binding;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Dental.VisLibPP.DirectX.Controls;
using SharpGen.Runtime;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;

namespace Dental.VisLibPP.Application3D;

public partial class D3DApp
{
	/// <summary>
	/// Draws one indexed triangle mesh with a flat-shaded, fully opaque material in the given
	/// color. lastPos is owned by the caller across a series of calls, so the per-frame constants
	/// are only rebuilt when the renderer position changes.
	/// </summary>
	private void DrawGeometry(GeometryBlock g,Matrix4x4 model,DX.Color3 color,ERendererPosition pos,ref ERendererPosition lastPos)
	{
		// Skipping this update on a changed position would leave the previous position's per-frame
		// data bound for this draw.
		if (lastPos!=pos) { lastPos=pos;SetPerFrameData(new Vector4(0,0,Width,Height),lastPos); }
		ComputeMatrices(pos,0,model,out float _,out Matrix4x4 viewMatrix,out Matrix4x4 projMatrix);
		SetObject(GeneratePerObject(viewMatrix,projMatrix,model,0,g.Vertices));
		SetMaterial(new PerMaterial ()
		{DiffuseFront=color,DiffuseBack=color,Specular=Colors.White.ToColor3().Mul(GlyphScaling),SpecularPower=15f,Ambient=Colors.Black.ToColor3(),Emissive=Colors.Black.ToColor3(),Flags=PerMaterial.EFlags.FlatShadingOnly,RendererID=uint.MaxValue,Opacity=1.0f});
		// The sampler binding is scoped with using, so it stays bound through the draw call below
		// and is released when the method returns.
		using var _sampler=SMPBinding.Generate(Device.Sampler,BasicRenderingShader,"Sampler");
		BasicRenderingShader.DrawIndexedTriangles<Vertex>(new DX_Shader_Pass { VertexShaderName="MainMesh", GeometryShaderName="MainMesh", PixelShaderName=GetPixelShaderName }, g.VertexBuffer, g.IndexBuffer);
	}
	/// <summary>
	/// Builds a picking ray for pt by inverting the combined view-projection matrix of the given
	/// renderer position; pt is read as a point in projected space at depth 0.
	/// </summary>
	private DX.Ray ComputeRayTo(Vector2 pt,Matrix4x4 model,ERendererPosition pos = ERendererPosition.Global)
	{
		ComputeMatrices(pos,0f,model,out float length,out Matrix4x4 viewMatrix,out Matrix4x4 projMatrix);
		Matrix4x4 mvpInv=(viewMatrix*projMatrix).InvertM();
		// The origin is pt at z = 0 mapped back through the inverse.
		Vector3 from=Vector3.Transform(new Vector3(pt,0f),mvpInv);
		// TransformNormal ignores translation, so the projected-space depth axis gives only the
		// direction of the ray in model space.
		Vector3 dir=Vector3.TransformNormal(Vector3.UnitZ,mvpInv);
		return new DX.Ray(ref from,ref dir);
	}
	/// <summary>
	/// enforce only suppresses the version note; every other overlay part is drawn the same way.
	/// </summary>
	private void Render2D(bool enforce)
	{
		// In curve-moving mode no overlay is drawn at all.
		if (Dental.Utils.Resources.AppModeProperty.Value==EAppMode.eMovingCurveMode) { return; }
		// Compute anchor points for dragging
		List<Vector2> anchorPoints=[];
		foreach (var r in GetVisibleItems())
		{
			if (r.AnchorPoint==null) { continue; }
			// Maps projected coordinates to pixels, with Y flipped: for example (1, 1) becomes
			// (0.5, -0.5), then (1, 0), then (Width, 0), the top-right corner, and (-1, -1) ends
			// at (0, Height).
			Matrix4x4 clip=GetWorldViewProjection(r.Position)*Matrix4x4.CreateScale(0.5f,-0.5f,0.0f)*Matrix4x4.CreateTranslation(0.5f,0.5f,0.0f)*Matrix4x4.CreateScale(Width,Height,0.0f);
			anchorPoints.Add(Vector3.Transform(r.AnchorPoint.Value,clip).XY());
		}
		var versionResGuid="VersionNote";
		// The lasso and brush nodes are copied to arrays so the drawing below works on a fixed
		// snapshot; disabled tools yield empty arrays.
		var lassoRender=LassoSelectionEnabled ? _lassoNodes.ToArray() : [];
		var brushRender=BrushSelectionEnabled ? _brushNodes.ToArray() : [];
		var brushSize=BrushSelectionEnabled ? _brushSize : 0;
		// Empty when there is no local boundary or boundary selection is off; the ?. and the
		// following ??= also turn a null selection map into an empty array.
		var bdrSel=_localBoundary==null || !BoundarySelectionEnabled ? [] : _boundarySelection?.Keys.ToArray();
		bdrSel??=[];
		var widgets=WList.ToArray();
		// Gizmos are only drawn in one of the three direct-interaction modes, and only while at
		// least one object is selected.
		var directInteraction=(Constraints.Value==EConstraints.DirectInteractionRotation || Constraints.Value==EConstraints.DirectInteractionScaling || Constraints.Value==EConstraints.DirectInteractionTranslation) && _selectedObjects.Any();
		var objSelection=Constraints.Value==EConstraints.ObjectSelection;
		// The brush is part of this check, so brush strokes and the brush cursor are drawn
		// even when no other overlay part forces the pass.
		if (!widgets.Any() && !_ssRendering && !lassoRender.Any() && !bdrSel.Any() && !DisplayColorLegend && !directInteraction && !objSelection && !BrushSelectionEnabled) { return; }
		// Every early return sits above this call, so each Begin2D here is matched by the End2D at
		// the end of the method.
		Device.Begin2D();
		// The arrow fields are read under _ssLock so the start point, end point and arrow kind
		// come from a single consistent state.
		lock (_ssLock)
		{
			var arrowCol1=new DX.Color4(.5f,0f,0f,.5f);
			var arrowCol3=new DX.Color4(0f,.33f,0f,.5f);
			// Translation arrows are dark red and rotation arrows dark green; any other arrow gets
			// the default color.
			if (_drawArrow) { Device.DrawArrow(_beginning.ConvertPt(),_end.ConvertPt(),_isTranslationArrow ? arrowCol1 : _isRotationArrow ? arrowCol3 : default); }
		}
		if (directInteraction)
		{
			var vpMatrix=FromWorldToScreenZ(ERendererPosition.Global);
			// Each axis has a full style color and a desaturated one; the desaturated one marks
			// axes outside the current _directInteractionCase.
			var c01=StyleManager.Instance[eToolObject.eMove.ToString()+":Default"].Diffuse.GetColor4(1f);
			var c02=c01.Desaturate();
			var c11=StyleManager.Instance[eToolObject.eRotate.ToString()+":Default"].Diffuse.GetColor4(1f);
			var c12=c11.Desaturate();
			var c21=StyleManager.Instance[eToolObject.eScale.ToString()+":Default"].Diffuse.GetColor4(1f);
			var c22=c21.Desaturate();
			// The W component of InteractionPosition is the base gizmo size, multiplied below by
			// each axis's scaling value.
			float dbScale=InteractionPosition.Value.W;
			float dbScaleX=dbScale*(float)ScalingX.Value;
			float dbScaleY=dbScale*(float)ScalingY.Value;
			float dbScaleZ=dbScale*(float)ScalingZ.Value;
			var winTranslation=Matrix4x4.CreateTranslation((float)TranslationX.Value,(float)TranslationY.Value,(float)TranslationZ.Value);
			var winScaling=Matrix4x4.CreateTranslation(InteractionPosition.Value.XYZ());
			// Row-vector order: the local gizmo matrices are applied first, then the window
			// translation, then the move to the interaction position, then the world-to-screen
			// matrix.
			var id=winTranslation*winScaling*vpMatrix;
			switch (Constraints.Value)
			{
				case EConstraints.DirectInteractionTranslation:
				{
					// Each arrow is modeled along +Y; RotationZ(-PI/2) turns +Y onto +X and
					// RotationX(PI/2) turns it onto +Z. The cone is scaled before it is moved, so
					// its base sits at dbScale along the axis.
					var coneScale=Matrix4x4.CreateScale(0.8f,2.4f,0.8f);
					if (CanTranslateX.Value) {
					var xtr=coneScale*Matrix4x4.CreateTranslation(0f,dbScaleX,0f)*Matrix4x4.CreateRotationZ(-MathF.PI/2f)*id;
					// The unit cylinder spans y 0 to 1; shifting by -0.5 and scaling Y by
					// 2*dbScaleX makes the shaft run from -dbScaleX to +dbScaleX.
					var xcy=Matrix4x4.CreateTranslation(0f,-0.5f,0f)*Matrix4x4.CreateScale(GlyphScaling,2f*dbScaleX,GlyphScaling)*Matrix4x4.CreateRotationZ(-MathF.PI/2f)*id;
					var xCol=c01;
					// With no case set, all axes keep full color; case 1 or 4 keeps X highlighted,
					// any other case dims it.
					if (_directInteractionCase.HasValue && _directInteractionCase!=1 && _directInteractionCase!=4) { xCol=c02; }
					DrawCone (_sinSeq1,_cosSeq1,xtr,xCol);
					DrawCylinder(_sinSeq1,_cosSeq1,xcy,xCol); }
					if (CanTranslateY.Value) {
					var ytr=coneScale*Matrix4x4.CreateTranslation(0f,dbScaleY,0f)*id;
					var ycy=Matrix4x4.CreateTranslation(0f,-0.5f,0f)*Matrix4x4.CreateScale(GlyphScaling,2f*dbScaleY,GlyphScaling)*id;
					var yCol=c11;
					if (_directInteractionCase.HasValue && _directInteractionCase!=2 && _directInteractionCase!=5) { yCol=c12; }
					DrawCone (_sinSeq1,_cosSeq1,ytr,yCol);
					DrawCylinder(_sinSeq1,_cosSeq1,ycy,yCol); }
					if (CanTranslateZ.Value) {
					var ztr=coneScale*Matrix4x4.CreateTranslation(0f,dbScaleZ,0f)*Matrix4x4.CreateRotationX(MathF.PI/2f)*id;
					var zcy=Matrix4x4.CreateTranslation(0f,-0.5f,0f)*Matrix4x4.CreateScale(GlyphScaling,2f*dbScaleZ,GlyphScaling)*Matrix4x4.CreateRotationX(MathF.PI/2f)*id;
					var zCol=c21;
					if (_directInteractionCase.HasValue && _directInteractionCase!=3 && _directInteractionCase!=6) { zCol=c22; }
					DrawCone (_sinSeq1,_cosSeq1,ztr,zCol);
					DrawCylinder(_sinSeq1,_cosSeq1,zcy,zCol); }
					break;
				}
				// Each ring is scaled by the two axis scales that match where its local X and Y
				// land after the rotation into place.
				case EConstraints.DirectInteractionRotation:
				{
					if (CanRotateX.Value) {
					var ringXAnchor=Matrix4x4.CreateScale(dbScaleZ,dbScaleY,0.3f)*Matrix4x4.CreateRotationY(MathF.PI/2.0f)*id;
					var ringXCol=c01;
					// Rotation checks only cases 1, 2 and 3.
					if (_directInteractionCase.HasValue && _directInteractionCase!=1) { ringXCol=c02; }
					DrawRing(_sinSeq0,_cosSeq0,0.01f,ringXAnchor,ringXCol); }
					if (CanRotateY.Value) {
					var ringYAnchor=Matrix4x4.CreateScale(dbScaleX,dbScaleZ,0.3f)*Matrix4x4.CreateRotationX(MathF.PI/2.0f)*id;
					var ringYCol=c11;
					if (_directInteractionCase.HasValue && _directInteractionCase!=2) { ringYCol=c12; }
					DrawRing(_sinSeq0,_cosSeq0,0.01f,ringYAnchor,ringYCol); }
					if (CanRotateZ.Value) {
					var ringZAnchor=Matrix4x4.CreateScale(dbScaleX,dbScaleY,0.3f)*id;
					var ringZCol=c21;
					if (_directInteractionCase.HasValue && _directInteractionCase!=3) { ringZCol=c22; }
					DrawRing(_sinSeq0,_cosSeq0,0.01f,ringZAnchor,ringZCol); }
					break;
				}
				case EConstraints.DirectInteractionScaling:
				{
					// An identity scale, so each handle box keeps the unit size of DrawBox.
					var s=Matrix4x4.CreateScale(1f);
					if (CanScaleX.Value) {
					var xbx=s*Matrix4x4.CreateTranslation(dbScaleX,0f,0f)*id;
					// The shaft runs from the center to dbScaleX - 0.5, the near face of the
					// half-unit box. For example, dbScaleX = 3 gives a shaft from 0 to 2.5 and a
					// box from 2.5 to 3.5.
					var yxg=Matrix4x4.CreateScale(GlyphScaling,dbScaleX-0.5f,GlyphScaling)*Matrix4x4.CreateRotationZ(-MathF.PI/2f)*id;
					var xCol=c01;
					if (_directInteractionCase.HasValue && _directInteractionCase!=1 && _directInteractionCase!=4) { xCol=c02; }
					DrawBox (xbx,xCol);
					DrawCylinder(_sinSeq1,_cosSeq1,yxg,xCol); }
					if (CanScaleY.Value) {
					var ybx=s*Matrix4x4.CreateTranslation(0f,dbScaleY,0f)*id;
					var yxg=Matrix4x4.CreateScale(GlyphScaling,dbScaleY-0.5f,GlyphScaling)*id;
					var yCol=c11;
					if (_directInteractionCase.HasValue && _directInteractionCase!=2 && _directInteractionCase!=5) { yCol=c12; }
					DrawBox (ybx,yCol);
					DrawCylinder(_sinSeq1,_cosSeq1,yxg,yCol); }
					if (CanScaleZ.Value) {
					// The Z box is translated along Z directly, while its shaft still needs the
					// RotationX turn to point along Z.
					var zbx=s*Matrix4x4.CreateTranslation(0f,0f,dbScaleZ)*id;
					var zxg=Matrix4x4.CreateScale(GlyphScaling,dbScaleZ-0.5f,GlyphScaling)*Matrix4x4.CreateRotationX(MathF.PI/2f)*id;
					var zCol=c21;
					if (_directInteractionCase.HasValue && _directInteractionCase!=3 && _directInteractionCase!=6) { zCol=c22; }
					DrawBox (zbx,zCol);
					DrawCylinder(_sinSeq1,_cosSeq1,zxg,zCol); }
					break;
				}
			}
		}
		if (objSelection)
		{
			var start=_interactionStart;
			var end=_interactionEnd;
			if (start.HasValue && end.HasValue)
			{
				var col=StyleManager.Instance.GetColor("System:RectSelection").ToColor4();
				// Corners are widened outward to whole pixels: start (10.4, 20.7) and end (5.2,
				// 30.1) give left 5, top 20, right 11, bottom 31.
				float left=(float)Math.Floor(Math.Min(start.Value.X,end.Value.X));
				float top=(float)Math.Floor(Math.Min(start.Value.Y,end.Value.Y));
				float right=(float)Math.Ceiling(Math.Max(start.Value.X,end.Value.X));
				float bottom=(float)Math.Ceiling(Math.Max(start.Value.Y,end.Value.Y));
				var rect=new System.Drawing.RectangleF(left,top,right-left,bottom-top);
				Device.FillRectangle(rect,new DX.Color4(col.R,col.G,col.B,0.28f));
				Device.DrawRectangle(rect,col,2f);
			}
		}
		float scale=DPIScale;
		// Each anchor gets a circle of radius 10 with an X through it, with sizes and stroke
		// widths multiplied by the DPI scale.
		foreach (var pt in anchorPoints)
		{
			var col=new DX.Color4(0f,.66f,1f,.5f);
			Device.DrawEllipse(new Vortice.Direct2D1.Ellipse(pt,10f*scale,10f*scale),col,2f*scale);
			Device.DrawLine(new Vector2(pt.X-5f*scale,pt.Y-5f*scale),new Vector2(pt.X+5f*scale,pt.Y+5f*scale),col,2f*scale);
			Device.DrawLine(new Vector2(pt.X-5f*scale,pt.Y+5f*scale),new Vector2(pt.X+5f*scale,pt.Y-5f*scale),col,2f*scale);
		}
		// Widgets are skipped in slice visualization.
		if (_visualizationMethod!=EVisualizationMethod.Slices)
		{
			foreach (var w in widgets.Where(w => w.IsVisible)) { w.Display(); }
		}
		DrawLegendScreen();
		// Display lasso
		if (lassoRender.Any()) { Device.DrawPolygon(lassoRender,new DX.Color4(1f,.66f,0f,.5f),3f,LassoClosed); }
		// Display Brush
		if (brushRender.Any() && brushSize>0) { Device.FillBrushing(brushRender,brushSize,new DX.Color4(1f,.66f,0f,.5f)); }
		// Display brush cursor
		if (BrushSelectionEnabled)
		{ 
			// The cursor size is read from BrushSize instead of the _brushSize snapshot used for
			// the strokes.
			brushSize=BrushSize.Value;
			var p=EventDispatcher.LastPointRendering;
			var pt=new Vector2((float)p.X,(float)p.Y);
			var shape=new Vortice.Direct2D1.Ellipse{Point=pt,RadiusX=brushSize,RadiusY=brushSize};
			Device.DrawEllipse(shape,new DX.Color4(1f,.66f,0f,.5f),1f);
		}
		// Display boundary selection
		if (bdrSel.Any())
		{
			// Each selected index is looked up in the boundary's vertices and mapped from object
			// to projected space.
			var v=_localBoundary.ExtVertices;
			var p=bdrSel.Select(i => v[i].Position);
			var m=_localBoundary.ExtFromObjectToScreen;
			foreach (var pt in p)
			{
				// The same pixel mapping as the anchors: (0, 0) becomes (0.5, 0.5) after the shift
				// and halving, which is the center of the view.
				var vpt=Vector3.Transform(pt,m);
				vpt+=Vector3.One;
				vpt*=0.5f;
				vpt.Y=1f-vpt.Y;
				vpt.X*=Width;vpt.Y*=Height;
				Device.FillEllipse(new Vortice.Direct2D1.Ellipse(vpt.XY(),10f,10f),new DX.Color4(1f,.66f,0f,.5f));
			}
		}
		// The tooltip is placed 32 units below its stored position.
		WidgetBase.DrawTooltip(this,_tooltipText,AlignmentX.Left,AlignmentY.Top,new Vector2((float)_tooltipPosition.X,(float)(_tooltipPosition.Y + 32.0f)));
		// The note needs its resource string, a non-enforced pass, HideVersionNote unset and the
		// CfgVersionNote option on.
		if (Dental.Utils.Resources.HasString(versionResGuid) && !enforce && !HideVersionNote && CfgVersionNote)
		{
			string s=Dental.Utils.Resources.GetString(versionResGuid);
			var r=new System.Drawing.RectangleF(0f,0f,Width,Height);
			var col=new DX.Color4(.25f,.25f,.25f,.5f);
			// The same text is drawn four times, once in each corner, by pairing leading and
			// trailing alignment with near and far paragraph alignment.
			Device.DrawText(s,"Calibri",48,scale,r,col,DWrite.TextAlignment.Leading,DWrite.ParagraphAlignment.Near);
			Device.DrawText(s,"Calibri",48,scale,r,col,DWrite.TextAlignment.Leading,DWrite.ParagraphAlignment.Far);
			Device.DrawText(s,"Calibri",48,scale,r,col,DWrite.TextAlignment.Trailing,DWrite.ParagraphAlignment.Near);
			Device.DrawText(s,"Calibri",48,scale,r,col,DWrite.TextAlignment.Trailing,DWrite.ParagraphAlignment.Far);
		}
		Device.End2D();
	}
	/// <summary>
	/// Draws a unit cylinder along local Y, radius 1 and height 1, as two circle outlines plus two
	/// outline edges. sin and cos must have the same length; one circle point is used per entry.
	/// </summary>
	private void DrawCylinder(float[] sin,float[] cos,Matrix4x4 m,DX.Color4 c)
	{
		int l=sin.Length;
		for (int i=0;i<l;++i)
		{
			// The modulo wraps the last point back to the first so each circle closes.
			int j=(i+1)%l;
			Device.DrawLine(Vector3.Transform(new Vector3(cos[i],0,sin[i]),m).XY(),Vector3.Transform(new Vector3(cos[j],0,sin[j]),m).XY(),c,1f);
			Device.DrawLine(Vector3.Transform(new Vector3(cos[i],1,sin[i]),m).XY(),Vector3.Transform(new Vector3(cos[j],1,sin[j]),m).XY(),c,1f);
		}
		// vu is the cylinder axis in screen space; its 2D perpendicular is carried back into local
		// space, where the Y part is dropped and the rest normalized. This gives the radial
		// direction whose two opposite points form the visible outline of the cylinder.
		var vu=Vector3.TransformNormal(new Vector3(0f,1f,0f),m);
		var vv=Vector3.TransformNormal(new Vector3(-vu.Y,vu.X,0f),m.InvertM());
		vv.Y=0f;vv=vv.NormalizeVector();
		Device.DrawLine(Vector3.Transform(new Vector3(vv.X,0,vv.Z),m).XY(),Vector3.Transform(new Vector3(vv.X,1,vv.Z),m).XY(),c,1f);
		Device.DrawLine(Vector3.Transform(new Vector3(-vv.X,0,-vv.Z),m).XY(),Vector3.Transform(new Vector3(-vv.X,1,-vv.Z),m).XY(),c,1f);
	}
	/// <summary>
	/// Draws a cone whose base circle lies at y = 0 in local space and whose apex is local (0, 1,
	/// 0). It always draws the base outline and adds the two side lines only when the apex projects
	/// outside the base.
	/// </summary>
	private void DrawCone(float[] sin,float[] cos,Matrix4x4 m,DX.Color4 c)
	{
		int l=sin.Length;
		var arrOrigin=Vector3.Transform(new Vector3(0f,1f,0f),m).XY();
		// arrVec points on screen from the apex to the base center and is the zero direction for
		// the angles below.
		var arrVec=Vector3.Transform(new Vector3(0f,0f,0f),m).XY()-arrOrigin;
		float min=float.MaxValue,max=float.MinValue;
		var v0=Vector2.Zero;
		var v1=Vector2.Zero;
		bool clockwise=true,anticlockwise=false;
		int nctr=0,ncnctr=0;
		for (int i=0;i<l;++i)
		{
			int j=(i+1)%l;
			var v01=Vector3.Transform(new Vector3(cos[i],0f,sin[i]),m).XY();
			var v02=Vector3.Transform(new Vector3(cos[j],0f,sin[j]),m).XY();
			Device.DrawLine(v01,v02,c,1f);
			var v03=arrOrigin-v01;
			var v04=v02-v01;
			var betaX=MathF.Atan2(arrVec.Y,arrVec.X);
			// The angle of each base point seen from the apex, relative to arrVec, is wrapped into
			// [-PI, PI]. The smallest and largest angles pick the two base points where the side
			// lines touch the silhouette.
			float theta=(MathF.Atan2(-v03.Y,-v03.X)-betaX);
			while (theta<-MathF.PI) theta+=2*MathF.PI;
			while (theta> MathF.PI) theta-=2*MathF.PI;
			if (min>theta) { min=theta;v0=v01; }
			if (max<theta) { max=theta;v1=v01; }
			if (!anticlockwise)
			{
			if (v01==arrOrigin) { anticlockwise=true; }
			// The sign of this 2D cross product tells on which side of each base edge the apex
			// lies. Counting stops once a base point lands exactly on the apex or both signs have
			// been seen.
			float cq=v03.X*v04.Y-v03.Y*v04.X;
			if (cq>0f) { ++nctr; }
			if (cq<0f) { ++ncnctr; }
			if (nctr>0 && ncnctr>0) { clockwise=false;anticlockwise=true; }
			}
		}
		// If the signs never mixed, the apex lies inside the projected base, as when the cone is
		// seen along its axis, so no side lines are drawn.
		if (clockwise) { return; }
		Device.DrawLine(v0,arrOrigin,c,1f);
		Device.DrawLine(v1,arrOrigin,c,1f);
	}
	/// <summary>
	/// Draws all twelve edges of a unit cube centered at the local origin, with corners at plus or
	/// minus 0.5 on each axis.
	/// </summary>
	private void DrawBox(Matrix4x4 m,DX.Color4 c)
	{
		Device.DrawLine(Vector3.Transform(new Vector3(-0.5f,-0.5f,-0.5f),m).XY(),Vector3.Transform(new Vector3(0.5f,-0.5f,-0.5f),m).XY(),c,1f);
		Device.DrawLine(Vector3.Transform(new Vector3(-0.5f,-0.5f,0.5f),m).XY(),Vector3.Transform(new Vector3(0.5f,-0.5f,0.5f),m).XY(),c,1f);
		Device.DrawLine(Vector3.Transform(new Vector3(-0.5f,-0.5f,-0.5f),m).XY(),Vector3.Transform(new Vector3(-0.5f,-0.5f,0.5f),m).XY(),c,1f);
		Device.DrawLine(Vector3.Transform(new Vector3(0.5f,-0.5f,-0.5f),m).XY(),Vector3.Transform(new Vector3(0.5f,0.5f,-0.5f),m).XY(),c,1f);
		Device.DrawLine(Vector3.Transform(new Vector3(0.5f,-0.5f,0.5f),m).XY(),Vector3.Transform(new Vector3(0.5f,0.5f,0.5f),m).XY(),c,1f);
		Device.DrawLine(Vector3.Transform(new Vector3(0.5f,-0.5f,-0.5f),m).XY(),Vector3.Transform(new Vector3(0.5f,-0.5f,0.5f),m).XY(),c,1f);
		Device.DrawLine(Vector3.Transform(new Vector3(0.5f,0.5f,-0.5f),m).XY(),Vector3.Transform(new Vector3(-0.5f,0.5f,-0.5f),m).XY(),c,1f);
		Device.DrawLine(Vector3.Transform(new Vector3(0.5f,0.5f,0.5f),m).XY(),Vector3.Transform(new Vector3(-0.5f,0.5f,0.5f),m).XY(),c,1f);
		Device.DrawLine(Vector3.Transform(new Vector3(0.5f,0.5f,-0.5f),m).XY(),Vector3.Transform(new Vector3(0.5f,0.5f,0.5f),m).XY(),c,1f);
		Device.DrawLine(Vector3.Transform(new Vector3(-0.5f,0.5f,-0.5f),m).XY(),Vector3.Transform(new Vector3(-0.5f,-0.5f,-0.5f),m).XY(),c,1f);
		Device.DrawLine(Vector3.Transform(new Vector3(-0.5f,0.5f,0.5f),m).XY(),Vector3.Transform(new Vector3(-0.5f,-0.5f,0.5f),m).XY(),c,1f);
		Device.DrawLine(Vector3.Transform(new Vector3(-0.5f,0.5f,-0.5f),m).XY(),Vector3.Transform(new Vector3(-0.5f,0.5f,0.5f),m).XY(),c,1f);
	}
}
