// Stands in for the native Core3D_WinRT engine's functions that Dental.CAD's Tools.Engine.cs calls
// and the projection (008_Core3DWinRT) does not hold: they forward to the ABI stand-in like the
// projection's own functions, so every call answers that the engine is absent (eStatus.Error).
using System;

namespace Core3D_WinRT
{
    public static partial class API
    {
        public static unsafe global::Core3D_WinRT.eStatus showSolbenor(float minDist, float maxDist, float step, float maxAngle, UInt32[] meshHs, float[] tfs, Int32 unimaxilInfo) => ABI.Core3D_WinRT.IAPIStaticsMethods.showSolbenor(_objRef_global__Core3D_WinRT_IAPIStatics, minDist, maxDist, step, maxAngle, meshHs, tfs, unimaxilInfo);
        public static unsafe global::Core3D_WinRT.eStatus teethmasterFit(float lMaxTranslation, float uMaxTranslation, float lMaxAngle, float uMaxAngle, float jawMaxAngle, float maxTranslation, float maxRotation, float eps, out TeethmasterFitResult result) => ABI.Core3D_WinRT.IAPIStaticsMethods.teethmasterFit(_objRef_global__Core3D_WinRT_IAPIStatics, lMaxTranslation, uMaxTranslation, lMaxAngle, uMaxAngle, jawMaxAngle, maxTranslation, maxRotation, eps, out result);
        public static unsafe global::Core3D_WinRT.eStatus teethmasterFitResult(UInt32 idx, UInt64[] meshHs, float maxAngle, float rx, float ry, float rz, out UInt32[] obstructions) => ABI.Core3D_WinRT.IAPIStaticsMethods.teethmasterFitResult(_objRef_global__Core3D_WinRT_IAPIStatics, idx, meshHs, maxAngle, rx, ry, rz, out obstructions);
        public static unsafe global::Core3D_WinRT.eStatus processTeeth(UInt64 upperMeshH, UInt64 lowerMeshH, UInt32 firstStep, UInt32[] scores, out float score, out float[] tf) => ABI.Core3D_WinRT.IAPIStaticsMethods.processTeeth(_objRef_global__Core3D_WinRT_IAPIStatics, upperMeshH, lowerMeshH, firstStep, scores, out score, out tf);
        public static unsafe global::Core3D_WinRT.eStatus estimateWrappingDiameter(UInt64 srcMeshH, UInt64 dstMeshH, float[] tf, out UInt32 srcDiam, out UInt32 dstDiam) => ABI.Core3D_WinRT.IAPIStaticsMethods.estimateWrappingDiameter(_objRef_global__Core3D_WinRT_IAPIStatics, srcMeshH, dstMeshH, tf, out srcDiam, out dstDiam);
        public static unsafe global::Core3D_WinRT.eStatus buildMeshNormals(UInt64 meshH, Int32 mode, bool outward) => ABI.Core3D_WinRT.IAPIStaticsMethods.buildMeshNormals(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, mode, outward);
        public static unsafe global::Core3D_WinRT.eStatus icpRegistration(UInt64 srcMeshH, UInt64 dstMeshH, float[] tf, out float[] resTf, Int32 maxIterations, UInt32 srcSamples, UInt32 dstSamples, Int32 mode, bool scaling) => ABI.Core3D_WinRT.IAPIStaticsMethods.icpRegistration(_objRef_global__Core3D_WinRT_IAPIStatics, srcMeshH, dstMeshH, tf, out resTf, maxIterations, srcSamples, dstSamples, mode, scaling);
        public static unsafe global::Core3D_WinRT.eStatus createBaseEx(UInt64 srcMeshH, UInt64 srcDbPlH, UInt64[] stopAreaHs, float offset, float thickness, UInt64 dstMeshH, UInt64 dstDbPlH, float[] totalTf, out Request request, out Int32 requestID) => ABI.Core3D_WinRT.IAPIStaticsMethods.createBaseEx(_objRef_global__Core3D_WinRT_IAPIStatics, srcMeshH, srcDbPlH, stopAreaHs, offset, thickness, dstMeshH, dstDbPlH, totalTf, out request, out requestID);
    }

    /// <summary>
    /// What teethmasterFit hands back: the suitability, its score and the colliding mesh handles.
    /// </summary>
    public struct TeethmasterFitResult
    {
        public eTeethmasterFitInfo info;
        public float score;
        public UInt64[] colliders;
    }

    /// <summary>
    /// What createBaseEx hands back: the changes of the displayed areas and the changed margin
    /// indices.
    /// </summary>
    public sealed class Request
    {
        public Int32[] simDisplayedAreaChanges = Array.Empty<Int32>();
        public Int32[] changedMarginIndices = Array.Empty<Int32>();
    }
}
