namespace Dental.VisLibPP.Application3D;

using System;
using System.Collections.Generic;
using System.Numerics;
using System.Threading.Tasks;

using Dental.Utils.Core;
using Dental.Utils.Graphics;

using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX.Controls;
using Dental.VisLibPP.Renderers;

using Task = System.Threading.Tasks.Task;

#pragma warning disable VSTHRD110

public partial class D3DApp : D3DAppSwapChainPanelTarget, ID3DApp, IUndoRedoProvider
{
    #region Background rendering task 

    public delegate Task<Vector3[]?> BuildMeshBridgePathStub(
        ref IDispatchedParallelTask? prev,
        eDentalObject src, int v0, int v1, int[] bdr0, int[] bdr1);
    #endregion

    #region Background rendering task 
    public delegate Task<bool> FlipMeshComponentStub(
        eDentalObject dst, int seed);

    public delegate Task FlipMeshComponentEpilogueStub(
        D3DApp @this, eDentalObject dst);
    #endregion

    #region Background rendering task
    public delegate Task DeleteMeshSegmentStub(
        D3DApp @this, eDentalObject dst, IEnumerable<int> inds);
    #endregion

    #region Background rendering task
    public delegate Task<eDentalObject?> SplitMeshStub(
        D3DApp @this, eDentalObject dst, IEnumerable<int> inds);
    #endregion

    #region Background rendering task
    public delegate Task<int[]> SegmentMeshComponentStub(
        eDentalObject src, int seed);
    #endregion

    #region Background rendering task 
    public delegate Task<int[][]> GetMeshBoundariesStub(
        float diameter,
        eDentalObject src);
    #endregion

    #region Point Locations

    public delegate Task<Vector3[]?> GetPointLocationsStub(HighlightPoints highlight);
    #endregion

    #region Background rendering task 

    public delegate Task<bool> DeleteClickedRendererStub(
        RendererBase @this);

    public delegate Task<bool> DuplicateClickedRendererStub(
        RendererBase @this);

    public delegate Task<RendererBase[]> GetAttachedRenderersStub(RendererBase @this);

    #endregion

    #region Encode As PNG

    public delegate SoftwareImagePNG EncodeAsGrayScalePNGStub(SoftwareImage1 src);

    public delegate SoftwareImagePNG EncodeAsPNGStub(SoftwareImage4 src);
    #endregion

#if !USE_TEETHMASTER
    public delegate bool FixedStub(
        eDentalObject o);

    public delegate void ExportMeshStub(
        eDentalObject src);

    public delegate void EnumObjectsStub();

    public delegate bool DoNotSaveStub(
        eDentalObject o);

    public delegate eDentalObject[] GetMoveableTeethStub();

    public delegate IEnumerable<eDentalObject> HasFlagOfStub(
            eDentalObject o);
#endif

    public delegate void SetOcclusionCollisionStub();

    public delegate void UpdateOcclusionCollisionInfoStub(
                bool upper, SoftwareImageF img,
                Matrix4x4? m);

    public delegate int GetRangeBySideStub(int side);

    public delegate bool IsAntagonistSideStub(int side);

    public delegate Task FunctionalKeyStub();

    public enum ELegendOrientation
    {
        Vertical, Horizontal
    }

    public enum EVisualizationMethod
    {
        Undefined = -1,
        Meshes, Slices, Volume
    }

    public enum EVertexSelectionMethod
    {
        Undefined = -1, NoSelection,
        LassoStraightThroughEvenOdd,
        LassoVisibleEvenOdd, ConnectedComponent,
        Boundary, Retain,
        LassoStraightThroughNonZero,
        LassoVisibleNonZero,
        LassoStraightThroughScanLine,
        LassoVisibleScanLine, BrushStraightThrough,
        BrushVisible,
        Custom
    }

    public enum EPivot
    {
        Undefined = -1, Origin, Surface, MiddleInside,
        FirstInside, ToothRoot, Centroid
    }

    public enum EConstraints
    {
        Undefined = -1, Default,
        MesialDistal, Occlusal, BuccalLingual,
        MesialDistalBuccalLingual,
        OptimalLocal, OptimalGlobal,

        PrintItemArcRotation,
        PrintItemHeightTranslation,
        PrintItemRadiusTranslation,

        [Obsolete("Removed completely")]
        DeleteRendererOnClick,

        PrintItemFreeRotation,

        [Obsolete("Superseded with Direct Interaction")]
        PrintItemRotationAroundX,

        [Obsolete("Superseded with Direct Interaction")]
        PrintItemRotationAroundY,

        [Obsolete("Superseded with Direct Interaction")]
        PrintItemRotationAroundZ,
        PrintItemScaling,
        PrintItemPlungerPoint,

        [Obsolete("Superseded with Direct Interaction")]
        PrintItemPanning,

        ObjectSelection,
        PrintItemAxisRotation,
        PrintItemClickAlign,

        [Obsolete("Removed completely")]
        DuplicateRendererOnClick,
        OptimalLocalSnap, OptimalGlobalSnap, OLayer,
        PrintItemConnectorPoint,
        PrintItemAddRemoveConnector,
        DirectInteractionTranslation, DirectInteractionRotation,
        DirectInteractionScaling,
        X, Y, Z, vertical, horizontal12to15s, horizontal48, ScaleN,
        MOVE_X, MOVE_Y, MOVE_Z, W_Row,
        TooltipOrContextConnector,
        CreateMesh_CreatorFront, CreateMesh_CreatorBack,

        // Flag-style constraints the tooth and teethmaster view models combine with |; each takes
        // its own bit above the plain values so a combination stands apart from them.
        Axial = 1 << 16, WorldXY = 1 << 17, WorldXZ = 1 << 18,
        Rotation = 1 << 19, Translation = 1 << 20,
        Orthogonal = 1 << 21, NoTilt = 1 << 22,
        Proximity = 1 << 23, Soft = 1 << 24
    }

    public enum EViewProjection
    {
        FrontView, BackView,
        TopView, BottomView,
        LeftView,
        RightView,
        TopAlternativeView,
        BottomAlternativeView,
        AssemblyEditing,
        Free, Panorama, Eie_0_Degree,
        // Looks along the negative Z axis: the untransformed camera.
        NegativeZ,
        Buccal = FrontView, FromLingual = BackView, Lingual = BackView,
        Incisal = TopView, Axial = TopView
    }
}
