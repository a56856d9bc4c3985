/*
 * Declares the Windows Runtime projection of the Core3D_WinRT component: one interface of
 * handle-based geometry functions plus the interfaces of the data records those functions
 * exchange. Callers pass numeric handles, flat float and int arrays, and raw byte buffers instead
 * of object references. Each interface carries a GUID and points through WindowsRuntimeHelperType
 * to its ABI helper type, which performs the actual marshalling across the boundary. Several
 * functions only make sense in sequence: one call hands out an index or id that later calls take
 * back, and a matching release or end call closes the sequence. Most functions report success
 * through an eStatus value and return their real results as out parameters.
 */
using Windows.Foundation;

namespace Core3D_WinRT
{
    /// <summary>
    /// Functions that take no instance. Objects are named by numeric handles (ulong in most places,
    /// uint in a few), so the state behind them lives with the implementation, not in managed
    /// objects. Results that are new objects are often written into a handle the caller passes in,
    /// such as bdrPlH or outMeshH, rather than returned.
    /// </summary>
    [WinRT.WindowsRuntimeType("Core3D_WinRT")]
    [System.Runtime.InteropServices.Guid("B3ADAD4F-AC2A-519C-8245-031C34B1EDD0")]
    [WinRT.WindowsRuntimeHelperType(typeof(ABI.Core3D_WinRT.IAPIStatics))]
    internal interface IAPIStatics
    {
        /// <summary>
        /// Takes raw pixel bytes plus width and height and returns the PNG-encoded bytes in output;
        /// the dimensions travel separately because a bare byte array carries no shape.
        /// </summary>
        eStatus encodeAsPNG(byte[] input, uint w, uint h, out byte[] output);
        eStatus init();
        /// <summary>
        /// saveState returns all state as bytes, while saveStateChanges returns only changes; both
        /// flags decide whether tracking is reset after the call. reconstructState consumes such a
        /// byte array.
        /// </summary>
        eStatus saveState(out byte[] output, bool cleanAfterwards);
        eStatus saveStateChanges(out byte[] output, bool cleanAfterwards);
        eStatus reconstructState(byte[] input, bool cleanReconstructedObjects);
        /// <summary>
        /// Maps a uint handle to the ulong handle form the other functions use.
        /// </summary>
        eStatus migrateDentalObject(uint oldH, out ulong newH);
        /// <summary>
        /// getThreadId yields the ulong that tryGetProgress and tryStopProcess accept; none of the
        /// three returns an eStatus, so a failure cannot show up as a status code.
        /// </summary>
        ulong getThreadId();
        float tryGetProgress(ulong threadId);
        void tryStopProcess(ulong threadId);
        eStatus updateFunctionalLinks();
        /// <summary>
        /// The ulong returned by beginTrackChangedObjects is the value endTrackChangedObjects
        /// takes, and it returns the handles of objects changed in between.
        /// </summary>
        ulong beginTrackChangedObjects();
        ulong[] endTrackChangedObjects(ulong threadID);
        eStatus getDependentLinkedObjects(ulong srcOH, out ulong[] dependentOHs);
        eStatus getLog(out string output);
        /// <summary>
        /// Produces a fresh handle from flags; functions that write into a caller-supplied handle
        /// need one to exist first.
        /// </summary>
        eStatus createCustomHandle(ulong flags, out ulong createdOH);
        eStatus suggest(ulong oh, bool isFunctionalImpression, int correctionAreaMethod, int unimaxilInfo);
        /// <summary>
        /// getCount and getGroup return their values directly instead of an eStatus, so no status
        /// is available for an invalid handle.
        /// </summary>
        uint getCount(ulong oh);
        ulong[] getGroup(ulong oh);
        eStatus transform(ulong oh, float[] tf);
        eStatus destroy(ulong oh);
        eStatus setDoSave(ulong oh, bool doSave);
        eStatus copy(ulong srcOH, ulong destOH);
        /// <summary>
        /// save serialises one object to bytes; restore takes only the bytes, so the target object
        /// is identified from the data itself, not from a handle argument.
        /// </summary>
        eStatus save(ulong oh, out byte[] outData);
        eStatus restore(byte[] inData);
        eStatus getTotalTransform(ulong oh, out float[] tf);
        eStatus computeBoundingBox(ulong oh, out float[] bbMin, out float[] bbMax);
        /// <summary>
        /// pushBackup returns a uint index, the same type that restoreBackup and
        /// destroyBackupsAfter take for the same handle.
        /// </summary>
        eStatus pushBackup(ulong oh, out uint buIndex);
        eStatus restoreBackup(ulong oh, uint buIndex);
        eStatus destroyBackupsAfter(ulong oh, uint buIndex);
        /// <summary>
        /// With cleanAfterwards set, the query also resets the changed state; markObjectAsUpdated
        /// is the separate call for setting a state without querying it.
        /// </summary>
        bool hasObjectChanged(ulong oh, bool cleanAfterwards);
        void markObjectAsUpdated(ulong oh);
        eStatus computeHash(ulong oh, out ulong hash);
        /// <summary>
        /// Points are exchanged as float arrays keyed by a point handle; searchPoints returns the
        /// handles of points found around q within r.
        /// </summary>
        eStatus setPoint(ulong pH, float[] p);
        eStatus getPoint(ulong pH, out float[] p);
        eStatus searchPoints(float[] q, float r, out ulong[] pHs);
        /// <summary>
        /// Both inputs are flat float point clouds, and the resulting transform comes back as a
        /// float array like every other tf in this API.
        /// </summary>
        eStatus alignPairedPoints(float[] refPc, float[] movPc, out float[] tf);
        /// <summary>
        /// The Overload attribute gives each same-named variant its own metadata name (setPolyline,
        /// setPolyline2, setPolyline3), while C# still picks by parameter list; carrMeshH ties the
        /// polyline to a carrier mesh, and the third variant has none.
        /// </summary>
        [Windows.Foundation.Metadata.Overload("setPolyline")]eStatus setPolyline(ulong plH, ulong carrMeshH, float[] pl);
        [Windows.Foundation.Metadata.Overload("setPolyline2")]eStatus setPolyline(ulong plH, ulong carrMeshH, float simplErr, float[] pl);
        eStatus isOnMesh(float[] ps, ulong meshH, float minProp, float maxDist, out bool res);
        [Windows.Foundation.Metadata.Overload("setPolyline3")]eStatus setPolyline(ulong plH, float[] pl);
        /// <summary>
        /// drawPolyline takes 2D screen points plus a world transform and writes the result into
        /// the polyline handle plH the caller supplies; redrawPolyline modifies an existing
        /// polyline the same way.
        /// </summary>
        eStatus drawPolyline(float[] pl2D, float[] worldTf, ulong meshH, float simplifErr, ulong plH);
        eStatus redrawPolyline(float[] pl2D, float[] worldTf, float maxD, float simplifErr, ulong modifiedPlH);
        eStatus refinePolyline(ulong plH, float tgtSegmL);
        /// <summary>
        /// addPolylinePoint returns a handle for the new point, whereas addPolylinePointI returns
        /// its uint position and uses append to choose where it goes.
        /// </summary>
        eStatus addPolylinePoint(ulong plH, float[] p, out ulong plpH);
        eStatus addPolylinePointI(ulong plH, float[] p, bool append, out uint idx);
        eStatus removePolylinePoint(ulong plH, float[] p);
        eStatus movePolylinePoint(ulong plH, float[] fromP, float[] toP);
        eStatus getPolyline(ulong plH, out float[] pl);
        /// <summary>
        /// The second variant limits the refined output to the range between startIdx and endIdx;
        /// the first returns the whole polyline.
        /// </summary>
        [Windows.Foundation.Metadata.Overload("getRefinedPolyline")]eStatus getRefinedPolyline(ulong plH, out float[] pl);
        [Windows.Foundation.Metadata.Overload("getRefinedPolyline2")]eStatus getRefinedPolyline(ulong plH, uint startIdx, uint endIdx, out float[] pl);
        /// <summary>
        /// Yields the point handles, one of which getSimplifiedPolylineSegment takes as startPlPH.
        /// </summary>
        eStatus getPolylinePointHandles(ulong plH, out ulong[] pHs);
        eStatus getSimplifiedPolylineSegment(ulong plH, ulong startPlPH, out float[] pl, float simplifErr);
        eStatus getSimplifiedRefinedPolyline(ulong plH, out float[] pl, float simplErr);
        eStatus getEquidistPolyline(ulong plH, float d, float[] prjDir, out float[] pl);
        eStatus computePolylineSelfIntersection(ulong plH, out bool selfIntersection);
        eStatus alignPolylineToMesh(ulong plH, ulong meshH, float simplifErr);
        /// <summary>
        /// The int v0 it returns has the type of the seed vertex that segmentMeshRegion, cutMesh
        /// and segmentMeshComponent accept.
        /// </summary>
        eStatus suggestVertexInside(ulong outlinePlH, int[] selVs, out int v0);
        eStatus arePolylinesIntersecting(ulong plH0, ulong plH1, float margin, out bool res);
        eStatus suggestGingivaLine(ulong toothMeshH, float[] upDir, float simplErr, ulong gingivaPlH);
        eStatus setPlane(ulong planeH, float[] plane);
        eStatus getPlane(ulong planeH, out float[] plane);
        /// <summary>
        /// A mesh can be loaded from STL file bytes or from separate vertex and face arrays;
        /// segmentMeshRegion and later groups carry DefaultOverload, which marks the variant a
        /// projection that cannot tell the overloads apart exposes.
        /// </summary>
        [Windows.Foundation.Metadata.Overload("setMesh")]eStatus setMesh(ulong meshH, byte[] inputSTL);
        [Windows.Foundation.Metadata.Overload("setMesh2")]eStatus setMesh(ulong meshH, float[] vertices, int[] faces);
        /// <summary>
        /// Textured meshes travel as TexMeshData records, so setTexMesh and getTexMesh are a
        /// matched pair.
        /// </summary>
        eStatus setTexMesh(ulong meshH, TexMeshData mesh);
        /// <summary>
        /// Works purely on arrays, with no handle, so it can be applied before data is ever set
        /// into a mesh.
        /// </summary>
        eStatus resolveNonManifoldEdges(float[] inVs, int[] inFs, out float[] outVs, out int[] outFs);
        eStatus getMesh(ulong meshH, out MeshData mesh);
        eStatus getTexMesh(ulong meshH, out TexMeshData mesh);
        eStatus cleanMesh(ulong meshH);
        eStatus estimateTopViewDirection(ulong meshH, out float[] topDir);
        eStatus computeMedianNormal(ulong meshH, out float[] n);
        eStatus getClosestMeshPoint(ulong meshH, float[] dir, out float[] p);
        /// <summary>
        /// Vertex sets are int arrays of vertex indices; the variants seed the region from a
        /// polyline plus a vertex, a polyline plus a normal, or a point plus an angle limit.
        /// </summary>
        [Windows.Foundation.Metadata.DefaultOverload][Windows.Foundation.Metadata.Overload("segmentMeshRegion")]eStatus segmentMeshRegion(ulong regionPlH, int v0, out int[] segmVs);
        [Windows.Foundation.Metadata.Overload("segmentMeshRegion2")]eStatus segmentMeshRegion(ulong regionPlH, float[] refNormal, out int[] segmVs);
        [Windows.Foundation.Metadata.Overload("segmentMeshRegion3")]eStatus segmentMeshRegion(ulong meshH, float[] p0, float maxAngle, out int[] segmVs);
        eStatus segmentMeshRegions(ulong[] regionPlHs, out int[] segmVs);
        eStatus segmentMeshBottom(ulong meshH, float[] upDir, float maxHeight, float maxAngleToNormal, float closeR, out int[] segmVs);
        /// <summary>
        /// Returns components as a pair: indices plus sizes. removeMeshSegmentsOverlaps takes and
        /// returns the same int-array pair, so one output can feed the other.
        /// </summary>
        eStatus clusterMeshSegmentComponents(ulong meshH, int[] segmVs, out int[] compVs, out int[] compSizes);
        eStatus removeMeshSegmentsOverlaps(ulong meshH, int[] inSegms, int[] inSegmSizes, out int[] outSegms, out int[] outSegmSizes);
        eStatus dilateMeshSegment(ulong meshH, int[] inSegmVs, float radius, out int[] outSegmVs);
        eStatus erodeMeshSegment(ulong meshH, int[] inSegmVs, float radius, bool withMeshBdr, out int[] outSegmVs);
        eStatus computeMeshSegmentOutline(ulong meshH, int[] segmVs, float simplErr, ulong outlPlH);
        eStatus invertMeshSegment(ulong meshH, int[] inSegmVs, out int[] outSegmVs);
        /// <summary>
        /// toVertexPoints and toVertexIndices convert in opposite directions between index sets and
        /// point coordinates; maxD bounds how far a point may be from the vertex it is matched to.
        /// </summary>
        eStatus toVertexPoints(ulong meshH, int[] vs, out float[] pc);
        eStatus toVertexIndices(ulong meshH, float[] pc, float maxD, out int[] vs);
        eStatus computeMeshBoundary(ulong meshH, float simplErr, ulong bdrPlH);
        eStatus extractMeshPatch(ulong meshH, int[] vs, bool fullIncidenceFaces, ulong patchMeshH);
        eStatus computeMeshOutline(ulong meshH, float[] dir, ulong outlPlH, float simplErr);
        /// <summary>
        /// Splits one input mesh into two caller-supplied output handles, with v0 as the index of a
        /// vertex on the mesh.
        /// </summary>
        eStatus cutMesh(ulong inMeshH, ulong cutPlH, int v0, ulong outMesh0H, ulong outMesh1H);
        eStatus removeSolidMeshBottom(ulong meshH);
        eStatus alignMeshes(ulong refMeshH, ulong movMeshH, float range, out float[] tf);
        eStatus autoAlignMeshes(ulong refMeshH, ulong movMeshH, uint maxTime, out float[] tf);
        eStatus doMeshesIntersect(ulong mesh1H, ulong mesh2H, out bool res);
        /// <summary>
        /// requestCollidableMesh prepares a mesh for collision queries, either from cell size and
        /// radius or from a GridBuffer volume; collideMeshes queries it and releaseCollidableMesh
        /// ends the preparation for that handle.
        /// </summary>
        [Windows.Foundation.Metadata.Overload("requestCollidableMesh")]eStatus requestCollidableMesh(ulong meshH, float cellSize, float collR);
        [Windows.Foundation.Metadata.Overload("requestCollidableMesh2")]eStatus requestCollidableMesh(ulong meshH, GridBuffer vol, bool fullAcc, float ofs);
        /// <summary>
        /// The boolean variant only answers whether the meshes collide, while the second also
        /// returns colliding vertex indices and signed distances for each mesh.
        /// </summary>
        [Windows.Foundation.Metadata.DefaultOverload][Windows.Foundation.Metadata.Overload("collideMeshes")]eStatus collideMeshes(ulong fixMeshH, ulong movMeshH, float[] movTf, out bool areColliding);
        [Windows.Foundation.Metadata.Overload("collideMeshes2")]eStatus collideMeshes(ulong fixMeshH, ulong movMeshH, float[] movTf, out int[] fixCollVs, out int[] movCollVs, out float[] fixSignDists, out float[] movSignDists);
        eStatus releaseCollidableMesh(ulong meshH);
        eStatus addMeshes(ulong inMesh1H, ulong inMesh2H, ulong outMeshH);
        [Windows.Foundation.Metadata.Overload("projectOnMesh")]eStatus projectOnMesh(ulong meshH, float[] p0, float[] dir, out float resDist, out float[] resP);
        [Windows.Foundation.Metadata.Overload("projectOnMesh2")]eStatus projectOnMesh(ulong meshH, float[] p0, float[] dir, float radius, out float resDist, out float[] resP);
        eStatus projectDiscOnMesh(ulong meshH, float[] p0, float[] dir, float radius, out float[] resP, out float[] resN);
        eStatus searchNearestVertex(ulong meshH, float[] q, out int v);
        /// <summary>
        /// The target is given either as an absolute vertex count (uint) or as a ratio (float); the
        /// third variant restricts the operation to the vertex set vs.
        /// </summary>
        [Windows.Foundation.Metadata.DefaultOverload][Windows.Foundation.Metadata.Overload("thinoutMesh")]eStatus thinoutMesh(ulong meshH, uint tgtNumVs);
        [Windows.Foundation.Metadata.Overload("thinoutMesh2")]eStatus thinoutMesh(ulong meshH, float ratio);
        [Windows.Foundation.Metadata.Overload("thinoutMesh3")]eStatus thinoutMesh(ulong meshH, float ratio, int[] vs);
        /// <summary>
        /// As with relaxMesh and smoothMesh below, the variant with an int[] vs confines the
        /// operation to those vertex indices.
        /// </summary>
        [Windows.Foundation.Metadata.Overload("limitCompressMesh")]eStatus limitCompressMesh(ulong meshH, float maxErr);
        [Windows.Foundation.Metadata.Overload("limitCompressMesh2")]eStatus limitCompressMesh(ulong meshH, float maxErr, int[] vs);
        [Windows.Foundation.Metadata.Overload("relaxMesh")]eStatus relaxMesh(ulong meshH, uint numIters);
        [Windows.Foundation.Metadata.Overload("relaxMesh2")]eStatus relaxMesh(ulong meshH, uint numIters, int[] vs);
        eStatus extrudeMesh(ulong meshH, float bending, float width, int[] vs, uint numSubdivs);
        eStatus getMeshCounts(ulong meshH, out uint nVertices, out uint nFaces);
        eStatus getCenterAlignTransform(ulong meshH, out float[] tf);
        eStatus reduceToLargestComponent(ulong meshH);
        eStatus orientNormalsOutward(ulong meshH);
        eStatus flipNormals(ulong meshH);
        eStatus getMeshGravityCenter(ulong meshH, out float[] ctr);
        eStatus detectMeshHoles(ulong meshH, out uint numHoles);
        /// <summary>
        /// The detect functions return flagged vertex indices together with a count n.
        /// </summary>
        eStatus detectMeshSelfIntersections(ulong meshH, out int[] vs, out uint n);
        eStatus detectSharpMeshEdges(ulong meshH, float angleT, out int[] vs, out uint n);
        eStatus detectHighMeshCurvatures(ulong meshH, float rT, out int[] vs, out uint n);
        /// <summary>
        /// Like removeMeshNonManifolds, this operates on raw face arrays without a handle.
        /// </summary>
        eStatus detectMeshNonManifolds(int[] fs, out int[] nonManifVs);
        eStatus removeMeshNonManifolds(float[] inVs, int[] inFs, out float[] outVs, out int[] outFs);
        eStatus computeMeshHistogram(ulong meshH, uint attribType, uint nBins, out float min, out float max, out uint[] hist);
        eStatus computeLocalMeshProperty(ulong meshH, uint propType, float r, out float[] vvals);
        eStatus repairMesh(ulong meshH, float maxHoleSize, bool bdrClosed);
        [Windows.Foundation.Metadata.Overload("smoothMesh")]eStatus smoothMesh(ulong meshH, float factor, int nIters, int r);
        [Windows.Foundation.Metadata.Overload("smoothMesh2")]eStatus smoothMesh(ulong meshH, float factor, int loops, int r, int[] vs);
        eStatus offsetMesh(ulong meshH, float ofs, uint method);
        eStatus meshBooleanOp(ulong mesh0H, ulong mesh1H, uint op, ulong outMeshH);
        eStatus meshUnion(ulong[] meshHs, bool oneOuterCompOnly, ulong outMeshH);
        eStatus meshIntersectionLines(ulong mesh0H, ulong mesh1H, out float[] pls, out int[] plCounts);
        eStatus drawCylinderMesh(float[] p0, float[] p1, float r, float maxELength, ulong outMeshH);
        /// <summary>
        /// create3DBrush returns a uint tool id; drawBrushMesh takes that id to generate a brush
        /// mesh with the given segment and ring counts.
        /// </summary>
        eStatus create3DBrush(float[] profile, out uint toolID);
        eStatus drawBrushMesh(uint toolIdx, uint numSegms, uint numRings, out MeshData brushMesh);
        /// <summary>
        /// requestEditableMesh yields the toolIdx that updateEditableMesh, editMesh,
        /// getMeshEditingResults and releaseEditableMesh take; collMeshHs lists meshes considered
        /// for collision during editing.
        /// </summary>
        eStatus requestEditableMesh(ulong meshH, uint typeIdx, ulong[] collMeshHs, float minThickn, out uint toolIdx);
        eStatus releaseEditableMesh(uint toolIdx);
        eStatus updateEditableMesh(uint toolIdx);
        /// <summary>
        /// Edits are given as parallel sequences of start points, directions and seed vertices,
        /// applied with one radius and one force.
        /// </summary>
        eStatus editMesh(uint toolIdx, float[] p0Sequ, float[] dirSequ, int[] v0Seq, float r, float force);
        eStatus getMeshEditingResults(uint toolIdx, out VertexData vData, out ulong[] collMeshHs, out int[] collVs);
        eStatus updateMesh(ulong meshH, int[] indices, float[] vertices);
        /// <summary>
        /// beginDeformMesh fixes control and region-of-interest vertices and returns defIdx; both
        /// deform calls take that index and return updated ROI vertex data, and endDeformMesh
        /// closes it.
        /// </summary>
        eStatus beginDeformMesh(ulong meshH, int[] ctrVs, int[] roiVs, out int defIdx);
        eStatus deformMeshWithMatrix(int defIdx, float[] tf, out VertexData roiVertexData);
        eStatus deformMesh(int defIdx, float[] tgtPs, out VertexData roiVertexData);
        eStatus endDeformMesh(int defIdx);
        /// <summary>
        /// The three remesh variants differ in parameters: sharpness and resolution, a target
        /// vertex count, or a count ratio limited to segmVs.
        /// </summary>
        [Windows.Foundation.Metadata.Overload("remesh")]eStatus remesh(ulong meshH, float sharpness, bool closedMesh, uint resolution);
        [Windows.Foundation.Metadata.DefaultOverload][Windows.Foundation.Metadata.Overload("remesh2")]eStatus remesh(ulong meshH, uint depthRes, bool isSolidBody, uint bdrRecMethod, uint tgtVCount);
        [Windows.Foundation.Metadata.Overload("remesh3")]eStatus remesh(ulong meshH, uint depthRes, uint bdrRecMethod, float vCountRatio, int[] segmVs);
        eStatus adjustMeshSegmentation(ulong segmBdrPlH, uint label, uint[] segmToCorrect, out uint[] segmCorrected);
        eStatus alignMeshVertices(ulong refMeshH, ulong movVsMeshH, int[] vs);
        /// <summary>
        /// The variants with new2OldVs also return a map from the new vertex indices to the old
        /// ones, as deleteMeshSegment2 does.
        /// </summary>
        [Windows.Foundation.Metadata.DefaultOverload][Windows.Foundation.Metadata.Overload("copySegment")]eStatus copySegment(ulong srcMeshH, ulong dstMeshH, int[] segmVs);
        [Windows.Foundation.Metadata.Overload("copySegment2")]eStatus copySegment(ulong srcMeshH, ulong dstMeshH, int[] segmVs, out int[] new2OldVs);
        eStatus segmentMeshComponent(ulong meshH, int v0, out int[] compVs);
        eStatus enumMeshComponents(ulong meshH, int[] segmVs, out int[] newVs);
        eStatus splitMesh(ulong srcMesh, int[] segm1Vs, ulong destMesh1H, ulong destMesh2H);
        eStatus joinMeshes(ulong srcMesh1H, ulong srcMesh2H, ulong destMeshH);
        [Windows.Foundation.Metadata.DefaultOverload][Windows.Foundation.Metadata.Overload("deleteMeshSegment")]eStatus deleteMeshSegment(ulong meshH, int[] segmVs);
        [Windows.Foundation.Metadata.Overload("deleteMeshSegment2")]eStatus deleteMeshSegment(ulong meshH, int[] segmVs, out int[] new2OldVs);
        eStatus flipMeshComponent(ulong meshH, int v0);
        /// <summary>
        /// Boundaries come back as a vertex-index array plus a size array; checkMeshBridge takes
        /// two such boundaries as bdr0 and bdr1.
        /// </summary>
        eStatus getMeshBoundaries(ulong meshH, float diam, out int[] bdrs, out int[] bdrSizes);
        eStatus buildMeshBridgePath(ulong meshH, int v0, int v1, out float[] pl, uint method);
        eStatus checkMeshBridge(ulong meshH, int v0, int v1, int[] bdr0, int[] bdr1, out uint checkRes);
        eStatus addMeshBridge(ulong meshH, int v0, int v1, uint method);
        [Windows.Foundation.Metadata.Overload("fillMeshHole")]eStatus fillMeshHole(ulong meshH, int v0, uint method);
        [Windows.Foundation.Metadata.Overload("fillMeshHole2")]eStatus fillMeshHole(ulong meshH, int v0, int v1, uint method);
        eStatus fillMeshHoles(ulong meshH, float maxHoleSize, bool hasBdr, int[] vs);
        /// <summary>
        /// compareMeshes returns float distances per vertex, while compareMeshesFast returns double
        /// values.
        /// </summary>
        eStatus compareMeshes(ulong meshH, ulong refMeshH, float r, int compareMode, int resultMode, out float[] vDists);
        eStatus compareMeshesFast(ulong meshH, ulong refMeshH, float r, out double[] vDists);
        eStatus areMeshesWithIdenticalSurface(ulong refMeshH, ulong meshH, out bool res);
        eStatus suggestFrontalJawView(ulong meshH, uint scanType, out float[] forward, out float[] right, out float[] up);
        eStatus secureDentureUnion(ulong[] meshHs, ulong outMeshH);
        eStatus millMesh(ulong meshH, float diameter);
        eStatus suggestInsertDirection(ulong meshH, int[] milledVs, out float[] insDir);
        eStatus suggestCustomTrayOutflowChannels(ulong trayMeshH, int[] topVs, int[] btmVs, float r, out float[] topPs, out float[] btmPs);
        eStatus pierceCustomTrayOutflowChannels(ulong trayMeshH, float[] topPs, float[] btmPs, float rTop, float rBtm);
        eStatus mergeTrayhandleAndBase(ulong handleMeshH, ulong baseMeshH, ulong dbPlH, ulong trayMeshH);
        eStatus identifyUndercuts(ulong jawMeshH, float[] insertDir, float angle, float retention, out float[] vDists);
        eStatus removeUndercuts(ulong jawMeshH, float[] insertDir, float angle, float retention);
        eStatus removeMillingUndercutsFromBaseBottom(ulong baseMeshH, float[] millingDir, float millingAngle);
        /// <summary>
        /// Registers a teeth setup under a caller-chosen uint idx; computeTeetmasterFit and
        /// computeTeethmasterBestFit take a lower and an upper index, and releaseTeethmaster frees
        /// one.
        /// </summary>
        eStatus requestTeethmaster(uint idx, float[] lgumPls, int[] lgumPlCounts, float[] ugumPls, int[] ugumPlCounts, float[] lteethPl, float[] uteethPl);
        /// <summary>
        /// Besides the score, this reports suitability as an eTeethmasterFitInfo and returns the
        /// handles of colliding objects.
        /// </summary>
        eStatus computeTeetmasterFit(uint lidx, uint uidx, float[] tfTM, float[] tfLJ, float maxTranslation, bool isShortFlow, int corrAreaMethod, int unimaxilInfo, out float score, out eTeethmasterFitInfo suitability, out ulong[] colliderHs);
        eStatus computeTeethmasterBestFit(uint lidx, uint uidx, float[] tfLJ, float[] maxTranslation, float step, bool isShortFlow, int corrAreaMethod, int unimaxilInfo, out float[] bestTf, out float score);
        eStatus releaseTeethmaster(uint idx);
        eStatus createBase(bool upper, float thickness);
        /// <summary>
        /// createGingiva3 outputs a float line array plus int counts, the same shape createGingiva2
        /// and computeGingivaDeformationVertices take as input.
        /// </summary>
        [Windows.Foundation.Metadata.Overload("createGingiva")]eStatus createGingiva(ulong teethMeshH, ulong[] gPlHs, ulong gingMeshH);
        [Windows.Foundation.Metadata.DefaultOverload][Windows.Foundation.Metadata.Overload("createGingiva2")]eStatus createGingiva(ulong teethMeshH, float[] gingLines, int[] gingLineCounts, ulong gingMeshH);
        [Windows.Foundation.Metadata.Overload("createGingiva3")]eStatus createGingiva(ulong teethMeshH, ulong loadMeshH, float coverOfs, ulong gingMeshH, out float[] gingPls, out int[] gingLineCounts);
        eStatus createBridgedTeeth4Milling(ulong teethMeshH, ulong gingBaseMeshH, ulong jawMeshH, float millingD, float maxPocketDepth, float jawOfs, ulong brTeethMeshH, ulong pocketMeshH);
        eStatus createBridgedTeeth4Printing(ulong teethMeshH, ulong gingBaseMeshH, ulong jawMeshH, ulong brTeethMeshH, ulong pocketMeshH);
        /// <summary>
        /// The third variant replaces the antagonist mesh handle with a GridBuffer volume.
        /// </summary>
        [Windows.Foundation.Metadata.DefaultOverload][Windows.Foundation.Metadata.Overload("removeTeethCollisions")]eStatus removeTeethCollisions(ulong antagMeshH, ulong teethMeshH, float[] tfTeeth);
        [Windows.Foundation.Metadata.Overload("removeTeethCollisions2")]eStatus removeTeethCollisions(ulong antagMeshH, ulong teethMeshH, ulong gingivaMeshH, out int[] editedVs);
        [Windows.Foundation.Metadata.Overload("removeTeethCollisions3")]eStatus removeTeethCollisions(GridBuffer antagVol, ulong teethMeshH, ulong gingivaMeshH, out int[] editedVs);
        eStatus cutTeethCover(ulong coverMeshH, ulong teethMeshH, int[] editedTeethVs, float margin, float angle);
        eStatus createTeethCover(ulong teethMeshH, ulong gloadMeshH, float ofs, ulong coverMeshH);
        eStatus computeMarginLine(ulong teethMeshH, float ofs, out float[] marginLine);
        /// <summary>
        /// Writes the base into baseMeshH and its polyline into baseDbPlH, and returns outflow
        /// vertex indices.
        /// </summary>
        eStatus createCustomTrayBase(ulong dbPlH, float ofs, float thickn, ulong[] stRegionPlHs, ulong baseMeshH, ulong baseDbPlH, out int[] outflVs);
        eStatus mergeGumWithBase(ulong gumMeshH, ulong baseMeshH, ulong jawMeshH, ulong dbPlH, ulong alvPlH, ulong gumNBaseMeshH);
        eStatus createToothPockets(ulong gumMeshH, ulong[] toothMeshHs, float ofs, out float[] pocketPls, out int[] pocketSizes);
        eStatus computeGingivaDeformationVertices(ulong gingH, float[] gingPls, int[] gingPlCounts, float roiR, out int[] ctrlVs, out int[] ctrlVsCounts, out int[] roiVs);
        /// <summary>
        /// Relief heights are paired with the area polylines, and the result is a distance for each
        /// vertex.
        /// </summary>
        eStatus reliefAreasAndPPSealDesign(ulong[] areaPlHs, float[] reliefHeights, out float[] perVertexDists);
        eStatus reliefAreas(ulong[] areaPlHs, float[] reliefHeighs, float[] reliefDir, ulong destMeshH, out float[] perVertexDists);
        eStatus copyPalateFromJaw(ulong gBaseMeshH, ulong palatePlH, ulong jawOMeshH, ulong uDBPlH);
        eStatus previewToothSegmentation(ulong jawMeshH, float[] p, out uint[] vColors);
        eStatus segmentTeethline(ulong jawMeshH, float[] toothCtrs, out uint[] colorPerTooth, out uint[] vColors);
        /// <summary>
        /// Returns the template as PNG bytes plus its size and amplitude; applyGingivaTemplate
        /// takes the PNG bytes and the amplitude back.
        /// </summary>
        eStatus createGingivaTemplate(ulong teethMeshH, ulong baseMesh0H, ulong baseMesh1H, out byte[] tmplAsPNG, out int width, out int height, out float amplitude);
        eStatus applyGingivaTemplate(ulong teethMeshH, byte[] tmplAsPNG, float amplitude, ulong baseMeshH);
        eStatus shrinkMeshSegmentForPrinting(ulong meshH, int[] vs, float[] printDir, float xyScale, float xyAbsOfs);
        eStatus addSlimMeshBottom(ulong meshH, float thickn, int bdrV0);
        eStatus addBlockMeshBottom(ulong meshH, float[] upDir, float height, int bdrV0);
        eStatus createHoneyCombPatternInstance(float holeDiam, float infillThickn, float infillDepth, float perfDiam, float perfInterv, float zMargin, bool preview, ulong instMeshH);
        eStatus computeInternalPrintStructureLayout(ulong meshH, int[] vs, ulong instMeshH, float[] shift, out float[] layout, out float[] tf);
        eStatus insertInternalPrintStructure(ulong meshH, int[] vs, ulong instMeshH, float wallThickn, float[] shift);
        /// <summary>
        /// Every support-structure call is keyed by the same mesh handle: request with a volume,
        /// set components and parameters, initialise, manage support points, build, then clean or
        /// release.
        /// </summary>
        eStatus requestSupportStructure(ulong meshH, GridBuffer vol);
        eStatus setSupportStructureSceneComponents(ulong meshH, uint[] vLabels);
        eStatus setSupportStructureBuildParameters(ulong meshH, uint preset, float diam, float tipLength, float penDepth, float angle, uint maxWeight, float vertXBarDist, float xbarConnectR, bool avoidMesh);
        eStatus initSupportStructureBuild(ulong meshH);
        eStatus computeSupportPoints(ulong meshH, int[] selVs, int[] avoidVs, uint type, float dist, float maxAngle, out float[] sPs);
        eStatus addSupportPoint(ulong meshH, float[] p, uint preset, out uint idx);
        eStatus removeSupportPoint(ulong meshH, uint idx);
        eStatus selectSupportPoints(ulong meshH, int[] vs, out uint[] sIdc, out float[] sPs);
        eStatus matchPointsToMeshSegment(ulong meshH, int[] vs, float[] inputPs, out float[] outputPs);
        /// <summary>
        /// The built structure comes back as flat arrays of vertices, edges and per-element type
        /// and index data, with edge types as bytes.
        /// </summary>
        eStatus buildSupportStructure(ulong meshH, out float[] vs, out uint[] vIdc, out uint[] vPrs, out uint[] es, out byte[] eTypes, out uint[] eIdc);
        eStatus cleanSupportStructure(ulong meshH);
        eStatus releaseSupportStructure(ulong meshH);
        eStatus applyZCompensation(ulong meshH, float compUp, float compDown);
        eStatus suggestPrintOrientation(ulong meshH, string type, int[] vsInPrepl, float[] insDir, out float[] tf);
        /// <summary>
        /// Handles, transforms and heights come in parallel arrays, and one result transform is
        /// returned for each denture.
        /// </summary>
        eStatus fitDenturesToPlatform(ulong[] dentureHs, float[] aoTfs, float[] hs, float w, float h, out float[] resTfs);
        eStatus detectOverhangsAndAirBubbleTraps(ulong meshH, float[] upDir, float[] connPs, float chR, out byte[] vFlags);
        eStatus suggestItemConnectorPoint(ulong meshH, int[] vsInPrepl, string type, float connR, out float[] suitVals, out float[] connP);
        eStatus suggestConnectorChannelDir(ulong meshH, float[] connP, out float[] exitP);
        eStatus suggestItemOrientation(ulong meshH, string type, int[] vsInPrepl, float[] connPs, float[] chDir, float maxHeight, float minChLength, out float[] tf);
        eStatus suggestPlungerLayout(ulong[] meshHs, float[] otfs, float[] chDirs, float chR, float maxHeight, float plunR, uint numPlun, out float[] tfs);
        eStatus suggestMultiPlungerLayout(ulong[] itemsPerPlun, float[] layoutsPerPlun, int[] sscheme, float plunR, float muffleR, out float[] mulPlunLayout);
        eStatus estimatePreparationLine(ulong meshH, ulong prepPlH);
        eStatus drawConnectorChannel(ulong meshH, int[] vsInPrepl, float[] connP0, float[] connP1, float r, float taperAngle, bool dipIntoPlun, ulong destMeshH);
        eStatus preparePrintItemMesh(ulong meshH, out bool meshWasModified);
        eStatus mergeT4ASetup(ulong[] plungerHs, ulong baseH, float[] plungerCtrs, ulong setupH);
        /// <summary>
        /// Returns a uint abutment handle that getAbutmentLikelihood and getAbutmentBestFitPose
        /// accept; detectAbutment returns a ranked array of such handles.
        /// </summary>
        eStatus registerAbutment(byte code, float diam, int systemType, out uint h);
        eStatus detectAbutment(ulong jawMeshH, float[] p, float[] viewDir, out uint[] colors, out uint[] lhRankedAbutmHs);
        eStatus getAbutmentLikelihood(uint abutmH, out float lhSystem, out float lhRadius, out float lhCode);
        eStatus getAbutmentBestFitPose(uint abutmH, ulong abutmRefMeshH, out float[] tf);
        eStatus evaluateAbutmentFit(ulong abutmRefMeshH, float[] tf, out float[] perVertexErrors);
        eStatus cutOutAbutment(ulong abutmRefMeshH, float[] pose, float distToGum);
        eStatus abutmentCodeLetterPlacement(float[] p0, float[] dir, float maxDist, out float[] pInner, out float[] pOuter);
    }

    /// <summary>
    /// A record for volume data: a uint array with three dimensions and a float World array.
    /// requestCollidableMesh2, removeTeethCollisions3 and requestSupportStructure take it as a
    /// GridBuffer.
    /// </summary>
    [WinRT.WindowsRuntimeType("Core3D_WinRT")]
    [System.Runtime.InteropServices.Guid("114CA954-738B-500C-9828-3C490E659A57")]
    [WinRT.WindowsRuntimeHelperType(typeof(ABI.Core3D_WinRT.IGridBuffer))]
    internal interface IGridBuffer
    {
        /// <summary>
        /// Raw cell values; only the getters and setters shown here connect it with Width, Height
        /// and Depth.
        /// </summary>
        uint[] Data
        {
            get;
            set;
        }

        uint Depth
        {
            get;
            set;
        }

        uint Height
        {
            get;
            set;
        }

        uint Width
        {
            get;
            set;
        }

        /// <summary>
        /// Float values stored alongside the grid, kept separately from the cell data.
        /// </summary>
        float[] World
        {
            get;
            set;
        }
    }

    /// <summary>
    /// The mesh record returned by getMesh and drawBrushMesh: index array Faces plus float arrays
    /// for vertices and normals.
    /// </summary>
    [WinRT.WindowsRuntimeType("Core3D_WinRT")]
    [System.Runtime.InteropServices.Guid("F6B5AAE3-3A80-522B-AF2E-C1D65EC5558B")]
    [WinRT.WindowsRuntimeHelperType(typeof(ABI.Core3D_WinRT.IMeshData))]
    internal interface IMeshData
    {
        int[] Faces
        {
            get;
            set;
        }

        float[] Normals
        {
            get;
            set;
        }

        float[] Vertices
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Follows the WinRT composable-factory form: a subclassing caller passes its outer object as
    /// baseInterface and receives the inner object to delegate to, while a plain caller passes
    /// null.
    /// </summary>
    [WinRT.WindowsRuntimeType("Core3D_WinRT")]
    [System.Runtime.InteropServices.Guid("D04F1B20-88C8-5A9C-9872-E698F7925D5A")]
    [WinRT.WindowsRuntimeHelperType(typeof(ABI.Core3D_WinRT.IMeshDataFactory))]
    internal interface IMeshDataFactory
    {
        MeshData CreateInstance(object baseInterface, out object innerInterface);
    }

    /// <summary>
    /// Texture extension for meshes exchanged by setTexMesh and getTexMesh: texture coordinates
    /// plus an int pixel array with its width and height.
    /// </summary>
    [WinRT.WindowsRuntimeType("Core3D_WinRT")]
    [System.Runtime.InteropServices.Guid("09E30B41-AAE8-50E1-B659-96A02C4C8D2E")]
    [WinRT.WindowsRuntimeHelperType(typeof(ABI.Core3D_WinRT.ITexMeshData))]
    internal interface ITexMeshData
    {
        float[] TexCoords
        {
            get;
            set;
        }

        int[] TexData
        {
            get;
            set;
        }

        uint TexHeight
        {
            get;
            set;
        }

        uint TexWidth
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Vertex results from mesh editing and deformation: indices of the affected vertices with
    /// their positions and normals.
    /// </summary>
    [WinRT.WindowsRuntimeType("Core3D_WinRT")]
    [System.Runtime.InteropServices.Guid("4045DAF6-E9E8-536C-A825-9E374C1058F3")]
    [WinRT.WindowsRuntimeHelperType(typeof(ABI.Core3D_WinRT.IVertexData))]
    internal interface IVertexData
    {
        int[] Indices
        {
            get;
            set;
        }

        float[] Normals
        {
            get;
            set;
        }

        float[] Vertices
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Axis identifiers exposed as a Windows Runtime enum; WinRTExposedType supplies the enum type
    /// details the runtime needs.
    /// </summary>
    [WinRT.WindowsRuntimeType("Core3D_WinRT")]
    [WinRT.WinRTExposedType(typeof(WinRT.EnumTypeDetails<eAxis>))]
    public enum eAxis
    {
        /// <summary>
        /// Each value is a single bit: 1&lt;&lt;28 = 268435456, 1&lt;&lt;29 = 536870912,
        /// 1&lt;&lt;30 = 1073741824. They never overlap and leave bits 0 to 27 clear, and
        /// 1&lt;&lt;30 is the highest single bit that stays below the sign bit of a 32-bit int.
        /// </summary>
        X = (1<<28),
        Y = (1<<29),
        Z = (1<<30),
    }
}
