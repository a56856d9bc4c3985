using System;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Dental.Utils.Core;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX.Buffers;

namespace Dental.VisLibPP.Renderers;

#if VIS_LIB

public abstract partial class RendererBase
{
    #region ExtruderInterface

    /// <summary>
    ///     Сдвинуть все объекты в стороны.
    /// </summary>
    public bool Spread {
        get => _spread;
        set {
            if (_spread == value)
                return;

            _spread = value;

            if (value) {
                Matrix4x4 m = VisibleWorldWithoutPostEffects *
                              PostEffects0;
                QuickBoundingBox b =
                    new(ExtVertices.
                            Select(v => Vector3.Transform(v.Position, m)).
                            ToArray());

                Matrix4x4 c = Matrix4x4.Identity;

                switch (IsUpperJaw) {
                    case ETernary.Yes:
                        c = Matrix4x4.CreateTranslation(0, 0, -b.Min.Z + 5);
                        break;

                    case ETernary.No:
                        c = Matrix4x4.CreateTranslation(0, 0, -b.Max.Z - 5);
                        break;
                }

                m = m * c;
                b = new QuickBoundingBox(ExtVertices.
                    Select(v => Vector3.Transform(v.Position, m)).
                    ToArray());

                Matrix4x4 vp = Target.GetWorldViewProjection(_position);

                float f = 1;

                switch (IsUpperJaw) {
                    case ETernary.Yes:
                        Vector3 vb = new Vector3(0, 0, b.Max.Z);
                        vb = Vector3.Transform(vb, vp);
                        f = Math.Abs(new Vector3(0, .8f, 0).Y / vb.Y);
                        break;

                    case ETernary.No:
                        Vector3 vt = new Vector3(0, 0, b.Min.Z);
                        vt = Vector3.Transform(vt, vp);
                        f = Math.Abs(new Vector3(0, -.8f, 0).Y / vt.Y);
                        break;
                }

                f = Math.Min(f, 1);
                c *= Matrix4x4.CreateScale(f);

                PostEffects1 = c;
            }
            else {
                PostEffects1 = Matrix4x4.Identity;
            }
        }
    }
    
    /// <summary>
    ///     Привязанный отрисовщик.
    /// </summary>
    public RendererBase Link2Parent { get; set; }

    /// <summary>
    ///     Модифицировать матрицу отрисовки <see cref="WorldM" /> функцией
    ///     <paramref
    ///         name="f" />
    ///     .
    /// </summary>
    private void ModifyWorld(Func<Matrix4x4, Matrix4x4> f) {
        lock (_lockMatrix) {
            Matrix4x4 n = f(_world);
            if (_world == n)
                return;

            _world = n;
            RequestUpdate();
        }
    }
    
    /// <summary>
    ///     Разрешить захват объекта правой кнопкой мыши.
    /// </summary>
    public bool AllowGrabOnRightClick {
        get; protected set;
    }

    /// <summary>
    ///     Временная матрица, свойство.
    /// </summary>
    public Matrix4x4 CurrentMoveWorld {
        get {
            lock (_lockMatrix)
                return _currentMoveWorld;
        }
        set {
            lock (_lockMatrix) {
                if (_currentMoveWorld == value)
                    return;

                _currentMoveWorld = value;
                RequestUpdate();
            }
        }
    }

    /// <summary>
    ///     Модифицировать матрицу отрисовки <see cref="CurrentMoveWorld" /> функцией
    ///     <paramref
    ///         name="f" />
    ///     .
    /// </summary>
    public void ModifyCurrentMoveWorld(Func<Matrix4x4, Matrix4x4> f) {
        lock (_lockMatrix) {
            Matrix4x4 n = f(_currentMoveWorld);
            if (_currentMoveWorld == n)
                return;

            _currentMoveWorld = n;
            RequestUpdate();
        }
    }
    #endregion

    #region Resources

    /// <summary>
    ///     <see langword="true" />, если объект удаляется.
    /// </summary>
    public bool Disposed =>
        IsDisposed || IsDisposing;

    /// <summary>
    ///     Кол-во вершин.
    /// </summary>
    public int NumVertices =>
        Vertices?.Length ?? 0;

    /// <summary>
    ///     Кол-во индексов.
    /// </summary>
    public int NumIndices =>
        Indices?.Length ?? 0;

    /// <summary>
    ///     Идентификатор lookup-текстуры.
    /// </summary>
    public uint LookupTextureID {
        get; set;
    }

    /// <summary>
    ///     Вершины на CPU
    /// </summary>
    public Vertex[] ExtVertices {
        get => Vertices;
        set => Vertices = value;
    }

    /// <summary>
    ///     Индексы вершин на CPU
    /// </summary>
    public int[] ExtIndices {
        get => Indices;
        set => Indices = value;
    }

    /// <summary>
    ///     Облако точек на CPU
    /// </summary>
    public PointCloud[] ExtPointCloud {
        get => PointCloud;
        set => PointCloud = value;
    }

    /// <summary>
    ///     Объект содержит вершины с меньшей прозрачностью 255.
    /// </summary>
    public bool HasTransparentVertex {
        get; set;
    }

    public  Matrix4x4   ExtFromScreenToObject => FromScreenToObject;
    public  Matrix4x4   ExtFromObjectToScreen => FromObjectToScreen;
    public  Matrix4x4   ExtFromObjectToGlobal => FromObjectToGlobal;
    #endregion Resources

    #region Properties
    public Matrix4x4 PostWorld
    {
        get
        {
            lock (_lockMatrix)
                return _postWorld;
        }
        set
        {
            lock (_lockMatrix)
            {
                if (_postWorld == value)
                    return;

                _postWorld = value;
                RequestUpdate();
            }
        }
    }

    public bool ForceSymmetry {
        get => _forceSymmetry;
        set => _forceSymmetry = value;
    }
    #endregion Properties

    #region PushPop

    /// <summary>
    ///     Скопировать матрицу отрисовки.
    /// </summary>
    public void PushWorldM() {
        _safe = WorldM;
    }

    /// <summary>
    ///     Получить матрицу отрисовки на итерации <see cref="PushWorldM" />.
    /// </summary>
    public Matrix4x4 PeekWorldM() =>
        _safe ?? WorldM;

    /// <summary>
    ///     Модифицировать копию матрицы.
    /// </summary>
    public void PeekModifyWorldM(Func<Matrix4x4, Matrix4x4> f) {
        ModifyWorldM(m => f(_safe ?? m));
    }

    /// <summary>
    ///     Восстановить сохранённую матрицу.
    /// </summary>
    public bool PopWorldM() {
        if (!_safe.HasValue)
            return false;

        WorldM = _safe.Value;
        _safe = null;

        return true;
    }

    #endregion

    #region Restore visibility

    /// <summary>
    ///     Вернуть видимость объекта в случае смены стиля.
    /// </summary>
    public async Task RestoreVisibilityAsync() {
        if (!_lastOpacity.HasValue)
            return;

        await RefreshToStyle(XMLUtils.Style.Empty, false);
        if (IsVisible)
            await LoadObjectAsync();
    }

    #endregion

    #region Initialization

    /// <summary>
    ///     Инициализировать отрисовщик.
    /// </summary>
    public virtual void Initialize() {
        Unlink();
        Target.OnInitialize += CreateDeviceDependentResources;
        if (Target.Device != null)
            CreateDeviceDependentResources();
    }

    /// <summary>
    ///     Создать ресурсы, зависящие от устройства.
    /// </summary>
    protected virtual void CreateDeviceDependentResources() {
        DisposeGPUObjects();
        GenerateGeometry();
        CollectParts();
        foreach (RendererBase part in _multiparts)
            part?.Initialize();

        InitParts();
        foreach (RendererBase part in _multiparts)
            Link(this, part);
    }

    #endregion

    #region Rendering

    /// <summary>
    ///     Отрисовать объект целиком.
    /// </summary>
    public void RenderComplete() {
        if (!IsVisible)
            return;

        DoRenderOpaqueParts();
        DoRenderPossiblyTransparentParts();
    }

    /// <summary>
    ///     Отрисовать возможно прозрачные части.
    /// </summary>
    public void RenderPossiblyTransparentParts() {
        if (IsVisible)
            DoRenderPossiblyTransparentParts();
    }

    /// <summary>
    ///     Отрисовать непрозрачные части.
    /// </summary>
    public void RenderOpaqueParts() {
        if (IsVisible)
            DoRenderOpaqueParts();
    }

    protected virtual void DoRenderPossiblyTransparentParts() {
    }

    protected virtual void DoRenderOpaqueParts() {
    }

    #endregion

    #region Lifecycle

    /// <summary>
    /// Оповещение, если объект был удалён.
    /// </summary>
    private async Task OnDeletedAsync() {
        if (_onDeletedIsCalled)
            return;

        _onDeletedIsCalled = true;
        await DeletedAsync.InvokeAsync(this);
        DeletedAsync.Reset();
        await _onDisposingAsync.InvokeAsync(this);
        _onDisposingAsync.Reset();
    }

    /// <summary>
    ///     Уведомление, если отрисовщик можно удалить.
    /// </summary>
    protected virtual Task<bool> CanBeDeletedAsync() =>
        Task.FromResult(true);

    /// <summary>
    ///     Попробовать удалить отрисовщик.
    /// </summary>
    public static async Task<bool> DeleteAsync(RendererBase renderer) {
        if (!await renderer.CanBeDeletedAsync())
            return false;

        await renderer.DisposeAsync();
        return true;
    }
    #endregion

    #region Logic

    /// <summary>
    ///     Сгенерировать геометрию.
    /// </summary>
    protected virtual void GenerateGeometry() {
        FillBuffers();
    }

    /// <summary>
    ///     Обновить вершинный буфер на GPU.
    /// </summary>
    public void UpdateVertexBuffer(bool lockTransparency = false, bool computeCentroid = true, bool updateFlatShading = true) {
        if (Disposed)
            return;

        if (lockTransparency)
            HasTransparentVertex = Vertices.Any(v => v.Color.A < 255);

        if (updateFlatShading)
            UpdateFlatShading();

        UpdateVertexBufferForSelection();

        if (computeCentroid) {
            Vector4 c = ComputeCentroidAndRadiusSphere(Vertices.Select(v => v.Position));
            _centroid = c.XYZ();
            _radius = c.W;
        }

        RequestUpdate();
    }

    /// <summary>
    ///     Обновить вершинный буфер на GPU без пересичтывания центра.
    /// </summary>
    public void UpdateVertexBufferShallow() {
        UpdateVertexBufferForSelection();
        RequestUpdate();
    }

    /// <summary>
    ///     Обновить вершинный буфер отрисовщика.
    /// </summary>
    protected void UpdateVertexBufferForSelection() {
        if (Disposed)
            return;
        
        lock (GPULock) {
            if(Vertices.Any())
                VertexBuffer?.Upload(Vertices);
        }
    }

    /// <summary>
    ///     Загрузить буфер точек подсветки.
    /// </summary>
    public void UpdateHighlightBuffer(bool forceUpdate = true) {
        bool u = false;
        
        lock (GPULock) {
            if (_highlightBuffer is
                {
                    Invalid: true
                }) {
                _highlightBuffer.Dispose();
                _highlightBuffer = null;
                u = true;
            }

            if (_highlightPoints is { Length: > 0 }) {
                if (_highlightBuffer == null ||
                    _highlightPoints.Length != _highlightBuffer.Count) {
                    _highlightBuffer?.Dispose();
                    _highlightBuffer = new DX_Buffer_Structured<HighlightPoint>(
                        Target.
                            ImmediateContext,
                        _highlightPoints
                    );
                    u = true;
                }
                else if (forceUpdate) {
                    _highlightBuffer.Upload(_highlightPoints);
                    u = true;
                }
            }
            else if (_highlightBuffer != null) {
                _highlightBuffer?.Dispose();
                _highlightBuffer = null;
                u = true;
            }
        }


        if (u)
            RequestUpdate();
    }

    /// <summary>
    ///     Перезагрузить объект на GPU.
    /// </summary>
    public void FillBuffers() {
        bool u = DisposeGeometry();
        if (Disposed)
            return;

        UpdateFlatShading();

        lock (GPULock) {
            if (Target != null) {
                if (Vertices != null &&
                    Vertices.Length > 0) {
                    VertexBuffer = GetDefaultVBuffer() ??
                                   new DX_Buffer_Vertex<Vertex>(Target.ImmediateContext, Vertices);
                    
                    u = true;
                }

                if (Indices != null &&
                    Indices.Length > 0) {
                    IndexBuffer = GetDefaultIBuffer() ??
                                  new DX_Buffer_Index(Target.ImmediateContext, Indices);
                    
                    u = true;
                }
                
                if (PointCloud != null &&
                    PointCloud.Length > 0) {
                    
                    // Cloud points
                    PointCloudBuffer =
                        new DX_Buffer_Vertex<PointCloud>(Target.ImmediateContext, PointCloud);
                    
                    u = true;
                }

                if (_highlightPoints != null &&
                    _highlightPoints.Length > 0) {
                    _highlightBuffer =
                        new DX_Buffer_Structured<HighlightPoint>(Target.ImmediateContext, _highlightPoints);

                    u = true;
                }
            }
        }

        if (!u)
            return;

        AfterGeometryUpdated();
        RequestUpdate();
    }

    /// <summary>
    ///     Запустить алгоритмы, работающие после перезагрузки вершин и индексов.
    /// </summary>
    protected virtual void AfterGeometryUpdated() {
        if (Vertices == null ||
            Vertices.Length == 0)
            return;

        Vector4 c = ComputeCentroidAndRadiusSphere(Vertices.Select(v => v.Position));
        _centroid = c.XYZ();
        _radius = c.W;
    }
    #endregion

    #region Partial

    #region Geometry

    /// <summary>
    /// Освоборождение ГПУ объектов.
    /// </summary>
    protected bool DisposeGeometry() {
        lock (GPULock) {
            LoopsIndexBuffer?.Dispose();
            LoopsIndexBuffer = null;

            if (EnumGeometryBlocks().
                Any(b =>
                        VertexBuffer ==
                        b?.VertexBuffer ||
                        IndexBuffer ==
                        b?.IndexBuffer)) {
                if (!EnumGeometryBlocks().Any(b => VertexBuffer == b?.VertexBuffer))
                    VertexBuffer?.Dispose();
                if (!EnumGeometryBlocks().Any(b => IndexBuffer == b?.IndexBuffer))
                    IndexBuffer?.Dispose();
                _highlightBuffer?.Dispose();
                _highlightBuffer = null;
                PointCloudBuffer?.Dispose();
                PointCloudBuffer = null;
                VertexBuffer = null;
                IndexBuffer  = null;

                return true;
            }

            bool u = VertexBuffer != null ||
                     IndexBuffer  != null ||
                     PointCloudBuffer != null ||
                     _highlightBuffer != null;

            _highlightBuffer?.Dispose();
            _highlightBuffer = null;
            VertexBuffer?.Dispose();
            VertexBuffer = null;
            IndexBuffer?.Dispose();
            IndexBuffer        = null;
            PointCloudBuffer?.Dispose();
            PointCloudBuffer = null;

            return u;
        }
    }
    #endregion  

    #region Buffers
   
    /// <summary>
    /// Найти готовый индексный буфер среди блоков геометрии.
    /// </summary>
    private DX_Buffer_Index GetDefaultIBuffer() =>
        EnumGeometryBlocks().
            FirstOrDefault(b => MatchesGeometryBlock(Indices, b))?.
            IndexBuffer;

    /// <summary>
    /// Найти готовый вершинный буфер среди блоков геометрии.
    /// </summary>
    private DX_Buffer_Vertex<Vertex> GetDefaultVBuffer() =>
        EnumGeometryBlocks().
            FirstOrDefault(b => MatchesGeometryBlock(Vertices, b))?.
            VertexBuffer;

    #endregion  

    #region Shading

    private unsafe void UpdateFlatShading() {
        Vertex[] lVertices = Vertices;
        if (lVertices == null)
            return;

        bool missingBuffer = EnumGeometryBlocks().Any(b => MatchesGeometryBlock(lVertices, b));
        if (missingBuffer)
            return;
        
        bool flatShading = FlatShading || FlatOnly;

        unsafe {
            fixed (Vertex* p = lVertices) {
                int length = lVertices.Length;
                for (int i = 0; i < length; i++) {
                    Vertex v = p[i];
                    v.FlatShading = flatShading;
                    p[i]          = v;
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Перечислить блоки данных 3D.
    /// </summary>
    protected GeometryBlock[] EnumGeometryBlocks() =>
        Target?.EnumGeometryBlocks()?.
            Select(b => b.Value).ToArray() ??
        Array.Empty<GeometryBlock>();

    private static bool MatchesGeometryBlock(int[]       i, GeometryBlock b) => i == b?.Indices;
    private static bool MatchesGeometryBlock(Vertex[] v, GeometryBlock b) => v == b?.Vertices;
    #endregion Partial
}

#endif
