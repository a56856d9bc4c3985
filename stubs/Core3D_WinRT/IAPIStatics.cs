// Stands in for the native Core3D_WinRT engine's ABI helpers (IAPIStatics): the native component
// is not in the source, so every call answers that the engine is absent (eStatus.Error, empty
// arrays, null objects, zero values).
using System;
using WinRT;
using Core3D_WinRT;

namespace ABI.Core3D_WinRT
{
    internal static class IAPIStatics
    {
    }

    internal static class IAPIStaticsMethods
    {
        public static Guid IID { get; } = new Guid("B3ADAD4F-AC2A-519C-8245-031C34B1EDD0");

        /// <summary>
        /// Each method here ignores _obj and every other input, so a null array or unknown handle
        /// passes without an exception. The generated ABI code instead calls the native method
        /// through the reference's interface pointer.
        /// </summary>
        public static eStatus encodeAsPNG(IObjectReference _obj, byte[] input, UInt32 w, UInt32 h, out byte[] output)
        {
            output = Array.Empty<byte>();
            return eStatus.Error;
        }
        /// <summary>
        /// init never succeeds in this stub, so no engine state is ever set up for the later calls
        /// to act on.
        /// </summary>
        public static eStatus init(IObjectReference _obj) => eStatus.Error;
        /// <summary>
        /// cleanAfterwards is ignored here and in saveStateChanges, so nothing is cleared whichever
        /// value is passed.
        /// </summary>
        public static eStatus saveState(IObjectReference _obj, out byte[] output, bool cleanAfterwards)
        {
            output = Array.Empty<byte>();
            return eStatus.Error;
        }
        public static eStatus saveStateChanges(IObjectReference _obj, out byte[] output, bool cleanAfterwards)
        {
            output = Array.Empty<byte>();
            return eStatus.Error;
        }
        public static eStatus reconstructState(IObjectReference _obj, byte[] input, bool cleanReconstructedObjects) => eStatus.Error;
        public static eStatus migrateDentalObject(IObjectReference _obj, UInt32 oldH, out UInt64 newH)
        {
            newH = default;
            return eStatus.Error;
        }
        /// <summary>
        /// Every call yields thread id 0, so separate threads cannot be told apart by this id.
        /// </summary>
        public static UInt64 getThreadId(IObjectReference _obj) => default;
        /// <summary>
        /// Progress is 0 for any thread id, including ids that getThreadId never handed out.
        /// </summary>
        public static float tryGetProgress(IObjectReference _obj, UInt64 threadId) => default;
        /// <summary>
        /// The body is empty, so no running process is stopped and no error is reported for an
        /// unknown id.
        /// </summary>
        public static void tryStopProcess(IObjectReference _obj, UInt64 threadId) { }
        public static eStatus updateFunctionalLinks(IObjectReference _obj) => eStatus.Error;
        /// <summary>
        /// Tracking always starts under id 0. endTrackChangedObjects gives an empty list whatever
        /// id it gets, so no object is ever reported as changed.
        /// </summary>
        public static UInt64 beginTrackChangedObjects(IObjectReference _obj) => default;
        public static UInt64[] endTrackChangedObjects(IObjectReference _obj, UInt64 threadID) => Array.Empty<UInt64>();
        public static eStatus getDependentLinkedObjects(IObjectReference _obj, UInt64 srcOH, out UInt64[] dependentOHs)
        {
            dependentOHs = Array.Empty<UInt64>();
            return eStatus.Error;
        }
        /// <summary>
        /// The log comes back as an empty string, not null, so a caller can read or append it
        /// without a null check.
        /// </summary>
        public static eStatus getLog(IObjectReference _obj, out string output)
        {
            output = string.Empty;
            return eStatus.Error;
        }
        /// <summary>
        /// Like every method here that hands out a handle, index or id (migrateDentalObject,
        /// pushBackup, create3DBrush, requestEditableMesh, beginDeformMesh, addSupportPoint,
        /// registerAbutment), this gives 0. Repeated calls therefore produce the same value, and
        /// passing it back in only leads to more Error results.
        /// </summary>
        public static eStatus createCustomHandle(IObjectReference _obj, UInt64 flags, out UInt64 createdOH)
        {
            createdOH = default;
            return eStatus.Error;
        }
        public static eStatus suggest(IObjectReference _obj, UInt64 oh, bool isFunctionalImpression, Int32 correctionAreaMethod, Int32 unimaxilInfo) => eStatus.Error;
        public static UInt32 getCount(IObjectReference _obj, UInt64 oh) => default;
        public static UInt64[] getGroup(IObjectReference _obj, UInt64 oh) => Array.Empty<UInt64>();
        public static eStatus transform(IObjectReference _obj, UInt64 oh, float[] tf) => eStatus.Error;
        public static eStatus destroy(IObjectReference _obj, UInt64 oh) => eStatus.Error;
        public static eStatus setDoSave(IObjectReference _obj, UInt64 oh, bool doSave) => eStatus.Error;
        public static eStatus copy(IObjectReference _obj, UInt64 srcOH, UInt64 destOH) => eStatus.Error;
        public static eStatus save(IObjectReference _obj, UInt64 oh, out byte[] outData)
        {
            outData = Array.Empty<byte>();
            return eStatus.Error;
        }
        public static eStatus restore(IObjectReference _obj, byte[] inData) => eStatus.Error;
        public static eStatus getTotalTransform(IObjectReference _obj, UInt64 oh, out float[] tf)
        {
            tf = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus computeBoundingBox(IObjectReference _obj, UInt64 oh, out float[] bbMin, out float[] bbMax)
        {
            bbMin = Array.Empty<float>();
            bbMax = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus pushBackup(IObjectReference _obj, UInt64 oh, out UInt32 buIndex)
        {
            buIndex = default;
            return eStatus.Error;
        }
        public static eStatus restoreBackup(IObjectReference _obj, UInt64 oh, UInt32 buIndex) => eStatus.Error;
        public static eStatus destroyBackupsAfter(IObjectReference _obj, UInt64 oh, UInt32 buIndex) => eStatus.Error;
        /// <summary>
        /// Returns false rather than a status, so every object reads as unchanged and
        /// cleanAfterwards has no effect.
        /// </summary>
        public static bool hasObjectChanged(IObjectReference _obj, UInt64 oh, bool cleanAfterwards) => default;
        /// <summary>
        /// The body is empty, so the updated mark is never stored.
        /// </summary>
        public static void markObjectAsUpdated(IObjectReference _obj, UInt64 oh) { }
        public static eStatus computeHash(IObjectReference _obj, UInt64 oh, out UInt64 hash)
        {
            hash = default;
            return eStatus.Error;
        }
        public static eStatus setPoint(IObjectReference _obj, UInt64 pH, float[] p) => eStatus.Error;
        public static eStatus getPoint(IObjectReference _obj, UInt64 pH, out float[] p)
        {
            p = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus searchPoints(IObjectReference _obj, float[] q, float r, out UInt64[] pHs)
        {
            pHs = Array.Empty<UInt64>();
            return eStatus.Error;
        }
        public static eStatus alignPairedPoints(IObjectReference _obj, float[] refPc, float[] movPc, out float[] tf)
        {
            tf = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus setPolyline(IObjectReference _obj, UInt64 plH, UInt64 carrMeshH, float[] pl) => eStatus.Error;
        public static eStatus setPolyline(IObjectReference _obj, UInt64 plH, UInt64 carrMeshH, float simplErr, float[] pl) => eStatus.Error;
        public static eStatus isOnMesh(IObjectReference _obj, float[] ps, UInt64 meshH, float minProp, float maxDist, out bool res)
        {
            res = default;
            return eStatus.Error;
        }
        public static eStatus setPolyline(IObjectReference _obj, UInt64 plH, float[] pl) => eStatus.Error;
        public static eStatus drawPolyline(IObjectReference _obj, float[] pl2D, float[] worldTf, UInt64 meshH, float simplifErr, UInt64 plH) => eStatus.Error;
        public static eStatus redrawPolyline(IObjectReference _obj, float[] pl2D, float[] worldTf, float maxD, float simplifErr, UInt64 modifiedPlH) => eStatus.Error;
        public static eStatus refinePolyline(IObjectReference _obj, UInt64 plH, float tgtSegmL) => eStatus.Error;
        public static eStatus addPolylinePoint(IObjectReference _obj, UInt64 plH, float[] p, out UInt64 plpH)
        {
            plpH = default;
            return eStatus.Error;
        }
        public static eStatus addPolylinePointI(IObjectReference _obj, UInt64 plH, float[] p, bool append, out UInt32 idx)
        {
            idx = default;
            return eStatus.Error;
        }
        public static eStatus removePolylinePoint(IObjectReference _obj, UInt64 plH, float[] p) => eStatus.Error;
        public static eStatus movePolylinePoint(IObjectReference _obj, UInt64 plH, float[] fromP, float[] toP) => eStatus.Error;
        public static eStatus getPolyline(IObjectReference _obj, UInt64 plH, out float[] pl)
        {
            pl = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus getRefinedPolyline(IObjectReference _obj, UInt64 plH, out float[] pl)
        {
            pl = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus getRefinedPolyline(IObjectReference _obj, UInt64 plH, UInt32 startIdx, UInt32 endIdx, out float[] pl)
        {
            pl = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus getPolylinePointHandles(IObjectReference _obj, UInt64 plH, out UInt64[] pHs)
        {
            pHs = Array.Empty<UInt64>();
            return eStatus.Error;
        }
        public static eStatus getSimplifiedPolylineSegment(IObjectReference _obj, UInt64 plH, UInt64 startPlPH, out float[] pl, float simplifErr)
        {
            pl = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus getSimplifiedRefinedPolyline(IObjectReference _obj, UInt64 plH, out float[] pl, float simplErr)
        {
            pl = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus getEquidistPolyline(IObjectReference _obj, UInt64 plH, float d, float[] prjDir, out float[] pl)
        {
            pl = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus computePolylineSelfIntersection(IObjectReference _obj, UInt64 plH, out bool selfIntersection)
        {
            selfIntersection = default;
            return eStatus.Error;
        }
        public static eStatus alignPolylineToMesh(IObjectReference _obj, UInt64 plH, UInt64 meshH, float simplifErr) => eStatus.Error;
        public static eStatus suggestVertexInside(IObjectReference _obj, UInt64 outlinePlH, Int32[] selVs, out Int32 v0)
        {
            v0 = default;
            return eStatus.Error;
        }
        public static eStatus arePolylinesIntersecting(IObjectReference _obj, UInt64 plH0, UInt64 plH1, float margin, out bool res)
        {
            res = default;
            return eStatus.Error;
        }
        public static eStatus suggestGingivaLine(IObjectReference _obj, UInt64 toothMeshH, float[] upDir, float simplErr, UInt64 gingivaPlH) => eStatus.Error;
        public static eStatus setPlane(IObjectReference _obj, UInt64 planeH, float[] plane) => eStatus.Error;
        public static eStatus getPlane(IObjectReference _obj, UInt64 planeH, out float[] plane)
        {
            plane = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus setMesh(IObjectReference _obj, UInt64 meshH, byte[] inputSTL) => eStatus.Error;
        public static eStatus setMesh(IObjectReference _obj, UInt64 meshH, float[] vertices, Int32[] faces) => eStatus.Error;
        public static eStatus setTexMesh(IObjectReference _obj, UInt64 meshH, global::Core3D_WinRT.TexMeshData mesh) => eStatus.Error;
        public static eStatus resolveNonManifoldEdges(IObjectReference _obj, float[] inVs, Int32[] inFs, out float[] outVs, out Int32[] outFs)
        {
            outVs = Array.Empty<float>();
            outFs = Array.Empty<Int32>();
            return eStatus.Error;
        }
        /// <summary>
        /// mesh is null here and in getTexMesh, drawBrushMesh and the VertexData outs, so a caller
        /// that reads fields before checking the status gets a NullReferenceException.
        /// </summary>
        public static eStatus getMesh(IObjectReference _obj, UInt64 meshH, out global::Core3D_WinRT.MeshData mesh)
        {
            mesh = null;
            return eStatus.Error;
        }
        public static eStatus getTexMesh(IObjectReference _obj, UInt64 meshH, out global::Core3D_WinRT.TexMeshData mesh)
        {
            mesh = null;
            return eStatus.Error;
        }
        public static eStatus cleanMesh(IObjectReference _obj, UInt64 meshH) => eStatus.Error;
        public static eStatus estimateTopViewDirection(IObjectReference _obj, UInt64 meshH, out float[] topDir)
        {
            topDir = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus computeMedianNormal(IObjectReference _obj, UInt64 meshH, out float[] n)
        {
            n = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus getClosestMeshPoint(IObjectReference _obj, UInt64 meshH, float[] dir, out float[] p)
        {
            p = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus segmentMeshRegion(IObjectReference _obj, UInt64 regionPlH, Int32 v0, out Int32[] segmVs)
        {
            segmVs = Array.Empty<Int32>();
            return eStatus.Error;
        }
        public static eStatus segmentMeshRegion(IObjectReference _obj, UInt64 regionPlH, float[] refNormal, out Int32[] segmVs)
        {
            segmVs = Array.Empty<Int32>();
            return eStatus.Error;
        }
        public static eStatus segmentMeshRegion(IObjectReference _obj, UInt64 meshH, float[] p0, float maxAngle, out Int32[] segmVs)
        {
            segmVs = Array.Empty<Int32>();
            return eStatus.Error;
        }
        public static eStatus segmentMeshRegions(IObjectReference _obj, UInt64[] regionPlHs, out Int32[] segmVs)
        {
            segmVs = Array.Empty<Int32>();
            return eStatus.Error;
        }
        public static eStatus segmentMeshBottom(IObjectReference _obj, UInt64 meshH, float[] upDir, float maxHeight, float maxAngleToNormal, float closeR, out Int32[] segmVs)
        {
            segmVs = Array.Empty<Int32>();
            return eStatus.Error;
        }
        public static eStatus clusterMeshSegmentComponents(IObjectReference _obj, UInt64 meshH, Int32[] segmVs, out Int32[] compVs, out Int32[] compSizes)
        {
            compVs = Array.Empty<Int32>();
            compSizes = Array.Empty<Int32>();
            return eStatus.Error;
        }
        public static eStatus removeMeshSegmentsOverlaps(IObjectReference _obj, UInt64 meshH, Int32[] inSegms, Int32[] inSegmSizes, out Int32[] outSegms, out Int32[] outSegmSizes)
        {
            outSegms = Array.Empty<Int32>();
            outSegmSizes = Array.Empty<Int32>();
            return eStatus.Error;
        }
        public static eStatus dilateMeshSegment(IObjectReference _obj, UInt64 meshH, Int32[] inSegmVs, float radius, out Int32[] outSegmVs)
        {
            outSegmVs = Array.Empty<Int32>();
            return eStatus.Error;
        }
        public static eStatus erodeMeshSegment(IObjectReference _obj, UInt64 meshH, Int32[] inSegmVs, float radius, bool withMeshBdr, out Int32[] outSegmVs)
        {
            outSegmVs = Array.Empty<Int32>();
            return eStatus.Error;
        }
        public static eStatus computeMeshSegmentOutline(IObjectReference _obj, UInt64 meshH, Int32[] segmVs, float simplErr, UInt64 outlPlH) => eStatus.Error;
        public static eStatus invertMeshSegment(IObjectReference _obj, UInt64 meshH, Int32[] inSegmVs, out Int32[] outSegmVs)
        {
            outSegmVs = Array.Empty<Int32>();
            return eStatus.Error;
        }
        public static eStatus toVertexPoints(IObjectReference _obj, UInt64 meshH, Int32[] vs, out float[] pc)
        {
            pc = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus toVertexIndices(IObjectReference _obj, UInt64 meshH, float[] pc, float maxD, out Int32[] vs)
        {
            vs = Array.Empty<Int32>();
            return eStatus.Error;
        }
        public static eStatus computeMeshBoundary(IObjectReference _obj, UInt64 meshH, float simplErr, UInt64 bdrPlH) => eStatus.Error;
        public static eStatus extractMeshPatch(IObjectReference _obj, UInt64 meshH, Int32[] vs, bool fullIncidenceFaces, UInt64 patchMeshH) => eStatus.Error;
        public static eStatus computeMeshOutline(IObjectReference _obj, UInt64 meshH, float[] dir, UInt64 outlPlH, float simplErr) => eStatus.Error;
        public static eStatus cutMesh(IObjectReference _obj, UInt64 inMeshH, UInt64 cutPlH, Int32 v0, UInt64 outMesh0H, UInt64 outMesh1H) => eStatus.Error;
        public static eStatus removeSolidMeshBottom(IObjectReference _obj, UInt64 meshH) => eStatus.Error;
        public static eStatus alignMeshes(IObjectReference _obj, UInt64 refMeshH, UInt64 movMeshH, float range, out float[] tf)
        {
            tf = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus autoAlignMeshes(IObjectReference _obj, UInt64 refMeshH, UInt64 movMeshH, UInt32 maxTime, out float[] tf)
        {
            tf = Array.Empty<float>();
            return eStatus.Error;
        }
        /// <summary>
        /// The bool outs here and in isOnMesh, computePolylineSelfIntersection,
        /// arePolylinesIntersecting, collideMeshes, areMeshesWithIdenticalSurface and
        /// preparePrintItemMesh all come back false. A caller that skips the status check sees a
        /// negative answer rather than a failure.
        /// </summary>
        public static eStatus doMeshesIntersect(IObjectReference _obj, UInt64 mesh1H, UInt64 mesh2H, out bool res)
        {
            res = default;
            return eStatus.Error;
        }
        public static eStatus requestCollidableMesh(IObjectReference _obj, UInt64 meshH, float cellSize, float collR) => eStatus.Error;
        public static eStatus requestCollidableMesh(IObjectReference _obj, UInt64 meshH, global::Core3D_WinRT.GridBuffer vol, bool fullAcc, float ofs) => eStatus.Error;
        public static eStatus collideMeshes(IObjectReference _obj, UInt64 fixMeshH, UInt64 movMeshH, float[] movTf, out bool areColliding)
        {
            areColliding = default;
            return eStatus.Error;
        }
        public static eStatus collideMeshes(IObjectReference _obj, UInt64 fixMeshH, UInt64 movMeshH, float[] movTf, out Int32[] fixCollVs, out Int32[] movCollVs, out float[] fixSignDists, out float[] movSignDists)
        {
            fixCollVs = Array.Empty<Int32>();
            movCollVs = Array.Empty<Int32>();
            fixSignDists = Array.Empty<float>();
            movSignDists = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus releaseCollidableMesh(IObjectReference _obj, UInt64 meshH) => eStatus.Error;
        public static eStatus addMeshes(IObjectReference _obj, UInt64 inMesh1H, UInt64 inMesh2H, UInt64 outMeshH) => eStatus.Error;
        public static eStatus projectOnMesh(IObjectReference _obj, UInt64 meshH, float[] p0, float[] dir, out float resDist, out float[] resP)
        {
            resDist = default;
            resP = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus projectOnMesh(IObjectReference _obj, UInt64 meshH, float[] p0, float[] dir, float radius, out float resDist, out float[] resP)
        {
            resDist = default;
            resP = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus projectDiscOnMesh(IObjectReference _obj, UInt64 meshH, float[] p0, float[] dir, float radius, out float[] resP, out float[] resN)
        {
            resP = Array.Empty<float>();
            resN = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus searchNearestVertex(IObjectReference _obj, UInt64 meshH, float[] q, out Int32 v)
        {
            v = default;
            return eStatus.Error;
        }
        public static eStatus thinoutMesh(IObjectReference _obj, UInt64 meshH, UInt32 tgtNumVs) => eStatus.Error;
        public static eStatus thinoutMesh(IObjectReference _obj, UInt64 meshH, float ratio) => eStatus.Error;
        public static eStatus thinoutMesh(IObjectReference _obj, UInt64 meshH, float ratio, Int32[] vs) => eStatus.Error;
        public static eStatus limitCompressMesh(IObjectReference _obj, UInt64 meshH, float maxErr) => eStatus.Error;
        public static eStatus limitCompressMesh(IObjectReference _obj, UInt64 meshH, float maxErr, Int32[] vs) => eStatus.Error;
        public static eStatus relaxMesh(IObjectReference _obj, UInt64 meshH, UInt32 numIters) => eStatus.Error;
        public static eStatus relaxMesh(IObjectReference _obj, UInt64 meshH, UInt32 numIters, Int32[] vs) => eStatus.Error;
        public static eStatus extrudeMesh(IObjectReference _obj, UInt64 meshH, float bending, float width, Int32[] vs, UInt32 numSubdivs) => eStatus.Error;
        /// <summary>
        /// Both counts are 0, so a caller that ignores the status sees a mesh with no vertices and
        /// no faces.
        /// </summary>
        public static eStatus getMeshCounts(IObjectReference _obj, UInt64 meshH, out UInt32 nVertices, out UInt32 nFaces)
        {
            nVertices = default;
            nFaces = default;
            return eStatus.Error;
        }
        public static eStatus getCenterAlignTransform(IObjectReference _obj, UInt64 meshH, out float[] tf)
        {
            tf = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus reduceToLargestComponent(IObjectReference _obj, UInt64 meshH) => eStatus.Error;
        public static eStatus orientNormalsOutward(IObjectReference _obj, UInt64 meshH) => eStatus.Error;
        public static eStatus flipNormals(IObjectReference _obj, UInt64 meshH) => eStatus.Error;
        public static eStatus getMeshGravityCenter(IObjectReference _obj, UInt64 meshH, out float[] ctr)
        {
            ctr = Array.Empty<float>();
            return eStatus.Error;
        }
        /// <summary>
        /// numHoles is 0, and the detect methods below give n of 0 with an empty vertex list. Read
        /// without the status, each reads as nothing found.
        /// </summary>
        public static eStatus detectMeshHoles(IObjectReference _obj, UInt64 meshH, out UInt32 numHoles)
        {
            numHoles = default;
            return eStatus.Error;
        }
        public static eStatus detectMeshSelfIntersections(IObjectReference _obj, UInt64 meshH, out Int32[] vs, out UInt32 n)
        {
            vs = Array.Empty<Int32>();
            n = default;
            return eStatus.Error;
        }
        public static eStatus detectSharpMeshEdges(IObjectReference _obj, UInt64 meshH, float angleT, out Int32[] vs, out UInt32 n)
        {
            vs = Array.Empty<Int32>();
            n = default;
            return eStatus.Error;
        }
        public static eStatus detectHighMeshCurvatures(IObjectReference _obj, UInt64 meshH, float rT, out Int32[] vs, out UInt32 n)
        {
            vs = Array.Empty<Int32>();
            n = default;
            return eStatus.Error;
        }
        public static eStatus detectMeshNonManifolds(IObjectReference _obj, Int32[] fs, out Int32[] nonManifVs)
        {
            nonManifVs = Array.Empty<Int32>();
            return eStatus.Error;
        }
        public static eStatus removeMeshNonManifolds(IObjectReference _obj, float[] inVs, Int32[] inFs, out float[] outVs, out Int32[] outFs)
        {
            outVs = Array.Empty<float>();
            outFs = Array.Empty<Int32>();
            return eStatus.Error;
        }
        /// <summary>
        /// min and max are both 0 and hist is empty whatever nBins asks for, so a caller cannot
        /// index bins 0 to nBins-1 in the result.
        /// </summary>
        public static eStatus computeMeshHistogram(IObjectReference _obj, UInt64 meshH, UInt32 attribType, UInt32 nBins, out float min, out float max, out UInt32[] hist)
        {
            min = default;
            max = default;
            hist = Array.Empty<UInt32>();
            return eStatus.Error;
        }
        public static eStatus computeLocalMeshProperty(IObjectReference _obj, UInt64 meshH, UInt32 propType, float r, out float[] vvals)
        {
            vvals = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus repairMesh(IObjectReference _obj, UInt64 meshH, float maxHoleSize, bool bdrClosed) => eStatus.Error;
        public static eStatus smoothMesh(IObjectReference _obj, UInt64 meshH, float factor, Int32 nIters, Int32 r) => eStatus.Error;
        public static eStatus smoothMesh(IObjectReference _obj, UInt64 meshH, float factor, Int32 loops, Int32 r, Int32[] vs) => eStatus.Error;
        public static eStatus offsetMesh(IObjectReference _obj, UInt64 meshH, float ofs, UInt32 method) => eStatus.Error;
        public static eStatus meshBooleanOp(IObjectReference _obj, UInt64 mesh0H, UInt64 mesh1H, UInt32 op, UInt64 outMeshH) => eStatus.Error;
        public static eStatus meshUnion(IObjectReference _obj, UInt64[] meshHs, bool oneOuterCompOnly, UInt64 outMeshH) => eStatus.Error;
        public static eStatus meshIntersectionLines(IObjectReference _obj, UInt64 mesh0H, UInt64 mesh1H, out float[] pls, out Int32[] plCounts)
        {
            pls = Array.Empty<float>();
            plCounts = Array.Empty<Int32>();
            return eStatus.Error;
        }
        public static eStatus drawCylinderMesh(IObjectReference _obj, float[] p0, float[] p1, float r, float maxELength, UInt64 outMeshH) => eStatus.Error;
        public static eStatus create3DBrush(IObjectReference _obj, float[] profile, out UInt32 toolID)
        {
            toolID = default;
            return eStatus.Error;
        }
        public static eStatus drawBrushMesh(IObjectReference _obj, UInt32 toolIdx, UInt32 numSegms, UInt32 numRings, out global::Core3D_WinRT.MeshData brushMesh)
        {
            brushMesh = null;
            return eStatus.Error;
        }
        public static eStatus requestEditableMesh(IObjectReference _obj, UInt64 meshH, UInt32 typeIdx, UInt64[] collMeshHs, float minThickn, out UInt32 toolIdx)
        {
            toolIdx = default;
            return eStatus.Error;
        }
        public static eStatus releaseEditableMesh(IObjectReference _obj, UInt32 toolIdx) => eStatus.Error;
        public static eStatus updateEditableMesh(IObjectReference _obj, UInt32 toolIdx) => eStatus.Error;
        public static eStatus editMesh(IObjectReference _obj, UInt32 toolIdx, float[] p0Sequ, float[] dirSequ, Int32[] v0Seq, float r, float force) => eStatus.Error;
        public static eStatus getMeshEditingResults(IObjectReference _obj, UInt32 toolIdx, out global::Core3D_WinRT.VertexData vData, out UInt64[] collMeshHs, out Int32[] collVs)
        {
            vData = null;
            collMeshHs = Array.Empty<UInt64>();
            collVs = Array.Empty<Int32>();
            return eStatus.Error;
        }
        public static eStatus updateMesh(IObjectReference _obj, UInt64 meshH, Int32[] indices, float[] vertices) => eStatus.Error;
        public static eStatus beginDeformMesh(IObjectReference _obj, UInt64 meshH, Int32[] ctrVs, Int32[] roiVs, out Int32 defIdx)
        {
            defIdx = default;
            return eStatus.Error;
        }
        public static eStatus deformMeshWithMatrix(IObjectReference _obj, Int32 defIdx, float[] tf, out global::Core3D_WinRT.VertexData roiVertexData)
        {
            roiVertexData = null;
            return eStatus.Error;
        }
        public static eStatus deformMesh(IObjectReference _obj, Int32 defIdx, float[] tgtPs, out global::Core3D_WinRT.VertexData roiVertexData)
        {
            roiVertexData = null;
            return eStatus.Error;
        }
        public static eStatus endDeformMesh(IObjectReference _obj, Int32 defIdx) => eStatus.Error;
        public static eStatus remesh(IObjectReference _obj, UInt64 meshH, float sharpness, bool closedMesh, UInt32 resolution) => eStatus.Error;
        public static eStatus remesh(IObjectReference _obj, UInt64 meshH, UInt32 depthRes, bool isSolidBody, UInt32 bdrRecMethod, UInt32 tgtVCount) => eStatus.Error;
        public static eStatus remesh(IObjectReference _obj, UInt64 meshH, UInt32 depthRes, UInt32 bdrRecMethod, float vCountRatio, Int32[] segmVs) => eStatus.Error;
        public static eStatus adjustMeshSegmentation(IObjectReference _obj, UInt64 segmBdrPlH, UInt32 label, UInt32[] segmToCorrect, out UInt32[] segmCorrected)
        {
            segmCorrected = Array.Empty<UInt32>();
            return eStatus.Error;
        }
        public static eStatus alignMeshVertices(IObjectReference _obj, UInt64 refMeshH, UInt64 movVsMeshH, Int32[] vs) => eStatus.Error;
        public static eStatus copySegment(IObjectReference _obj, UInt64 srcMeshH, UInt64 dstMeshH, Int32[] segmVs) => eStatus.Error;
        public static eStatus copySegment(IObjectReference _obj, UInt64 srcMeshH, UInt64 dstMeshH, Int32[] segmVs, out Int32[] new2OldVs)
        {
            new2OldVs = Array.Empty<Int32>();
            return eStatus.Error;
        }
        public static eStatus segmentMeshComponent(IObjectReference _obj, UInt64 meshH, Int32 v0, out Int32[] compVs)
        {
            compVs = Array.Empty<Int32>();
            return eStatus.Error;
        }
        public static eStatus enumMeshComponents(IObjectReference _obj, UInt64 meshH, Int32[] segmVs, out Int32[] newVs)
        {
            newVs = Array.Empty<Int32>();
            return eStatus.Error;
        }
        public static eStatus splitMesh(IObjectReference _obj, UInt64 srcMesh, Int32[] segm1Vs, UInt64 destMesh1H, UInt64 destMesh2H) => eStatus.Error;
        public static eStatus joinMeshes(IObjectReference _obj, UInt64 srcMesh1H, UInt64 srcMesh2H, UInt64 destMeshH) => eStatus.Error;
        public static eStatus deleteMeshSegment(IObjectReference _obj, UInt64 meshH, Int32[] segmVs) => eStatus.Error;
        public static eStatus deleteMeshSegment(IObjectReference _obj, UInt64 meshH, Int32[] segmVs, out Int32[] new2OldVs)
        {
            new2OldVs = Array.Empty<Int32>();
            return eStatus.Error;
        }
        public static eStatus flipMeshComponent(IObjectReference _obj, UInt64 meshH, Int32 v0) => eStatus.Error;
        public static eStatus getMeshBoundaries(IObjectReference _obj, UInt64 meshH, float diam, out Int32[] bdrs, out Int32[] bdrSizes)
        {
            bdrs = Array.Empty<Int32>();
            bdrSizes = Array.Empty<Int32>();
            return eStatus.Error;
        }
        public static eStatus buildMeshBridgePath(IObjectReference _obj, UInt64 meshH, Int32 v0, Int32 v1, out float[] pl, UInt32 method)
        {
            pl = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus checkMeshBridge(IObjectReference _obj, UInt64 meshH, Int32 v0, Int32 v1, Int32[] bdr0, Int32[] bdr1, out UInt32 checkRes)
        {
            checkRes = default;
            return eStatus.Error;
        }
        public static eStatus addMeshBridge(IObjectReference _obj, UInt64 meshH, Int32 v0, Int32 v1, UInt32 method) => eStatus.Error;
        public static eStatus fillMeshHole(IObjectReference _obj, UInt64 meshH, Int32 v0, UInt32 method) => eStatus.Error;
        public static eStatus fillMeshHole(IObjectReference _obj, UInt64 meshH, Int32 v0, Int32 v1, UInt32 method) => eStatus.Error;
        public static eStatus fillMeshHoles(IObjectReference _obj, UInt64 meshH, float maxHoleSize, bool hasBdr, Int32[] vs) => eStatus.Error;
        public static eStatus compareMeshes(IObjectReference _obj, UInt64 meshH, UInt64 refMeshH, float r, Int32 compareMode, Int32 resultMode, out float[] vDists)
        {
            vDists = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus compareMeshesFast(IObjectReference _obj, UInt64 meshH, UInt64 refMeshH, float r, out double[] vDists)
        {
            vDists = Array.Empty<double>();
            return eStatus.Error;
        }
        public static eStatus areMeshesWithIdenticalSurface(IObjectReference _obj, UInt64 refMeshH, UInt64 meshH, out bool res)
        {
            res = default;
            return eStatus.Error;
        }
        public static eStatus suggestFrontalJawView(IObjectReference _obj, UInt64 meshH, UInt32 scanType, out float[] forward, out float[] right, out float[] up)
        {
            forward = Array.Empty<float>();
            right = Array.Empty<float>();
            up = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus secureDentureUnion(IObjectReference _obj, UInt64[] meshHs, UInt64 outMeshH) => eStatus.Error;
        public static eStatus millMesh(IObjectReference _obj, UInt64 meshH, float diameter) => eStatus.Error;
        public static eStatus suggestInsertDirection(IObjectReference _obj, UInt64 meshH, Int32[] milledVs, out float[] insDir)
        {
            insDir = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus suggestCustomTrayOutflowChannels(IObjectReference _obj, UInt64 trayMeshH, Int32[] topVs, Int32[] btmVs, float r, out float[] topPs, out float[] btmPs)
        {
            topPs = Array.Empty<float>();
            btmPs = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus pierceCustomTrayOutflowChannels(IObjectReference _obj, UInt64 trayMeshH, float[] topPs, float[] btmPs, float rTop, float rBtm) => eStatus.Error;
        public static eStatus mergeTrayhandleAndBase(IObjectReference _obj, UInt64 handleMeshH, UInt64 baseMeshH, UInt64 dbPlH, UInt64 trayMeshH) => eStatus.Error;
        public static eStatus identifyUndercuts(IObjectReference _obj, UInt64 jawMeshH, float[] insertDir, float angle, float retention, out float[] vDists)
        {
            vDists = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus removeUndercuts(IObjectReference _obj, UInt64 jawMeshH, float[] insertDir, float angle, float retention) => eStatus.Error;
        public static eStatus removeMillingUndercutsFromBaseBottom(IObjectReference _obj, UInt64 baseMeshH, float[] millingDir, float millingAngle) => eStatus.Error;
        public static eStatus requestTeethmaster(IObjectReference _obj, UInt32 idx, float[] lgumPls, Int32[] lgumPlCounts, float[] ugumPls, Int32[] ugumPlCounts, float[] lteethPl, float[] uteethPl) => eStatus.Error;
        public static eStatus computeTeetmasterFit(IObjectReference _obj, UInt32 lidx, UInt32 uidx, float[] tfTM, float[] tfLJ, float maxTranslation, bool isShortFlow, Int32 corrAreaMethod, Int32 unimaxilInfo, out float score, out eTeethmasterFitInfo suitability, out UInt64[] colliderHs)
        {
            score = default;
            suitability = default;
            colliderHs = Array.Empty<UInt64>();
            return eStatus.Error;
        }
        public static eStatus computeTeethmasterBestFit(IObjectReference _obj, UInt32 lidx, UInt32 uidx, float[] tfLJ, float[] maxTranslation, float step, bool isShortFlow, Int32 corrAreaMethod, Int32 unimaxilInfo, out float[] bestTf, out float score)
        {
            bestTf = Array.Empty<float>();
            score = default;
            return eStatus.Error;
        }
        public static eStatus releaseTeethmaster(IObjectReference _obj, UInt32 idx) => eStatus.Error;
        public static eStatus createBase(IObjectReference _obj, bool upper, float thickness) => eStatus.Error;
        public static eStatus createGingiva(IObjectReference _obj, UInt64 teethMeshH, UInt64[] gPlHs, UInt64 gingMeshH) => eStatus.Error;
        public static eStatus createGingiva(IObjectReference _obj, UInt64 teethMeshH, float[] gingLines, Int32[] gingLineCounts, UInt64 gingMeshH) => eStatus.Error;
        public static eStatus createGingiva(IObjectReference _obj, UInt64 teethMeshH, UInt64 loadMeshH, float coverOfs, UInt64 gingMeshH, out float[] gingPls, out Int32[] gingLineCounts)
        {
            gingPls = Array.Empty<float>();
            gingLineCounts = Array.Empty<Int32>();
            return eStatus.Error;
        }
        public static eStatus createBridgedTeeth4Milling(IObjectReference _obj, UInt64 teethMeshH, UInt64 gingBaseMeshH, UInt64 jawMeshH, float millingD, float maxPocketDepth, float jawOfs, UInt64 brTeethMeshH, UInt64 pocketMeshH) => eStatus.Error;
        public static eStatus createBridgedTeeth4Printing(IObjectReference _obj, UInt64 teethMeshH, UInt64 gingBaseMeshH, UInt64 jawMeshH, UInt64 brTeethMeshH, UInt64 pocketMeshH) => eStatus.Error;
        public static eStatus removeTeethCollisions(IObjectReference _obj, UInt64 antagMeshH, UInt64 teethMeshH, float[] tfTeeth) => eStatus.Error;
        public static eStatus removeTeethCollisions(IObjectReference _obj, UInt64 antagMeshH, UInt64 teethMeshH, UInt64 gingivaMeshH, out Int32[] editedVs)
        {
            editedVs = Array.Empty<Int32>();
            return eStatus.Error;
        }
        public static eStatus removeTeethCollisions(IObjectReference _obj, global::Core3D_WinRT.GridBuffer antagVol, UInt64 teethMeshH, UInt64 gingivaMeshH, out Int32[] editedVs)
        {
            editedVs = Array.Empty<Int32>();
            return eStatus.Error;
        }
        public static eStatus cutTeethCover(IObjectReference _obj, UInt64 coverMeshH, UInt64 teethMeshH, Int32[] editedTeethVs, float margin, float angle) => eStatus.Error;
        public static eStatus createTeethCover(IObjectReference _obj, UInt64 teethMeshH, UInt64 gloadMeshH, float ofs, UInt64 coverMeshH) => eStatus.Error;
        public static eStatus computeMarginLine(IObjectReference _obj, UInt64 teethMeshH, float ofs, out float[] marginLine)
        {
            marginLine = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus createCustomTrayBase(IObjectReference _obj, UInt64 dbPlH, float ofs, float thickn, UInt64[] stRegionPlHs, UInt64 baseMeshH, UInt64 baseDbPlH, out Int32[] outflVs)
        {
            outflVs = Array.Empty<Int32>();
            return eStatus.Error;
        }
        public static eStatus mergeGumWithBase(IObjectReference _obj, UInt64 gumMeshH, UInt64 baseMeshH, UInt64 jawMeshH, UInt64 dbPlH, UInt64 alvPlH, UInt64 gumNBaseMeshH) => eStatus.Error;
        public static eStatus createToothPockets(IObjectReference _obj, UInt64 gumMeshH, UInt64[] toothMeshHs, float ofs, out float[] pocketPls, out Int32[] pocketSizes)
        {
            pocketPls = Array.Empty<float>();
            pocketSizes = Array.Empty<Int32>();
            return eStatus.Error;
        }
        public static eStatus computeGingivaDeformationVertices(IObjectReference _obj, UInt64 gingH, float[] gingPls, Int32[] gingPlCounts, float roiR, out Int32[] ctrlVs, out Int32[] ctrlVsCounts, out Int32[] roiVs)
        {
            ctrlVs = Array.Empty<Int32>();
            ctrlVsCounts = Array.Empty<Int32>();
            roiVs = Array.Empty<Int32>();
            return eStatus.Error;
        }
        public static eStatus reliefAreasAndPPSealDesign(IObjectReference _obj, UInt64[] areaPlHs, float[] reliefHeights, out float[] perVertexDists)
        {
            perVertexDists = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus reliefAreas(IObjectReference _obj, UInt64[] areaPlHs, float[] reliefHeighs, float[] reliefDir, UInt64 destMeshH, out float[] perVertexDists)
        {
            perVertexDists = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus copyPalateFromJaw(IObjectReference _obj, UInt64 gBaseMeshH, UInt64 palatePlH, UInt64 jawOMeshH, UInt64 uDBPlH) => eStatus.Error;
        public static eStatus previewToothSegmentation(IObjectReference _obj, UInt64 jawMeshH, float[] p, out UInt32[] vColors)
        {
            vColors = Array.Empty<UInt32>();
            return eStatus.Error;
        }
        public static eStatus segmentTeethline(IObjectReference _obj, UInt64 jawMeshH, float[] toothCtrs, out UInt32[] colorPerTooth, out UInt32[] vColors)
        {
            colorPerTooth = Array.Empty<UInt32>();
            vColors = Array.Empty<UInt32>();
            return eStatus.Error;
        }
        public static eStatus createGingivaTemplate(IObjectReference _obj, UInt64 teethMeshH, UInt64 baseMesh0H, UInt64 baseMesh1H, out byte[] tmplAsPNG, out Int32 width, out Int32 height, out float amplitude)
        {
            tmplAsPNG = Array.Empty<byte>();
            width = default;
            height = default;
            amplitude = default;
            return eStatus.Error;
        }
        public static eStatus applyGingivaTemplate(IObjectReference _obj, UInt64 teethMeshH, byte[] tmplAsPNG, float amplitude, UInt64 baseMeshH) => eStatus.Error;
        public static eStatus shrinkMeshSegmentForPrinting(IObjectReference _obj, UInt64 meshH, Int32[] vs, float[] printDir, float xyScale, float xyAbsOfs) => eStatus.Error;
        public static eStatus addSlimMeshBottom(IObjectReference _obj, UInt64 meshH, float thickn, Int32 bdrV0) => eStatus.Error;
        public static eStatus addBlockMeshBottom(IObjectReference _obj, UInt64 meshH, float[] upDir, float height, Int32 bdrV0) => eStatus.Error;
        public static eStatus createHoneyCombPatternInstance(IObjectReference _obj, float holeDiam, float infillThickn, float infillDepth, float perfDiam, float perfInterv, float zMargin, bool preview, UInt64 instMeshH) => eStatus.Error;
        public static eStatus computeInternalPrintStructureLayout(IObjectReference _obj, UInt64 meshH, Int32[] vs, UInt64 instMeshH, float[] shift, out float[] layout, out float[] tf)
        {
            layout = Array.Empty<float>();
            tf = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus insertInternalPrintStructure(IObjectReference _obj, UInt64 meshH, Int32[] vs, UInt64 instMeshH, float wallThickn, float[] shift) => eStatus.Error;
        public static eStatus requestSupportStructure(IObjectReference _obj, UInt64 meshH, global::Core3D_WinRT.GridBuffer vol) => eStatus.Error;
        public static eStatus setSupportStructureSceneComponents(IObjectReference _obj, UInt64 meshH, UInt32[] vLabels) => eStatus.Error;
        public static eStatus setSupportStructureBuildParameters(IObjectReference _obj, UInt64 meshH, UInt32 preset, float diam, float tipLength, float penDepth, float angle, UInt32 maxWeight, float vertXBarDist, float xbarConnectR, bool avoidMesh) => eStatus.Error;
        public static eStatus initSupportStructureBuild(IObjectReference _obj, UInt64 meshH) => eStatus.Error;
        public static eStatus computeSupportPoints(IObjectReference _obj, UInt64 meshH, Int32[] selVs, Int32[] avoidVs, UInt32 type, float dist, float maxAngle, out float[] sPs)
        {
            sPs = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus addSupportPoint(IObjectReference _obj, UInt64 meshH, float[] p, UInt32 preset, out UInt32 idx)
        {
            idx = default;
            return eStatus.Error;
        }
        public static eStatus removeSupportPoint(IObjectReference _obj, UInt64 meshH, UInt32 idx) => eStatus.Error;
        public static eStatus selectSupportPoints(IObjectReference _obj, UInt64 meshH, Int32[] vs, out UInt32[] sIdc, out float[] sPs)
        {
            sIdc = Array.Empty<UInt32>();
            sPs = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus matchPointsToMeshSegment(IObjectReference _obj, UInt64 meshH, Int32[] vs, float[] inputPs, out float[] outputPs)
        {
            outputPs = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus buildSupportStructure(IObjectReference _obj, UInt64 meshH, out float[] vs, out UInt32[] vIdc, out UInt32[] vPrs, out UInt32[] es, out byte[] eTypes, out UInt32[] eIdc)
        {
            vs = Array.Empty<float>();
            vIdc = Array.Empty<UInt32>();
            vPrs = Array.Empty<UInt32>();
            es = Array.Empty<UInt32>();
            eTypes = Array.Empty<byte>();
            eIdc = Array.Empty<UInt32>();
            return eStatus.Error;
        }
        public static eStatus cleanSupportStructure(IObjectReference _obj, UInt64 meshH) => eStatus.Error;
        public static eStatus releaseSupportStructure(IObjectReference _obj, UInt64 meshH) => eStatus.Error;
        public static eStatus applyZCompensation(IObjectReference _obj, UInt64 meshH, float compUp, float compDown) => eStatus.Error;
        public static eStatus suggestPrintOrientation(IObjectReference _obj, UInt64 meshH, string type, Int32[] vsInPrepl, float[] insDir, out float[] tf)
        {
            tf = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus fitDenturesToPlatform(IObjectReference _obj, UInt64[] dentureHs, float[] aoTfs, float[] hs, float w, float h, out float[] resTfs)
        {
            resTfs = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus detectOverhangsAndAirBubbleTraps(IObjectReference _obj, UInt64 meshH, float[] upDir, float[] connPs, float chR, out byte[] vFlags)
        {
            vFlags = Array.Empty<byte>();
            return eStatus.Error;
        }
        public static eStatus suggestItemConnectorPoint(IObjectReference _obj, UInt64 meshH, Int32[] vsInPrepl, string type, float connR, out float[] suitVals, out float[] connP)
        {
            suitVals = Array.Empty<float>();
            connP = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus suggestConnectorChannelDir(IObjectReference _obj, UInt64 meshH, float[] connP, out float[] exitP)
        {
            exitP = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus suggestItemOrientation(IObjectReference _obj, UInt64 meshH, string type, Int32[] vsInPrepl, float[] connPs, float[] chDir, float maxHeight, float minChLength, out float[] tf)
        {
            tf = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus suggestPlungerLayout(IObjectReference _obj, UInt64[] meshHs, float[] otfs, float[] chDirs, float chR, float maxHeight, float plunR, UInt32 numPlun, out float[] tfs)
        {
            tfs = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus suggestMultiPlungerLayout(IObjectReference _obj, UInt64[] itemsPerPlun, float[] layoutsPerPlun, Int32[] sscheme, float plunR, float muffleR, out float[] mulPlunLayout)
        {
            mulPlunLayout = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus estimatePreparationLine(IObjectReference _obj, UInt64 meshH, UInt64 prepPlH) => eStatus.Error;
        public static eStatus drawConnectorChannel(IObjectReference _obj, UInt64 meshH, Int32[] vsInPrepl, float[] connP0, float[] connP1, float r, float taperAngle, bool dipIntoPlun, UInt64 destMeshH) => eStatus.Error;
        public static eStatus preparePrintItemMesh(IObjectReference _obj, UInt64 meshH, out bool meshWasModified)
        {
            meshWasModified = default;
            return eStatus.Error;
        }
        public static eStatus mergeT4ASetup(IObjectReference _obj, UInt64[] plungerHs, UInt64 baseH, float[] plungerCtrs, UInt64 setupH) => eStatus.Error;
        public static eStatus registerAbutment(IObjectReference _obj, byte code, float diam, int systemType, out UInt32 h)
        {
            h = default;
            return eStatus.Error;
        }
        public static eStatus detectAbutment(IObjectReference _obj, UInt64 jawMeshH, float[] p, float[] viewDir, out UInt32[] colors, out UInt32[] lhRankedAbutmHs)
        {
            colors = Array.Empty<UInt32>();
            lhRankedAbutmHs = Array.Empty<UInt32>();
            return eStatus.Error;
        }
        public static eStatus getAbutmentLikelihood(IObjectReference _obj, UInt32 abutmH, out float lhSystem, out float lhRadius, out float lhCode)
        {
            lhSystem = default;
            lhRadius = default;
            lhCode = default;
            return eStatus.Error;
        }
        public static eStatus getAbutmentBestFitPose(IObjectReference _obj, UInt32 abutmH, UInt64 abutmRefMeshH, out float[] tf)
        {
            tf = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus evaluateAbutmentFit(IObjectReference _obj, UInt64 abutmRefMeshH, float[] tf, out float[] perVertexErrors)
        {
            perVertexErrors = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus cutOutAbutment(IObjectReference _obj, UInt64 abutmRefMeshH, float[] pose, float distToGum) => eStatus.Error;
        public static eStatus abutmentCodeLetterPlacement(IObjectReference _obj, float[] p0, float[] dir, float maxDist, out float[] pInner, out float[] pOuter)
        {
            pInner = Array.Empty<float>();
            pOuter = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus showSolbenor(IObjectReference _obj, float minDist, float maxDist, float step, float maxAngle, UInt32[] meshHs, float[] tfs, Int32 unimaxilInfo) => eStatus.Error;
        public static eStatus teethmasterFit(IObjectReference _obj, float lMaxTranslation, float uMaxTranslation, float lMaxAngle, float uMaxAngle, float jawMaxAngle, float maxTranslation, float maxRotation, float eps, out TeethmasterFitResult result)
        {
            // Unlike the other struct outs, colliders is set to an empty array rather than left
            // null. info keeps its enum's zero value and score stays 0.
            result = new TeethmasterFitResult { colliders = Array.Empty<UInt64>() };
            return eStatus.Error;
        }
        public static eStatus teethmasterFitResult(IObjectReference _obj, UInt32 idx, UInt64[] meshHs, float maxAngle, float rx, float ry, float rz, out UInt32[] obstructions)
        {
            obstructions = Array.Empty<UInt32>();
            return eStatus.Error;
        }
        public static eStatus processTeeth(IObjectReference _obj, UInt64 upperMeshH, UInt64 lowerMeshH, UInt32 firstStep, UInt32[] scores, out float score, out float[] tf)
        {
            score = default;
            tf = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus estimateWrappingDiameter(IObjectReference _obj, UInt64 srcMeshH, UInt64 dstMeshH, float[] tf, out UInt32 srcDiam, out UInt32 dstDiam)
        {
            srcDiam = default;
            dstDiam = default;
            return eStatus.Error;
        }
        public static eStatus buildMeshNormals(IObjectReference _obj, UInt64 meshH, Int32 mode, bool outward) => eStatus.Error;
        public static eStatus icpRegistration(IObjectReference _obj, UInt64 srcMeshH, UInt64 dstMeshH, float[] tf, out float[] resTf, Int32 maxIterations, UInt32 srcSamples, UInt32 dstSamples, Int32 mode, bool scaling)
        {
            resTf = Array.Empty<float>();
            return eStatus.Error;
        }
        public static eStatus createBaseEx(IObjectReference _obj, UInt64 srcMeshH, UInt64 srcDbPlH, UInt64[] stopAreaHs, float offset, float thickness, UInt64 dstMeshH, UInt64 dstDbPlH, float[] totalTf, out Request request, out Int32 requestID)
        {
            // request is null, although the Request class starts both of its arrays empty. A
            // caller therefore gets null here, not an empty Request, and requestID is 0.
            request = null;
            requestID = default;
            return eStatus.Error;
        }
    }
}
