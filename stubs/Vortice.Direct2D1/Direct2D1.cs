// Stand-in for Vortice.Direct2D1 (not served): the factory, device context, brush and geometry calls
// the code makes for its 2D overlays. A plain stand-in of a renderer: every call is accepted and
// nothing is drawn; geometries keep the figures given to them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Numerics;
using Vortice.DirectWrite;
using Vortice.DXGI;
using Vortice.Mathematics;

namespace Vortice.Direct2D1
{
    public enum FactoryType { SingleThreaded, MultiThreaded }

    public enum DeviceContextOptions { None, EnableMultithreadedOptimizations }

    public enum FillMode { Alternate, Winding }

    public enum FigureBegin { Filled, Hollow }

    public enum FigureEnd { Open, Closed }

    public enum DashStyle { Solid, Dash, Dot, DashDot, DashDotDot, Custom }

    public struct Ellipse
    {
        public Vector2 Point;
        public float RadiusX;
        public float RadiusY;

        public Ellipse(in Vector2 point, float radiusX, float radiusY)
        {
            Point = point;
            RadiusX = radiusX;
            RadiusY = radiusY;
        }
    }

    public struct BezierSegment
    {
        public Vector2 Point1;
        public Vector2 Point2;
        public Vector2 Point3;
    }

    public struct StrokeStyleProperties
    {
        public DashStyle DashStyle;
        public float DashOffset;
        public float MiterLimit;
    }

    /// <summary>Base of the stand-in objects: they hold no native resource.</summary>
    public abstract class D2DObject : IDisposable
    {
        public virtual void Dispose() { }
    }

    public static class D2D1
    {
        /// <summary>
        /// Unlike Vortice, which creates a native factory, this ignores factoryType and only
        /// constructs a plain object.
        /// </summary>
        public static T D2D1CreateFactory<T>(FactoryType factoryType) where T : ID2D1Factory, new() => new T();
    }

    public class ID2D1Factory : D2DObject
    {
        public ID2D1EllipseGeometry CreateEllipseGeometry(Ellipse ellipse) => new ID2D1EllipseGeometry(ellipse);

        public ID2D1GeometryGroup CreateGeometryGroup(FillMode fillMode, ID2D1Geometry[] geometries) => new ID2D1GeometryGroup(fillMode, geometries);

        public ID2D1PathGeometry CreatePathGeometry() => new ID2D1PathGeometry();

        public ID2D1StrokeStyle CreateStrokeStyle(StrokeStyleProperties properties, float[] dashes) => new ID2D1StrokeStyle(properties, dashes);
    }

    public class ID2D1Factory1 : ID2D1Factory
    {
        public ID2D1Device CreateDevice(IDXGIDevice dxgiDevice) => new ID2D1Device(this);
    }

    public class ID2D1Device : D2DObject
    {
        private readonly ID2D1Factory _factory;

        public ID2D1Device(ID2D1Factory factory) => _factory = factory;

        public ID2D1DeviceContext CreateDeviceContext(DeviceContextOptions options) => new ID2D1DeviceContext(_factory);
    }

    public class ID2D1Brush : D2DObject
    {
    }

    public class ID2D1SolidColorBrush : ID2D1Brush
    {
        public ID2D1SolidColorBrush(Color4 color) => Color = color;

        public Color4 Color { get; set; }
    }

    public class ID2D1StrokeStyle : D2DObject
    {
        public ID2D1StrokeStyle(StrokeStyleProperties properties, float[] dashes)
        {
            Properties = properties;
            Dashes = dashes;
        }

        public StrokeStyleProperties Properties { get; }
        public float[] Dashes { get; }
    }

    public class ID2D1Geometry : D2DObject
    {
    }

    public class ID2D1EllipseGeometry : ID2D1Geometry
    {
        public ID2D1EllipseGeometry(Ellipse ellipse) => Ellipse = ellipse;

        public Ellipse Ellipse { get; }
    }

    public class ID2D1GeometryGroup : ID2D1Geometry
    {
        public ID2D1GeometryGroup(FillMode fillMode, ID2D1Geometry[] geometries)
        {
            FillMode = fillMode;
            Geometries = geometries;
        }

        public FillMode FillMode { get; }
        public ID2D1Geometry[] Geometries { get; }
    }

    public class ID2D1PathGeometry : ID2D1Geometry
    {
        /// <summary>The figures written through Open(): each a list of points.</summary>
        public List<List<Vector2>> Figures { get; } = new();

        public FillMode FillMode { get; set; }

        /// <summary>
        /// Direct2D lets a path geometry be opened only once. Here each call gives a new sink that
        /// appends to the same Figures.
        /// </summary>
        public ID2D1GeometrySink Open() => new ID2D1GeometrySink(this);
    }

    public class ID2D1GeometrySink : D2DObject
    {
        private readonly ID2D1PathGeometry _geometry;
        private List<Vector2> _figure;

        public ID2D1GeometrySink(ID2D1PathGeometry geometry) => _geometry = geometry;

        public void SetFillMode(FillMode fillMode) => _geometry.FillMode = fillMode;

        /// <summary>
        /// A figure begun while another is open simply replaces it here, whereas Direct2D puts the
        /// sink into an error state.
        /// </summary>
        public void BeginFigure(Vector2 startPoint, FigureBegin figureBegin)
        {
            _figure = new List<Vector2> { startPoint };
            _geometry.Figures.Add(_figure);
        }

        /// <summary>
        /// Outside a figure the point is dropped silently, whereas Direct2D puts the sink into an
        /// error state.
        /// </summary>
        public void AddLine(Vector2 point) => _figure?.Add(point);

        /// <summary>
        /// The three Bezier points are stored as plain points, so Figures holds control points
        /// rather than points on the curve.
        /// </summary>
        public void AddBezier(BezierSegment bezier)
        {
            _figure?.Add(bezier.Point1);
            _figure?.Add(bezier.Point2);
            _figure?.Add(bezier.Point3);
        }

        public void EndFigure(FigureEnd figureEnd)
        {
            if (figureEnd == FigureEnd.Closed && _figure is { Count: > 0 })
                _figure.Add(_figure[0]);
            _figure = null;
        }

        public void Close() => _figure = null;
    }

    public class ID2D1DeviceContext : D2DObject
    {
        public ID2D1DeviceContext(ID2D1Factory factory) => Factory = factory;

        public ID2D1Factory Factory { get; }

        public void BeginDraw() { }

        /// <summary>
        /// EndDraw never fails here, while Direct2D's can report an error such as a lost device.
        /// </summary>
        public void EndDraw() { }

        public ID2D1SolidColorBrush CreateSolidColorBrush(Color4 color) => new ID2D1SolidColorBrush(color);

        public void FillEllipse(Ellipse ellipse, ID2D1Brush brush) { }

        public void DrawEllipse(Ellipse ellipse, ID2D1Brush brush, float strokeWidth = 1f) { }

        public void FillRectangle(RectangleF rect, ID2D1Brush brush) { }

        public void DrawRectangle(RectangleF rect, ID2D1Brush brush, float strokeWidth = 1f) { }

        public void DrawLine(Vector2 point0, Vector2 point1, ID2D1Brush brush, float strokeWidth = 1f, ID2D1StrokeStyle strokeStyle = null) { }

        public void DrawGeometry(ID2D1Geometry geometry, ID2D1Brush brush, float strokeWidth = 1f, ID2D1StrokeStyle strokeStyle = null) { }

        public void FillGeometry(ID2D1Geometry geometry, ID2D1Brush brush) { }

        public void DrawTextLayout(Vector2 origin, IDWriteTextLayout textLayout, ID2D1Brush defaultFillBrush) { }
    }
}
