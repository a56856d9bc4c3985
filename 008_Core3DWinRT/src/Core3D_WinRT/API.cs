/*
 * Exposes the static operations of the Windows Runtime class Core3D_WinRT.API to C# as ordinary
 * static methods. Every public method except As<T> is a one-line forwarder: it reads
 * _objRef_global__Core3D_WinRT_IAPIStatics, which hands back a cached factory reference for the
 * interface identified by ABI.Core3D_WinRT.IAPIStaticsMethods.IID and refreshes it when the caller
 * is in a different COM context. The forwarder then passes that reference and its own arguments,
 * unchanged, to the same-named method in ABI.Core3D_WinRT.IAPIStaticsMethods, which does the
 * marshalling. The cached reference in one volatile field is the only state the class keeps. Most
 * forwarders return an eStatus and deliver data through out parameters, and none of them checks
 * arguments or status itself.
 */
using System;
using WinRT;

#pragma warning disable 0169 // The field 'xxx' is never used
#pragma warning disable 0649 // Field 'xxx' is never assigned to, and will always have its default value 'xxx'

namespace Core3D_WinRT
{
    [global::WinRT.WindowsRuntimeType("Core3D_WinRT")]
    public static partial class API
    {
        /// <summary>
        /// Resolves the activation factory of Core3D_WinRT.API again on every call and asks it for
        /// interface T. It does not read or update the cached reference the forwarders use, and it
        /// does not request the IAPIStatics IID. T has no constraint, so the caller has to name an
        /// interface the factory actually implements.
        /// </summary>
        public static T As<T>() => global::WinRT.ActivationFactory.Get("Core3D_WinRT.API").AsInterface<T>();
        /// <summary>
        /// Holds the factory reference that every forwarder shares. It starts out null, so the
        /// first forwarder call always fetches one. Because the field is volatile, a reference
        /// stored by one thread is visible to reads on other threads. The property below reads and
        /// refreshes it.
        /// </summary>
        static volatile global::WinRT.IObjectReference ___objRef_global__Core3D_WinRT_IAPIStatics;
        /// <summary>
        /// Returns the cached reference when it is set and reports being in the current COM
        /// context. Otherwise it fetches the factory for Core3D_WinRT.API with the IAPIStatics IID,
        /// stores it and returns it, since an assignment yields the assigned value. With an empty
        /// field, ?. gives null and null == true is false, so an empty cache and a stale context
        /// both lead to a fetch. Trace: the first call fetches and stores, the next call in the
        /// same context reuses it, and a call from another context replaces it.
        /// </summary>
        private static global::WinRT.IObjectReference _objRef_global__Core3D_WinRT_IAPIStatics => 
            ___objRef_global__Core3D_WinRT_IAPIStatics?.IsInCurrentContext == true ? ___objRef_global__Core3D_WinRT_IAPIStatics : 
            (___objRef_global__Core3D_WinRT_IAPIStatics = WinRT.ActivationFactory.Get("Core3D_WinRT.API", ABI.Core3D_WinRT.IAPIStaticsMethods.IID));
        /// <summary>
        /// Like every forwarder below, it evaluates the shared reference on each call and adds no
        /// checks of its own, so null or empty arrays and zero sizes reach the ABI layer exactly as
        /// passed. The eStatus it returns is not inspected here, so the caller has to act on it.
        /// Here input travels with w and h as UInt32, and the resulting bytes come back through
        /// output.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus encodeAsPNG(byte[] input, UInt32 w, UInt32 h, out byte[] output) => ABI.Core3D_WinRT.IAPIStaticsMethods.encodeAsPNG(_objRef_global__Core3D_WinRT_IAPIStatics, input, w, h, out output);
        /// <summary>
        /// Takes no arguments, so its eStatus is the only feedback. No forwarder in this class
        /// calls it on the caller's behalf.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus init() => ABI.Core3D_WinRT.IAPIStaticsMethods.init(_objRef_global__Core3D_WinRT_IAPIStatics);
        /// <summary>
        /// Hands back bytes through output. cleanAfterwards is passed straight through, and any
        /// reset it triggers happens on the component side.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus saveState(out byte[] output, bool cleanAfterwards) => ABI.Core3D_WinRT.IAPIStaticsMethods.saveState(_objRef_global__Core3D_WinRT_IAPIStatics, out output, cleanAfterwards);
        /// <summary>
        /// Has the same signature as saveState; at this level the only difference is which ABI
        /// method receives the call.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus saveStateChanges(out byte[] output, bool cleanAfterwards) => ABI.Core3D_WinRT.IAPIStaticsMethods.saveStateChanges(_objRef_global__Core3D_WinRT_IAPIStatics, out output, cleanAfterwards);
        /// <summary>
        /// Takes input as byte[], the type that saveState and saveStateChanges produce, plus the
        /// cleanReconstructedObjects flag unchanged.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus reconstructState(byte[] input, bool cleanReconstructedObjects) => ABI.Core3D_WinRT.IAPIStaticsMethods.reconstructState(_objRef_global__Core3D_WinRT_IAPIStatics, input, cleanReconstructedObjects);
        /// <summary>
        /// oldH goes in as UInt32, while newH comes back as UInt64, the type every oh, meshH and
        /// plH parameter in this class uses.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus migrateDentalObject(UInt32 oldH, out UInt64 newH) => ABI.Core3D_WinRT.IAPIStaticsMethods.migrateDentalObject(_objRef_global__Core3D_WinRT_IAPIStatics, oldH, out newH);
        /// <summary>
        /// Returns a UInt64 directly with no eStatus, so there is no status value here to report a
        /// failure. The value has the type that tryGetProgress and tryStopProcess take as threadId.
        /// </summary>
        public static unsafe UInt64 getThreadId() => ABI.Core3D_WinRT.IAPIStaticsMethods.getThreadId(_objRef_global__Core3D_WinRT_IAPIStatics);
        /// <summary>
        /// Returns a float directly with no accompanying status, so the caller cannot tell a failed
        /// query from a returned number through this wrapper.
        /// </summary>
        public static unsafe float tryGetProgress(UInt64 threadId) => ABI.Core3D_WinRT.IAPIStaticsMethods.tryGetProgress(_objRef_global__Core3D_WinRT_IAPIStatics, threadId);
        /// <summary>
        /// Returns void, so this wrapper gives the caller no confirmation that anything stopped.
        /// </summary>
        public static unsafe void tryStopProcess(UInt64 threadId) => ABI.Core3D_WinRT.IAPIStaticsMethods.tryStopProcess(_objRef_global__Core3D_WinRT_IAPIStatics, threadId);
        /// <summary>
        /// Takes no arguments; the eStatus is the only result.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus updateFunctionalLinks() => ABI.Core3D_WinRT.IAPIStaticsMethods.updateFunctionalLinks(_objRef_global__Core3D_WinRT_IAPIStatics);
        /// <summary>
        /// Returns a UInt64 directly with no status. endTrackChangedObjects takes a value of this
        /// same type as threadID.
        /// </summary>
        public static unsafe UInt64 beginTrackChangedObjects() => ABI.Core3D_WinRT.IAPIStaticsMethods.beginTrackChangedObjects(_objRef_global__Core3D_WinRT_IAPIStatics);
        /// <summary>
        /// Returns the UInt64[] directly rather than through an out parameter with an eStatus, so
        /// no status accompanies the array.
        /// </summary>
        public static unsafe UInt64[] endTrackChangedObjects(UInt64 threadID) => ABI.Core3D_WinRT.IAPIStaticsMethods.endTrackChangedObjects(_objRef_global__Core3D_WinRT_IAPIStatics, threadID);
        /// <summary>
        /// srcOH goes in and dependentOHs comes back through the out parameter, with the same
        /// UInt64 element type as oh values.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus getDependentLinkedObjects(UInt64 srcOH, out UInt64[] dependentOHs) => ABI.Core3D_WinRT.IAPIStaticsMethods.getDependentLinkedObjects(_objRef_global__Core3D_WinRT_IAPIStatics, srcOH, out dependentOHs);
        /// <summary>
        /// The log comes back as a string through output, alongside the eStatus.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus getLog(out string output) => ABI.Core3D_WinRT.IAPIStaticsMethods.getLog(_objRef_global__Core3D_WinRT_IAPIStatics, out output);
        /// <summary>
        /// flags is a plain UInt64 passed through unchecked. createdOH comes back with the same
        /// type that oh parameters take across this class.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus createCustomHandle(UInt64 flags, out UInt64 createdOH) => ABI.Core3D_WinRT.IAPIStaticsMethods.createCustomHandle(_objRef_global__Core3D_WinRT_IAPIStatics, flags, out createdOH);
        /// <summary>
        /// correctionAreaMethod and unimaxilInfo are plain Int32 values rather than an enum, so any
        /// integer compiles. computeTeetmasterFit and computeTeethmasterBestFit take the same pair
        /// under the names corrAreaMethod and unimaxilInfo.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus suggest(UInt64 oh, bool isFunctionalImpression, Int32 correctionAreaMethod, Int32 unimaxilInfo) => ABI.Core3D_WinRT.IAPIStaticsMethods.suggest(_objRef_global__Core3D_WinRT_IAPIStatics, oh, isFunctionalImpression, correctionAreaMethod, unimaxilInfo);
        /// <summary>
        /// Returns a UInt32 count directly, with no eStatus beside it.
        /// </summary>
        public static unsafe UInt32 getCount(UInt64 oh) => ABI.Core3D_WinRT.IAPIStaticsMethods.getCount(_objRef_global__Core3D_WinRT_IAPIStatics, oh);
        /// <summary>
        /// Returns the UInt64[] directly, with no eStatus beside it.
        /// </summary>
        public static unsafe UInt64[] getGroup(UInt64 oh) => ABI.Core3D_WinRT.IAPIStaticsMethods.getGroup(_objRef_global__Core3D_WinRT_IAPIStatics, oh);
        /// <summary>
        /// tf is passed through with no length check here. getTotalTransform returns a float[] of
        /// the same type.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus transform(UInt64 oh, float[] tf) => ABI.Core3D_WinRT.IAPIStaticsMethods.transform(_objRef_global__Core3D_WinRT_IAPIStatics, oh, tf);
        /// <summary>
        /// Only the oh value crosses to the component; nothing is cleared on the C# side.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus destroy(UInt64 oh) => ABI.Core3D_WinRT.IAPIStaticsMethods.destroy(_objRef_global__Core3D_WinRT_IAPIStatics, oh);
        /// <summary>
        /// doSave is forwarded as given, next to the oh value it applies to.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus setDoSave(UInt64 oh, bool doSave) => ABI.Core3D_WinRT.IAPIStaticsMethods.setDoSave(_objRef_global__Core3D_WinRT_IAPIStatics, oh, doSave);
        /// <summary>
        /// The caller supplies both srcOH and destOH, source first. This wrapper allocates nothing
        /// for the destination.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus copy(UInt64 srcOH, UInt64 destOH) => ABI.Core3D_WinRT.IAPIStaticsMethods.copy(_objRef_global__Core3D_WinRT_IAPIStatics, srcOH, destOH);
        /// <summary>
        /// The bytes come back through outData. restore takes a byte[] of the same type but takes
        /// no oh value.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus save(UInt64 oh, out byte[] outData) => ABI.Core3D_WinRT.IAPIStaticsMethods.save(_objRef_global__Core3D_WinRT_IAPIStatics, oh, out outData);
        /// <summary>
        /// Only inData is passed, with no oh argument, so any target has to be identified by the
        /// bytes themselves on the component side.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus restore(byte[] inData) => ABI.Core3D_WinRT.IAPIStaticsMethods.restore(_objRef_global__Core3D_WinRT_IAPIStatics, inData);
        /// <summary>
        /// tf comes back through an out float[], the same type transform accepts.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus getTotalTransform(UInt64 oh, out float[] tf) => ABI.Core3D_WinRT.IAPIStaticsMethods.getTotalTransform(_objRef_global__Core3D_WinRT_IAPIStatics, oh, out tf);
        /// <summary>
        /// Both bbMin and bbMax come back as separate out float[] arrays.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus computeBoundingBox(UInt64 oh, out float[] bbMin, out float[] bbMax) => ABI.Core3D_WinRT.IAPIStaticsMethods.computeBoundingBox(_objRef_global__Core3D_WinRT_IAPIStatics, oh, out bbMin, out bbMax);
        /// <summary>
        /// buIndex comes back as a UInt32, the type restoreBackup and destroyBackupsAfter take next
        /// to the same oh.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus pushBackup(UInt64 oh, out UInt32 buIndex) => ABI.Core3D_WinRT.IAPIStaticsMethods.pushBackup(_objRef_global__Core3D_WinRT_IAPIStatics, oh, out buIndex);
        /// <summary>
        /// Takes the oh value and a UInt32 buIndex, the type pushBackup hands out.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus restoreBackup(UInt64 oh, UInt32 buIndex) => ABI.Core3D_WinRT.IAPIStaticsMethods.restoreBackup(_objRef_global__Core3D_WinRT_IAPIStatics, oh, buIndex);
        /// <summary>
        /// Has the same parameter types as restoreBackup; only the ABI method called differs.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus destroyBackupsAfter(UInt64 oh, UInt32 buIndex) => ABI.Core3D_WinRT.IAPIStaticsMethods.destroyBackupsAfter(_objRef_global__Core3D_WinRT_IAPIStatics, oh, buIndex);
        /// <summary>
        /// Returns a bool directly instead of an eStatus. cleanAfterwards is forwarded unchanged.
        /// </summary>
        public static unsafe bool hasObjectChanged(UInt64 oh, bool cleanAfterwards) => ABI.Core3D_WinRT.IAPIStaticsMethods.hasObjectChanged(_objRef_global__Core3D_WinRT_IAPIStatics, oh, cleanAfterwards);
        /// <summary>
        /// Returns void, so there is no status for the caller to check.
        /// </summary>
        public static unsafe void markObjectAsUpdated(UInt64 oh) => ABI.Core3D_WinRT.IAPIStaticsMethods.markObjectAsUpdated(_objRef_global__Core3D_WinRT_IAPIStatics, oh);
        /// <summary>
        /// hash comes back as a UInt64 out value next to the eStatus.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus computeHash(UInt64 oh, out UInt64 hash) => ABI.Core3D_WinRT.IAPIStaticsMethods.computeHash(_objRef_global__Core3D_WinRT_IAPIStatics, oh, out hash);
        /// <summary>
        /// p is forwarded without a length check. getPoint returns a float[] of the same type for
        /// the same pH.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus setPoint(UInt64 pH, float[] p) => ABI.Core3D_WinRT.IAPIStaticsMethods.setPoint(_objRef_global__Core3D_WinRT_IAPIStatics, pH, p);
        /// <summary>
        /// p comes back through an out float[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus getPoint(UInt64 pH, out float[] p) => ABI.Core3D_WinRT.IAPIStaticsMethods.getPoint(_objRef_global__Core3D_WinRT_IAPIStatics, pH, out p);
        /// <summary>
        /// Takes q and r with no oh or mesh argument. The matches come back as UInt64 values in
        /// pHs.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus searchPoints(float[] q, float r, out UInt64[] pHs) => ABI.Core3D_WinRT.IAPIStaticsMethods.searchPoints(_objRef_global__Core3D_WinRT_IAPIStatics, q, r, out pHs);
        /// <summary>
        /// refPc and movPc are forwarded as given; their lengths are not compared here. tf comes
        /// back through an out float[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus alignPairedPoints(float[] refPc, float[] movPc, out float[] tf) => ABI.Core3D_WinRT.IAPIStaticsMethods.alignPairedPoints(_objRef_global__Core3D_WinRT_IAPIStatics, refPc, movPc, out tf);
        /// <summary>
        /// Three overloads of setPolyline share this name and are told apart by parameter list at
        /// compile time. setPolyline(plH, pl) selects the two-argument form, setPolyline(plH,
        /// carrMeshH, pl) selects this one, and setPolyline(plH, carrMeshH, 0.1f, pl) selects the
        /// form with simplErr.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus setPolyline(UInt64 plH, UInt64 carrMeshH, float[] pl) => ABI.Core3D_WinRT.IAPIStaticsMethods.setPolyline(_objRef_global__Core3D_WinRT_IAPIStatics, plH, carrMeshH, pl);
        /// <summary>
        /// Matches the overload above with one float, simplErr, inserted before pl. A float in
        /// third position therefore routes here.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus setPolyline(UInt64 plH, UInt64 carrMeshH, float simplErr, float[] pl) => ABI.Core3D_WinRT.IAPIStaticsMethods.setPolyline(_objRef_global__Core3D_WinRT_IAPIStatics, plH, carrMeshH, simplErr, pl);
        /// <summary>
        /// res comes back as an out bool beside the eStatus, so the eStatus and res have to be read
        /// separately.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus isOnMesh(float[] ps, UInt64 meshH, float minProp, float maxDist, out bool res) => ABI.Core3D_WinRT.IAPIStaticsMethods.isOnMesh(_objRef_global__Core3D_WinRT_IAPIStatics, ps, meshH, minProp, maxDist, out res);
        /// <summary>
        /// Two-argument overload, with no carrier argument.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus setPolyline(UInt64 plH, float[] pl) => ABI.Core3D_WinRT.IAPIStaticsMethods.setPolyline(_objRef_global__Core3D_WinRT_IAPIStatics, plH, pl);
        /// <summary>
        /// Takes meshH and the target plH, with the result reported only through eStatus, because
        /// there is no out parameter.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus drawPolyline(float[] pl2D, float[] worldTf, UInt64 meshH, float simplifErr, UInt64 plH) => ABI.Core3D_WinRT.IAPIStaticsMethods.drawPolyline(_objRef_global__Core3D_WinRT_IAPIStatics, pl2D, worldTf, meshH, simplifErr, plH);
        /// <summary>
        /// Unlike drawPolyline, this takes maxD and modifiedPlH and no meshH.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus redrawPolyline(float[] pl2D, float[] worldTf, float maxD, float simplifErr, UInt64 modifiedPlH) => ABI.Core3D_WinRT.IAPIStaticsMethods.redrawPolyline(_objRef_global__Core3D_WinRT_IAPIStatics, pl2D, worldTf, maxD, simplifErr, modifiedPlH);
        /// <summary>
        /// tgtSegmL is forwarded as a float without a range check.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus refinePolyline(UInt64 plH, float tgtSegmL) => ABI.Core3D_WinRT.IAPIStaticsMethods.refinePolyline(_objRef_global__Core3D_WinRT_IAPIStatics, plH, tgtSegmL);
        /// <summary>
        /// Returns plpH as a UInt64. addPolylinePointI instead returns a UInt32 idx and also takes
        /// append.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus addPolylinePoint(UInt64 plH, float[] p, out UInt64 plpH) => ABI.Core3D_WinRT.IAPIStaticsMethods.addPolylinePoint(_objRef_global__Core3D_WinRT_IAPIStatics, plH, p, out plpH);
        /// <summary>
        /// The I-suffixed variant takes an extra append flag and hands back a UInt32 idx rather
        /// than a UInt64.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus addPolylinePointI(UInt64 plH, float[] p, bool append, out UInt32 idx) => ABI.Core3D_WinRT.IAPIStaticsMethods.addPolylinePointI(_objRef_global__Core3D_WinRT_IAPIStatics, plH, p, append, out idx);
        /// <summary>
        /// The point is given by its float[] p coordinates, not by a UInt64 such as the one
        /// addPolylinePoint returns.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus removePolylinePoint(UInt64 plH, float[] p) => ABI.Core3D_WinRT.IAPIStaticsMethods.removePolylinePoint(_objRef_global__Core3D_WinRT_IAPIStatics, plH, p);
        /// <summary>
        /// Both fromP and toP are float[] coordinates, forwarded without a length check.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus movePolylinePoint(UInt64 plH, float[] fromP, float[] toP) => ABI.Core3D_WinRT.IAPIStaticsMethods.movePolylinePoint(_objRef_global__Core3D_WinRT_IAPIStatics, plH, fromP, toP);
        /// <summary>
        /// pl comes back through an out float[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus getPolyline(UInt64 plH, out float[] pl) => ABI.Core3D_WinRT.IAPIStaticsMethods.getPolyline(_objRef_global__Core3D_WinRT_IAPIStatics, plH, out pl);
        /// <summary>
        /// Overload without index bounds.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus getRefinedPolyline(UInt64 plH, out float[] pl) => ABI.Core3D_WinRT.IAPIStaticsMethods.getRefinedPolyline(_objRef_global__Core3D_WinRT_IAPIStatics, plH, out pl);
        /// <summary>
        /// startIdx and endIdx are UInt32. A non-negative integer constant such as
        /// getRefinedPolyline(h, 0, 5, out pl) converts implicitly, while a negative constant
        /// matches no overload and does not compile.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus getRefinedPolyline(UInt64 plH, UInt32 startIdx, UInt32 endIdx, out float[] pl) => ABI.Core3D_WinRT.IAPIStaticsMethods.getRefinedPolyline(_objRef_global__Core3D_WinRT_IAPIStatics, plH, startIdx, endIdx, out pl);
        /// <summary>
        /// pHs comes back as UInt64[], the same element type that getPoint and setPoint take as pH.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus getPolylinePointHandles(UInt64 plH, out UInt64[] pHs) => ABI.Core3D_WinRT.IAPIStaticsMethods.getPolylinePointHandles(_objRef_global__Core3D_WinRT_IAPIStatics, plH, out pHs);
        /// <summary>
        /// out pl comes before simplifErr in the parameter list, so positional callers place the
        /// out argument third and the float last.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus getSimplifiedPolylineSegment(UInt64 plH, UInt64 startPlPH, out float[] pl, float simplifErr) => ABI.Core3D_WinRT.IAPIStaticsMethods.getSimplifiedPolylineSegment(_objRef_global__Core3D_WinRT_IAPIStatics, plH, startPlPH, out pl, simplifErr);
        /// <summary>
        /// The same unusual order applies here: out pl comes before simplErr.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus getSimplifiedRefinedPolyline(UInt64 plH, out float[] pl, float simplErr) => ABI.Core3D_WinRT.IAPIStaticsMethods.getSimplifiedRefinedPolyline(_objRef_global__Core3D_WinRT_IAPIStatics, plH, out pl, simplErr);
        /// <summary>
        /// d and prjDir are forwarded as given, and the result comes back through out pl.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus getEquidistPolyline(UInt64 plH, float d, float[] prjDir, out float[] pl) => ABI.Core3D_WinRT.IAPIStaticsMethods.getEquidistPolyline(_objRef_global__Core3D_WinRT_IAPIStatics, plH, d, prjDir, out pl);
        /// <summary>
        /// selfIntersection comes back as an out bool beside the eStatus.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus computePolylineSelfIntersection(UInt64 plH, out bool selfIntersection) => ABI.Core3D_WinRT.IAPIStaticsMethods.computePolylineSelfIntersection(_objRef_global__Core3D_WinRT_IAPIStatics, plH, out selfIntersection);
        /// <summary>
        /// Has no out parameter, so eStatus is the only result reported here.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus alignPolylineToMesh(UInt64 plH, UInt64 meshH, float simplifErr) => ABI.Core3D_WinRT.IAPIStaticsMethods.alignPolylineToMesh(_objRef_global__Core3D_WinRT_IAPIStatics, plH, meshH, simplifErr);
        /// <summary>
        /// v0 comes back as an Int32, the type that segmentMeshRegion, cutMesh,
        /// segmentMeshComponent, flipMeshComponent and fillMeshHole take as v0.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus suggestVertexInside(UInt64 outlinePlH, Int32[] selVs, out Int32 v0) => ABI.Core3D_WinRT.IAPIStaticsMethods.suggestVertexInside(_objRef_global__Core3D_WinRT_IAPIStatics, outlinePlH, selVs, out v0);
        /// <summary>
        /// margin is forwarded as a float, and res comes back as an out bool.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus arePolylinesIntersecting(UInt64 plH0, UInt64 plH1, float margin, out bool res) => ABI.Core3D_WinRT.IAPIStaticsMethods.arePolylinesIntersecting(_objRef_global__Core3D_WinRT_IAPIStatics, plH0, plH1, margin, out res);
        /// <summary>
        /// Takes gingivaPlH as an input and has no out parameter, so eStatus is the only result
        /// here.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus suggestGingivaLine(UInt64 toothMeshH, float[] upDir, float simplErr, UInt64 gingivaPlH) => ABI.Core3D_WinRT.IAPIStaticsMethods.suggestGingivaLine(_objRef_global__Core3D_WinRT_IAPIStatics, toothMeshH, upDir, simplErr, gingivaPlH);
        /// <summary>
        /// plane is forwarded as a float[] with no length check. getPlane returns the same type.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus setPlane(UInt64 planeH, float[] plane) => ABI.Core3D_WinRT.IAPIStaticsMethods.setPlane(_objRef_global__Core3D_WinRT_IAPIStatics, planeH, plane);
        /// <summary>
        /// plane comes back through an out float[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus getPlane(UInt64 planeH, out float[] plane) => ABI.Core3D_WinRT.IAPIStaticsMethods.getPlane(_objRef_global__Core3D_WinRT_IAPIStatics, planeH, out plane);
        /// <summary>
        /// setMesh has two overloads told apart by argument count. setMesh(h, bytes) binds here,
        /// and even setMesh(h, null) binds here, because this is the only two-parameter form.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus setMesh(UInt64 meshH, byte[] inputSTL) => ABI.Core3D_WinRT.IAPIStaticsMethods.setMesh(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, inputSTL);
        /// <summary>
        /// vertices is a float[] and faces an Int32[]. Note that updateMesh takes its Int32[]
        /// before its float[], the opposite order.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus setMesh(UInt64 meshH, float[] vertices, Int32[] faces) => ABI.Core3D_WinRT.IAPIStaticsMethods.setMesh(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, vertices, faces);

        /// <summary>
        /// Takes a TexMeshData, the type getTexMesh hands back.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus setTexMesh(UInt64 meshH, TexMeshData mesh) => ABI.Core3D_WinRT.IAPIStaticsMethods.setTexMesh(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, mesh);

        /// <summary>
        /// Works on the arrays alone, with no UInt64 argument. removeMeshNonManifolds has exactly
        /// the same parameter types.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus resolveNonManifoldEdges(float[] inVs, Int32[] inFs, out float[] outVs, out Int32[] outFs) => ABI.Core3D_WinRT.IAPIStaticsMethods.resolveNonManifoldEdges(_objRef_global__Core3D_WinRT_IAPIStatics, inVs, inFs, out outVs, out outFs);
        
        /// <summary>
        /// mesh comes back as a MeshData through the out parameter, the same type drawBrushMesh
        /// returns.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus getMesh(UInt64 meshH, out MeshData mesh) => ABI.Core3D_WinRT.IAPIStaticsMethods.getMesh(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, out mesh);

        /// <summary>
        /// mesh comes back as a TexMeshData, the type setTexMesh accepts.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus getTexMesh(UInt64 meshH, out TexMeshData mesh) => ABI.Core3D_WinRT.IAPIStaticsMethods.getTexMesh(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, out mesh);

        /// <summary>
        /// Only meshH is passed; the eStatus is the only result.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus cleanMesh(UInt64 meshH) => ABI.Core3D_WinRT.IAPIStaticsMethods.cleanMesh(_objRef_global__Core3D_WinRT_IAPIStatics, meshH);
        /// <summary>
        /// topDir comes back through an out float[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus estimateTopViewDirection(UInt64 meshH, out float[] topDir) => ABI.Core3D_WinRT.IAPIStaticsMethods.estimateTopViewDirection(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, out topDir);
        /// <summary>
        /// n comes back through an out float[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus computeMedianNormal(UInt64 meshH, out float[] n) => ABI.Core3D_WinRT.IAPIStaticsMethods.computeMedianNormal(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, out n);
        /// <summary>
        /// dir is forwarded unchecked, and p comes back through an out float[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus getClosestMeshPoint(UInt64 meshH, float[] dir, out float[] p) => ABI.Core3D_WinRT.IAPIStaticsMethods.getClosestMeshPoint(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, dir, out p);
        /// <summary>
        /// This is the first of three segmentMeshRegion overloads. An Int32 second argument selects
        /// this one, a float[] selects the next, and a float[] followed by a float selects the
        /// third. A bare null in second position of a three-argument call goes to the float[] form,
        /// because Int32 cannot be null.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus segmentMeshRegion(UInt64 regionPlH, Int32 v0, out Int32[] segmVs) => ABI.Core3D_WinRT.IAPIStaticsMethods.segmentMeshRegion(_objRef_global__Core3D_WinRT_IAPIStatics, regionPlH, v0, out segmVs);
        /// <summary>
        /// Same first parameter, regionPlH, as the overload above, but with a float[] refNormal in
        /// place of the Int32.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus segmentMeshRegion(UInt64 regionPlH, float[] refNormal, out Int32[] segmVs) => ABI.Core3D_WinRT.IAPIStaticsMethods.segmentMeshRegion(_objRef_global__Core3D_WinRT_IAPIStatics, regionPlH, refNormal, out segmVs);
        /// <summary>
        /// Its first parameter is named meshH rather than regionPlH, and it takes p0 plus a float
        /// maxAngle.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus segmentMeshRegion(UInt64 meshH, float[] p0, float maxAngle, out Int32[] segmVs) => ABI.Core3D_WinRT.IAPIStaticsMethods.segmentMeshRegion(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, p0, maxAngle, out segmVs);
        /// <summary>
        /// Takes a UInt64[] of regionPlHs instead of a single value and returns one Int32[] segmVs.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus segmentMeshRegions(UInt64[] regionPlHs, out Int32[] segmVs) => ABI.Core3D_WinRT.IAPIStaticsMethods.segmentMeshRegions(_objRef_global__Core3D_WinRT_IAPIStatics, regionPlHs, out segmVs);
        /// <summary>
        /// All five inputs are forwarded unchecked, and segmVs comes back through an out Int32[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus segmentMeshBottom(UInt64 meshH, float[] upDir, float maxHeight, float maxAngleToNormal, float closeR, out Int32[] segmVs) => ABI.Core3D_WinRT.IAPIStaticsMethods.segmentMeshBottom(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, upDir, maxHeight, maxAngleToNormal, closeR, out segmVs);
        /// <summary>
        /// Returns two Int32 arrays, compVs and compSizes, with the same types that
        /// removeMeshSegmentsOverlaps accepts as inSegms and inSegmSizes.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus clusterMeshSegmentComponents(UInt64 meshH, Int32[] segmVs, out Int32[] compVs, out Int32[] compSizes) => ABI.Core3D_WinRT.IAPIStaticsMethods.clusterMeshSegmentComponents(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, segmVs, out compVs, out compSizes);
        /// <summary>
        /// Takes and returns the same Int32[] pairing, so its outputs have the types of its own
        /// inputs.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus removeMeshSegmentsOverlaps(UInt64 meshH, Int32[] inSegms, Int32[] inSegmSizes, out Int32[] outSegms, out Int32[] outSegmSizes) => ABI.Core3D_WinRT.IAPIStaticsMethods.removeMeshSegmentsOverlaps(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, inSegms, inSegmSizes, out outSegms, out outSegmSizes);
        /// <summary>
        /// radius is a float forwarded without a range check.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus dilateMeshSegment(UInt64 meshH, Int32[] inSegmVs, float radius, out Int32[] outSegmVs) => ABI.Core3D_WinRT.IAPIStaticsMethods.dilateMeshSegment(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, inSegmVs, radius, out outSegmVs);
        /// <summary>
        /// Same shape as dilateMeshSegment, plus withMeshBdr.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus erodeMeshSegment(UInt64 meshH, Int32[] inSegmVs, float radius, bool withMeshBdr, out Int32[] outSegmVs) => ABI.Core3D_WinRT.IAPIStaticsMethods.erodeMeshSegment(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, inSegmVs, radius, withMeshBdr, out outSegmVs);
        /// <summary>
        /// simplErr comes before outlPlH here, whereas computeMeshOutline puts outlPlH before
        /// simplErr, so positional callers have to follow each order.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus computeMeshSegmentOutline(UInt64 meshH, Int32[] segmVs, float simplErr, UInt64 outlPlH) => ABI.Core3D_WinRT.IAPIStaticsMethods.computeMeshSegmentOutline(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, segmVs, simplErr, outlPlH);
        /// <summary>
        /// outSegmVs comes back as a new out Int32[]; inSegmVs is passed as given.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus invertMeshSegment(UInt64 meshH, Int32[] inSegmVs, out Int32[] outSegmVs) => ABI.Core3D_WinRT.IAPIStaticsMethods.invertMeshSegment(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, inSegmVs, out outSegmVs);
        /// <summary>
        /// Maps an Int32[] vs to an out float[] pc. toVertexIndices goes from float[] to Int32[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus toVertexPoints(UInt64 meshH, Int32[] vs, out float[] pc) => ABI.Core3D_WinRT.IAPIStaticsMethods.toVertexPoints(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, vs, out pc);
        /// <summary>
        /// maxD is forwarded as a float next to pc, and vs comes back through an out Int32[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus toVertexIndices(UInt64 meshH, float[] pc, float maxD, out Int32[] vs) => ABI.Core3D_WinRT.IAPIStaticsMethods.toVertexIndices(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, pc, maxD, out vs);
        /// <summary>
        /// bdrPlH is an input with no out parameter, so eStatus is the only result here.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus computeMeshBoundary(UInt64 meshH, float simplErr, UInt64 bdrPlH) => ABI.Core3D_WinRT.IAPIStaticsMethods.computeMeshBoundary(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, simplErr, bdrPlH);
        /// <summary>
        /// fullIncidenceFaces is forwarded unchanged, and patchMeshH is supplied by the caller.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus extractMeshPatch(UInt64 meshH, Int32[] vs, bool fullIncidenceFaces, UInt64 patchMeshH) => ABI.Core3D_WinRT.IAPIStaticsMethods.extractMeshPatch(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, vs, fullIncidenceFaces, patchMeshH);
        /// <summary>
        /// outlPlH comes before simplErr in this signature.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus computeMeshOutline(UInt64 meshH, float[] dir, UInt64 outlPlH, float simplErr) => ABI.Core3D_WinRT.IAPIStaticsMethods.computeMeshOutline(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, dir, outlPlH, simplErr);
        /// <summary>
        /// The caller supplies outMesh0H and outMesh1H along with Int32 v0, and the only result at
        /// this level is eStatus.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus cutMesh(UInt64 inMeshH, UInt64 cutPlH, Int32 v0, UInt64 outMesh0H, UInt64 outMesh1H) => ABI.Core3D_WinRT.IAPIStaticsMethods.cutMesh(_objRef_global__Core3D_WinRT_IAPIStatics, inMeshH, cutPlH, v0, outMesh0H, outMesh1H);
        /// <summary>
        /// Only meshH is passed.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus removeSolidMeshBottom(UInt64 meshH) => ABI.Core3D_WinRT.IAPIStaticsMethods.removeSolidMeshBottom(_objRef_global__Core3D_WinRT_IAPIStatics, meshH);
        /// <summary>
        /// range is a float, and tf comes back through an out float[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus alignMeshes(UInt64 refMeshH, UInt64 movMeshH, float range, out float[] tf) => ABI.Core3D_WinRT.IAPIStaticsMethods.alignMeshes(_objRef_global__Core3D_WinRT_IAPIStatics, refMeshH, movMeshH, range, out tf);
        /// <summary>
        /// Like alignMeshes, but with a UInt32 maxTime in place of the float range.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus autoAlignMeshes(UInt64 refMeshH, UInt64 movMeshH, UInt32 maxTime, out float[] tf) => ABI.Core3D_WinRT.IAPIStaticsMethods.autoAlignMeshes(_objRef_global__Core3D_WinRT_IAPIStatics, refMeshH, movMeshH, maxTime, out tf);
        /// <summary>
        /// res comes back as an out bool.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus doMeshesIntersect(UInt64 mesh1H, UInt64 mesh2H, out bool res) => ABI.Core3D_WinRT.IAPIStaticsMethods.doMeshesIntersect(_objRef_global__Core3D_WinRT_IAPIStatics, mesh1H, mesh2H, out res);
        /// <summary>
        /// The two requestCollidableMesh overloads differ in type after meshH: two floats here, or
        /// a GridBuffer, a bool and a float in the next. releaseCollidableMesh takes only meshH.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus requestCollidableMesh(UInt64 meshH, float cellSize, float collR) => ABI.Core3D_WinRT.IAPIStaticsMethods.requestCollidableMesh(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, cellSize, collR);
        /// <summary>
        /// GridBuffer overload, with fullAcc and ofs forwarded as given.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus requestCollidableMesh(UInt64 meshH, GridBuffer vol, bool fullAcc, float ofs) => ABI.Core3D_WinRT.IAPIStaticsMethods.requestCollidableMesh(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, vol, fullAcc, ofs);
        /// <summary>
        /// The two collideMeshes overloads take the same three inputs and differ only in their out
        /// parameters. Passing one out bool selects this one.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus collideMeshes(UInt64 fixMeshH, UInt64 movMeshH, float[] movTf, out bool areColliding) => ABI.Core3D_WinRT.IAPIStaticsMethods.collideMeshes(_objRef_global__Core3D_WinRT_IAPIStatics, fixMeshH, movMeshH, movTf, out areColliding);
        /// <summary>
        /// Passing four out arrays selects this overload: two Int32[] and two float[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus collideMeshes(UInt64 fixMeshH, UInt64 movMeshH, float[] movTf, out Int32[] fixCollVs, out Int32[] movCollVs, out float[] fixSignDists, out float[] movSignDists) => ABI.Core3D_WinRT.IAPIStaticsMethods.collideMeshes(_objRef_global__Core3D_WinRT_IAPIStatics, fixMeshH, movMeshH, movTf, out fixCollVs, out movCollVs, out fixSignDists, out movSignDists);
        /// <summary>
        /// Takes only meshH, the value passed to requestCollidableMesh.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus releaseCollidableMesh(UInt64 meshH) => ABI.Core3D_WinRT.IAPIStaticsMethods.releaseCollidableMesh(_objRef_global__Core3D_WinRT_IAPIStatics, meshH);
        /// <summary>
        /// outMeshH is supplied by the caller after both input values.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus addMeshes(UInt64 inMesh1H, UInt64 inMesh2H, UInt64 outMeshH) => ABI.Core3D_WinRT.IAPIStaticsMethods.addMeshes(_objRef_global__Core3D_WinRT_IAPIStatics, inMesh1H, inMesh2H, outMeshH);
        /// <summary>
        /// resDist comes back as an out float and resP as an out float[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus projectOnMesh(UInt64 meshH, float[] p0, float[] dir, out float resDist, out float[] resP) => ABI.Core3D_WinRT.IAPIStaticsMethods.projectOnMesh(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, p0, dir, out resDist, out resP);
        /// <summary>
        /// Adds a float radius before the outputs; otherwise it matches the overload above.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus projectOnMesh(UInt64 meshH, float[] p0, float[] dir, float radius, out float resDist, out float[] resP) => ABI.Core3D_WinRT.IAPIStaticsMethods.projectOnMesh(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, p0, dir, radius, out resDist, out resP);
        /// <summary>
        /// Returns two out float[] arrays, resP and resN, instead of a distance.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus projectDiscOnMesh(UInt64 meshH, float[] p0, float[] dir, float radius, out float[] resP, out float[] resN) => ABI.Core3D_WinRT.IAPIStaticsMethods.projectDiscOnMesh(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, p0, dir, radius, out resP, out resN);
        /// <summary>
        /// v comes back as an Int32.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus searchNearestVertex(UInt64 meshH, float[] q, out Int32 v) => ABI.Core3D_WinRT.IAPIStaticsMethods.searchNearestVertex(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, q, out v);
        /// <summary>
        /// thinoutMesh has three overloads. thinoutMesh(h, 100) binds here: the constant 100
        /// converts to UInt32 as well as to float, and UInt32 is preferred because UInt32 converts
        /// to float but not the reverse. thinoutMesh(h, -1) and thinoutMesh(h, 0.5f) bind to the
        /// float form instead.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus thinoutMesh(UInt64 meshH, UInt32 tgtNumVs) => ABI.Core3D_WinRT.IAPIStaticsMethods.thinoutMesh(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, tgtNumVs);
        /// <summary>
        /// Float overload. It also receives integer variables that are not constants, since Int32
        /// converts implicitly only to float here.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus thinoutMesh(UInt64 meshH, float ratio) => ABI.Core3D_WinRT.IAPIStaticsMethods.thinoutMesh(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, ratio);
        /// <summary>
        /// Same as the float overload, with an added Int32[] vs.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus thinoutMesh(UInt64 meshH, float ratio, Int32[] vs) => ABI.Core3D_WinRT.IAPIStaticsMethods.thinoutMesh(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, ratio, vs);
        /// <summary>
        /// maxErr is forwarded as a float with no check.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus limitCompressMesh(UInt64 meshH, float maxErr) => ABI.Core3D_WinRT.IAPIStaticsMethods.limitCompressMesh(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, maxErr);
        /// <summary>
        /// Same as above, with an added Int32[] vs.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus limitCompressMesh(UInt64 meshH, float maxErr, Int32[] vs) => ABI.Core3D_WinRT.IAPIStaticsMethods.limitCompressMesh(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, maxErr, vs);
        /// <summary>
        /// numIters is UInt32, so a negative integer constant does not compile against it.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus relaxMesh(UInt64 meshH, UInt32 numIters) => ABI.Core3D_WinRT.IAPIStaticsMethods.relaxMesh(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, numIters);
        /// <summary>
        /// Same as above, with an added Int32[] vs.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus relaxMesh(UInt64 meshH, UInt32 numIters, Int32[] vs) => ABI.Core3D_WinRT.IAPIStaticsMethods.relaxMesh(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, numIters, vs);
        /// <summary>
        /// bending, width and numSubdivs are forwarded unchecked, along with vs.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus extrudeMesh(UInt64 meshH, float bending, float width, Int32[] vs, UInt32 numSubdivs) => ABI.Core3D_WinRT.IAPIStaticsMethods.extrudeMesh(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, bending, width, vs, numSubdivs);
        /// <summary>
        /// nVertices and nFaces come back as separate UInt32 out values.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus getMeshCounts(UInt64 meshH, out UInt32 nVertices, out UInt32 nFaces) => ABI.Core3D_WinRT.IAPIStaticsMethods.getMeshCounts(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, out nVertices, out nFaces);
        /// <summary>
        /// tf comes back through an out float[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus getCenterAlignTransform(UInt64 meshH, out float[] tf) => ABI.Core3D_WinRT.IAPIStaticsMethods.getCenterAlignTransform(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, out tf);
        /// <summary>
        /// Only meshH is passed.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus reduceToLargestComponent(UInt64 meshH) => ABI.Core3D_WinRT.IAPIStaticsMethods.reduceToLargestComponent(_objRef_global__Core3D_WinRT_IAPIStatics, meshH);
        /// <summary>
        /// Only meshH is passed.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus orientNormalsOutward(UInt64 meshH) => ABI.Core3D_WinRT.IAPIStaticsMethods.orientNormalsOutward(_objRef_global__Core3D_WinRT_IAPIStatics, meshH);
        /// <summary>
        /// Only meshH is passed.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus flipNormals(UInt64 meshH) => ABI.Core3D_WinRT.IAPIStaticsMethods.flipNormals(_objRef_global__Core3D_WinRT_IAPIStatics, meshH);
        /// <summary>
        /// ctr comes back through an out float[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus getMeshGravityCenter(UInt64 meshH, out float[] ctr) => ABI.Core3D_WinRT.IAPIStaticsMethods.getMeshGravityCenter(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, out ctr);
        /// <summary>
        /// numHoles comes back as an out UInt32.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus detectMeshHoles(UInt64 meshH, out UInt32 numHoles) => ABI.Core3D_WinRT.IAPIStaticsMethods.detectMeshHoles(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, out numHoles);
        /// <summary>
        /// Returns both an Int32[] vs and a separate UInt32 n, and this wrapper does not compare n
        /// with the array's length.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus detectMeshSelfIntersections(UInt64 meshH, out Int32[] vs, out UInt32 n) => ABI.Core3D_WinRT.IAPIStaticsMethods.detectMeshSelfIntersections(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, out vs, out n);
        /// <summary>
        /// angleT is forwarded as a float, and the outputs have the same vs and n pair as
        /// detectMeshSelfIntersections.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus detectSharpMeshEdges(UInt64 meshH, float angleT, out Int32[] vs, out UInt32 n) => ABI.Core3D_WinRT.IAPIStaticsMethods.detectSharpMeshEdges(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, angleT, out vs, out n);
        /// <summary>
        /// rT is forwarded as a float, with the same vs and n output pair as above.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus detectHighMeshCurvatures(UInt64 meshH, float rT, out Int32[] vs, out UInt32 n) => ABI.Core3D_WinRT.IAPIStaticsMethods.detectHighMeshCurvatures(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, rT, out vs, out n);
        /// <summary>
        /// Takes only an Int32[] fs, with no vertex array and no UInt64, and returns nonManifVs.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus detectMeshNonManifolds(Int32[] fs, out Int32[] nonManifVs) => ABI.Core3D_WinRT.IAPIStaticsMethods.detectMeshNonManifolds(_objRef_global__Core3D_WinRT_IAPIStatics, fs, out nonManifVs);
        /// <summary>
        /// Same parameter types as resolveNonManifoldEdges.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus removeMeshNonManifolds(float[] inVs, Int32[] inFs, out float[] outVs, out Int32[] outFs) => ABI.Core3D_WinRT.IAPIStaticsMethods.removeMeshNonManifolds(_objRef_global__Core3D_WinRT_IAPIStatics, inVs, inFs, out outVs, out outFs);
        /// <summary>
        /// attribType and nBins are UInt32, passed through unchecked. min, max and hist come back
        /// as out values.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus computeMeshHistogram(UInt64 meshH, UInt32 attribType, UInt32 nBins, out float min, out float max, out UInt32[] hist) => ABI.Core3D_WinRT.IAPIStaticsMethods.computeMeshHistogram(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, attribType, nBins, out min, out max, out hist);
        /// <summary>
        /// propType is a plain UInt32 rather than an enum, so any value compiles.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus computeLocalMeshProperty(UInt64 meshH, UInt32 propType, float r, out float[] vvals) => ABI.Core3D_WinRT.IAPIStaticsMethods.computeLocalMeshProperty(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, propType, r, out vvals);
        /// <summary>
        /// maxHoleSize and bdrClosed are forwarded as given.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus repairMesh(UInt64 meshH, float maxHoleSize, bool bdrClosed) => ABI.Core3D_WinRT.IAPIStaticsMethods.repairMesh(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, maxHoleSize, bdrClosed);
        /// <summary>
        /// The Int32 count here is named nIters, while the vs overload calls the same slot loops.
        /// Both are Int32.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus smoothMesh(UInt64 meshH, float factor, Int32 nIters, Int32 r) => ABI.Core3D_WinRT.IAPIStaticsMethods.smoothMesh(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, factor, nIters, r);
        /// <summary>
        /// Adds an Int32[] vs after r.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus smoothMesh(UInt64 meshH, float factor, Int32 loops, Int32 r, Int32[] vs) => ABI.Core3D_WinRT.IAPIStaticsMethods.smoothMesh(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, factor, loops, r, vs);
        /// <summary>
        /// method is a plain UInt32 with no enum, so any value compiles.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus offsetMesh(UInt64 meshH, float ofs, UInt32 method) => ABI.Core3D_WinRT.IAPIStaticsMethods.offsetMesh(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, ofs, method);
        /// <summary>
        /// op is a plain UInt32, and outMeshH is supplied by the caller.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus meshBooleanOp(UInt64 mesh0H, UInt64 mesh1H, UInt32 op, UInt64 outMeshH) => ABI.Core3D_WinRT.IAPIStaticsMethods.meshBooleanOp(_objRef_global__Core3D_WinRT_IAPIStatics, mesh0H, mesh1H, op, outMeshH);
        /// <summary>
        /// Takes a UInt64[] of inputs, a bool and a caller-supplied outMeshH.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus meshUnion(UInt64[] meshHs, bool oneOuterCompOnly, UInt64 outMeshH) => ABI.Core3D_WinRT.IAPIStaticsMethods.meshUnion(_objRef_global__Core3D_WinRT_IAPIStatics, meshHs, oneOuterCompOnly, outMeshH);
        /// <summary>
        /// Returns a float[] pls and an Int32[] plCounts, the same pairing createGingiva accepts as
        /// gingLines and gingLineCounts.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus meshIntersectionLines(UInt64 mesh0H, UInt64 mesh1H, out float[] pls, out Int32[] plCounts) => ABI.Core3D_WinRT.IAPIStaticsMethods.meshIntersectionLines(_objRef_global__Core3D_WinRT_IAPIStatics, mesh0H, mesh1H, out pls, out plCounts);

        /// <summary>
        /// p0, p1, r and maxELength are forwarded unchecked, and outMeshH is supplied by the
        /// caller.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus drawCylinderMesh(float[] p0, float[] p1, float r, float maxELength, UInt64 outMeshH) => ABI.Core3D_WinRT.IAPIStaticsMethods.drawCylinderMesh(_objRef_global__Core3D_WinRT_IAPIStatics, p0, p1, r, maxELength, outMeshH);

        /// <summary>
        /// toolID comes back as a UInt32, the type drawBrushMesh takes as toolIdx.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus create3DBrush(float[] profile, out UInt32 toolID) => ABI.Core3D_WinRT.IAPIStaticsMethods.create3DBrush(_objRef_global__Core3D_WinRT_IAPIStatics, profile, out toolID);
        /// <summary>
        /// numSegms and numRings are UInt32, and brushMesh comes back as a MeshData.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus drawBrushMesh(UInt32 toolIdx, UInt32 numSegms, UInt32 numRings, out MeshData brushMesh) => ABI.Core3D_WinRT.IAPIStaticsMethods.drawBrushMesh(_objRef_global__Core3D_WinRT_IAPIStatics, toolIdx, numSegms, numRings, out brushMesh);
        /// <summary>
        /// toolIdx comes back as a UInt32. releaseEditableMesh, updateEditableMesh, editMesh and
        /// getMeshEditingResults all take a value of this type.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus requestEditableMesh(UInt64 meshH, UInt32 typeIdx, UInt64[] collMeshHs, float minThickn, out UInt32 toolIdx) => ABI.Core3D_WinRT.IAPIStaticsMethods.requestEditableMesh(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, typeIdx, collMeshHs, minThickn, out toolIdx);
        /// <summary>
        /// Takes only the UInt32 toolIdx.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus releaseEditableMesh(UInt32 toolIdx) => ABI.Core3D_WinRT.IAPIStaticsMethods.releaseEditableMesh(_objRef_global__Core3D_WinRT_IAPIStatics, toolIdx);
        /// <summary>
        /// Takes only the UInt32 toolIdx.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus updateEditableMesh(UInt32 toolIdx) => ABI.Core3D_WinRT.IAPIStaticsMethods.updateEditableMesh(_objRef_global__Core3D_WinRT_IAPIStatics, toolIdx);
        /// <summary>
        /// p0Sequ, dirSequ and v0Seq are passed with no length comparison here, along with r and
        /// force.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus editMesh(UInt32 toolIdx, float[] p0Sequ, float[] dirSequ, Int32[] v0Seq, float r, float force) => ABI.Core3D_WinRT.IAPIStaticsMethods.editMesh(_objRef_global__Core3D_WinRT_IAPIStatics, toolIdx, p0Sequ, dirSequ, v0Seq, r, force);
        /// <summary>
        /// Returns a VertexData plus a UInt64[] collMeshHs and an Int32[] collVs.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus getMeshEditingResults(UInt32 toolIdx, out VertexData vData, out UInt64[] collMeshHs, out Int32[] collVs) => ABI.Core3D_WinRT.IAPIStaticsMethods.getMeshEditingResults(_objRef_global__Core3D_WinRT_IAPIStatics, toolIdx, out vData, out collMeshHs, out collVs);
        /// <summary>
        /// indices comes before vertices, unlike setMesh, where the float[] precedes the Int32[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus updateMesh(UInt64 meshH, Int32[] indices, float[] vertices) => ABI.Core3D_WinRT.IAPIStaticsMethods.updateMesh(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, indices, vertices);
        /// <summary>
        /// defIdx comes back as an Int32, the type deformMeshWithMatrix, deformMesh and
        /// endDeformMesh take.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus beginDeformMesh(UInt64 meshH, Int32[] ctrVs, Int32[] roiVs, out Int32 defIdx) => ABI.Core3D_WinRT.IAPIStaticsMethods.beginDeformMesh(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, ctrVs, roiVs, out defIdx);
        /// <summary>
        /// Takes the Int32 defIdx and a float[] tf, and roiVertexData comes back as a VertexData.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus deformMeshWithMatrix(Int32 defIdx, float[] tf, out VertexData roiVertexData) => ABI.Core3D_WinRT.IAPIStaticsMethods.deformMeshWithMatrix(_objRef_global__Core3D_WinRT_IAPIStatics, defIdx, tf, out roiVertexData);
        /// <summary>
        /// Takes float[] tgtPs instead of a float[] tf, and returns the same VertexData output.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus deformMesh(Int32 defIdx, float[] tgtPs, out VertexData roiVertexData) => ABI.Core3D_WinRT.IAPIStaticsMethods.deformMesh(_objRef_global__Core3D_WinRT_IAPIStatics, defIdx, tgtPs, out roiVertexData);
        /// <summary>
        /// Takes only the Int32 defIdx.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus endDeformMesh(Int32 defIdx) => ABI.Core3D_WinRT.IAPIStaticsMethods.endDeformMesh(_objRef_global__Core3D_WinRT_IAPIStatics, defIdx);
        /// <summary>
        /// remesh has three overloads. remesh(h, 0.5f, true, 4) binds here, because this is the
        /// only four-parameter form. remesh(h, 8u, true, 1u, 1000u) binds to the next, and
        /// remesh(h, 8u, 1u, 0.5f, vs) binds to the third.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus remesh(UInt64 meshH, float sharpness, bool closedMesh, UInt32 resolution) => ABI.Core3D_WinRT.IAPIStaticsMethods.remesh(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, sharpness, closedMesh, resolution);
        /// <summary>
        /// Five-parameter form with a bool in third position.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus remesh(UInt64 meshH, UInt32 depthRes, bool isSolidBody, UInt32 bdrRecMethod, UInt32 tgtVCount) => ABI.Core3D_WinRT.IAPIStaticsMethods.remesh(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, depthRes, isSolidBody, bdrRecMethod, tgtVCount);
        /// <summary>
        /// Five-parameter form whose third parameter is a UInt32 and whose last is an Int32[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus remesh(UInt64 meshH, UInt32 depthRes, UInt32 bdrRecMethod, float vCountRatio, Int32[] segmVs) => ABI.Core3D_WinRT.IAPIStaticsMethods.remesh(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, depthRes, bdrRecMethod, vCountRatio, segmVs);
        /// <summary>
        /// label and both arrays are UInt32, unlike the Int32 arrays most other segmentation calls
        /// use.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus adjustMeshSegmentation(UInt64 segmBdrPlH, UInt32 label, UInt32[] segmToCorrect, out UInt32[] segmCorrected) => ABI.Core3D_WinRT.IAPIStaticsMethods.adjustMeshSegmentation(_objRef_global__Core3D_WinRT_IAPIStatics, segmBdrPlH, label, segmToCorrect, out segmCorrected);

        /// <summary>
        /// Takes refMeshH, movVsMeshH and vs, with no out parameter.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus alignMeshVertices(UInt64 refMeshH, UInt64 movVsMeshH, Int32[] vs) => ABI.Core3D_WinRT.IAPIStaticsMethods.alignMeshVertices(_objRef_global__Core3D_WinRT_IAPIStatics, refMeshH, movVsMeshH, vs);

        /// <summary>
        /// This overload has no mapping output.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus copySegment(UInt64 srcMeshH, UInt64 dstMeshH, Int32[] segmVs) => ABI.Core3D_WinRT.IAPIStaticsMethods.copySegment(_objRef_global__Core3D_WinRT_IAPIStatics, srcMeshH, dstMeshH, segmVs);
        /// <summary>
        /// Also returns new2OldVs as an out Int32[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus copySegment(UInt64 srcMeshH, UInt64 dstMeshH, Int32[] segmVs, out Int32[] new2OldVs) => ABI.Core3D_WinRT.IAPIStaticsMethods.copySegment(_objRef_global__Core3D_WinRT_IAPIStatics, srcMeshH, dstMeshH, segmVs, out new2OldVs);

        /// <summary>
        /// v0 is an Int32 seed value, and compVs comes back through an out Int32[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus segmentMeshComponent(UInt64 meshH, Int32 v0, out Int32[] compVs) => ABI.Core3D_WinRT.IAPIStaticsMethods.segmentMeshComponent(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, v0, out compVs);
        /// <summary>
        /// segmVs goes in and newVs comes back, both as Int32[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus enumMeshComponents(UInt64 meshH, Int32[] segmVs, out Int32[] newVs) => ABI.Core3D_WinRT.IAPIStaticsMethods.enumMeshComponents(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, segmVs, out newVs);
        /// <summary>
        /// The caller supplies destMesh1H and destMesh2H after segm1Vs.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus splitMesh(UInt64 srcMesh, Int32[] segm1Vs, UInt64 destMesh1H, UInt64 destMesh2H) => ABI.Core3D_WinRT.IAPIStaticsMethods.splitMesh(_objRef_global__Core3D_WinRT_IAPIStatics, srcMesh, segm1Vs, destMesh1H, destMesh2H);
        /// <summary>
        /// destMeshH is supplied by the caller after both sources.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus joinMeshes(UInt64 srcMesh1H, UInt64 srcMesh2H, UInt64 destMeshH) => ABI.Core3D_WinRT.IAPIStaticsMethods.joinMeshes(_objRef_global__Core3D_WinRT_IAPIStatics, srcMesh1H, srcMesh2H, destMeshH);
        /// <summary>
        /// This overload has no mapping output.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus deleteMeshSegment(UInt64 meshH, Int32[] segmVs) => ABI.Core3D_WinRT.IAPIStaticsMethods.deleteMeshSegment(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, segmVs);
        /// <summary>
        /// Same as above, plus new2OldVs as an out Int32[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus deleteMeshSegment(UInt64 meshH, Int32[] segmVs, out Int32[] new2OldVs) => ABI.Core3D_WinRT.IAPIStaticsMethods.deleteMeshSegment(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, segmVs, out new2OldVs);
        /// <summary>
        /// Only meshH and an Int32 v0 are passed.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus flipMeshComponent(UInt64 meshH, Int32 v0) => ABI.Core3D_WinRT.IAPIStaticsMethods.flipMeshComponent(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, v0);
        /// <summary>
        /// diam is forwarded as a float, and the outputs have the same Int32[] pairing shape, bdrs
        /// and bdrSizes.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus getMeshBoundaries(UInt64 meshH, float diam, out Int32[] bdrs, out Int32[] bdrSizes) => ABI.Core3D_WinRT.IAPIStaticsMethods.getMeshBoundaries(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, diam, out bdrs, out bdrSizes);
        /// <summary>
        /// out pl comes before the UInt32 method, so positional callers put the out argument
        /// fourth.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus buildMeshBridgePath(UInt64 meshH, Int32 v0, Int32 v1, out float[] pl, UInt32 method) => ABI.Core3D_WinRT.IAPIStaticsMethods.buildMeshBridgePath(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, v0, v1, out pl, method);
        /// <summary>
        /// checkRes comes back as a UInt32 that is separate from the eStatus, so the two have to be
        /// read separately.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus checkMeshBridge(UInt64 meshH, Int32 v0, Int32 v1, Int32[] bdr0, Int32[] bdr1, out UInt32 checkRes) => ABI.Core3D_WinRT.IAPIStaticsMethods.checkMeshBridge(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, v0, v1, bdr0, bdr1, out checkRes);
        /// <summary>
        /// v0 and v1 are Int32, and method is a plain UInt32.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus addMeshBridge(UInt64 meshH, Int32 v0, Int32 v1, UInt32 method) => ABI.Core3D_WinRT.IAPIStaticsMethods.addMeshBridge(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, v0, v1, method);
        /// <summary>
        /// fillMeshHole has two overloads told apart by argument count. fillMeshHole(h, 5, 2) binds
        /// here, because the constant 2 converts to UInt32, and a four-argument call binds to the
        /// next.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus fillMeshHole(UInt64 meshH, Int32 v0, UInt32 method) => ABI.Core3D_WinRT.IAPIStaticsMethods.fillMeshHole(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, v0, method);
        /// <summary>
        /// Adds a second Int32 v1 before method.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus fillMeshHole(UInt64 meshH, Int32 v0, Int32 v1, UInt32 method) => ABI.Core3D_WinRT.IAPIStaticsMethods.fillMeshHole(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, v0, v1, method);
        /// <summary>
        /// Takes maxHoleSize, hasBdr and an Int32[] vs, with no v0.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus fillMeshHoles(UInt64 meshH, float maxHoleSize, bool hasBdr, Int32[] vs) => ABI.Core3D_WinRT.IAPIStaticsMethods.fillMeshHoles(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, maxHoleSize, hasBdr, vs);
        /// <summary>
        /// compareMode and resultMode are plain Int32 values, and vDists comes back as float[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus compareMeshes(UInt64 meshH, UInt64 refMeshH, float r, Int32 compareMode, Int32 resultMode, out float[] vDists) => ABI.Core3D_WinRT.IAPIStaticsMethods.compareMeshes(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, refMeshH, r, compareMode, resultMode, out vDists);
        /// <summary>
        /// Returns vDists as double[], whereas compareMeshes returns a float[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus compareMeshesFast(UInt64 meshH, UInt64 refMeshH, float r, out double[] vDists) => ABI.Core3D_WinRT.IAPIStaticsMethods.compareMeshesFast(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, refMeshH, r, out vDists);
        /// <summary>
        /// res comes back as an out bool; refMeshH comes first here.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus areMeshesWithIdenticalSurface(UInt64 refMeshH, UInt64 meshH, out bool res) => ABI.Core3D_WinRT.IAPIStaticsMethods.areMeshesWithIdenticalSurface(_objRef_global__Core3D_WinRT_IAPIStatics, refMeshH, meshH, out res);
        /// <summary>
        /// scanType is a plain UInt32, and forward, right and up come back as three separate out
        /// float[] arrays.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus suggestFrontalJawView(UInt64 meshH, UInt32 scanType, out float[] forward, out float[] right, out float[] up) => ABI.Core3D_WinRT.IAPIStaticsMethods.suggestFrontalJawView(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, scanType, out forward, out right, out up);
        /// <summary>
        /// Unlike meshUnion, there is no bool argument; only the UInt64[] and outMeshH are passed.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus secureDentureUnion(UInt64[] meshHs, UInt64 outMeshH) => ABI.Core3D_WinRT.IAPIStaticsMethods.secureDentureUnion(_objRef_global__Core3D_WinRT_IAPIStatics, meshHs, outMeshH);
        /// <summary>
        /// diameter is forwarded unchecked.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus millMesh(UInt64 meshH, float diameter) => ABI.Core3D_WinRT.IAPIStaticsMethods.millMesh(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, diameter);
        /// <summary>
        /// insDir comes back as a float[], the type identifyUndercuts and removeUndercuts take as
        /// insertDir.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus suggestInsertDirection(UInt64 meshH, Int32[] milledVs, out float[] insDir) => ABI.Core3D_WinRT.IAPIStaticsMethods.suggestInsertDirection(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, milledVs, out insDir);
        /// <summary>
        /// topPs and btmPs come back as float[], the types pierceCustomTrayOutflowChannels accepts
        /// in the same order.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus suggestCustomTrayOutflowChannels(UInt64 trayMeshH, Int32[] topVs, Int32[] btmVs, float r, out float[] topPs, out float[] btmPs) => ABI.Core3D_WinRT.IAPIStaticsMethods.suggestCustomTrayOutflowChannels(_objRef_global__Core3D_WinRT_IAPIStatics, trayMeshH, topVs, btmVs, r, out topPs, out btmPs);
        /// <summary>
        /// Takes topPs and btmPs along with separate rTop and rBtm.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus pierceCustomTrayOutflowChannels(UInt64 trayMeshH, float[] topPs, float[] btmPs, float rTop, float rBtm) => ABI.Core3D_WinRT.IAPIStaticsMethods.pierceCustomTrayOutflowChannels(_objRef_global__Core3D_WinRT_IAPIStatics, trayMeshH, topPs, btmPs, rTop, rBtm);
        /// <summary>
        /// Four UInt64 values are passed, with trayMeshH last.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus mergeTrayhandleAndBase(UInt64 handleMeshH, UInt64 baseMeshH, UInt64 dbPlH, UInt64 trayMeshH) => ABI.Core3D_WinRT.IAPIStaticsMethods.mergeTrayhandleAndBase(_objRef_global__Core3D_WinRT_IAPIStatics, handleMeshH, baseMeshH, dbPlH, trayMeshH);
        /// <summary>
        /// vDists comes back through an out float[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus identifyUndercuts(UInt64 jawMeshH, float[] insertDir, float angle, float retention, out float[] vDists) => ABI.Core3D_WinRT.IAPIStaticsMethods.identifyUndercuts(_objRef_global__Core3D_WinRT_IAPIStatics, jawMeshH, insertDir, angle, retention, out vDists);
        /// <summary>
        /// Same inputs as identifyUndercuts, with no out parameter.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus removeUndercuts(UInt64 jawMeshH, float[] insertDir, float angle, float retention) => ABI.Core3D_WinRT.IAPIStaticsMethods.removeUndercuts(_objRef_global__Core3D_WinRT_IAPIStatics, jawMeshH, insertDir, angle, retention);
        /// <summary>
        /// millingDir and millingAngle are forwarded unchecked.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus removeMillingUndercutsFromBaseBottom(UInt64 baseMeshH, float[] millingDir, float millingAngle) => ABI.Core3D_WinRT.IAPIStaticsMethods.removeMillingUndercutsFromBaseBottom(_objRef_global__Core3D_WinRT_IAPIStatics, baseMeshH, millingDir, millingAngle);
        /// <summary>
        /// idx is a UInt32, the type computeTeetmasterFit takes as lidx and uidx and
        /// releaseTeethmaster takes as idx.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus requestTeethmaster(UInt32 idx, float[] lgumPls, Int32[] lgumPlCounts, float[] ugumPls, Int32[] ugumPlCounts, float[] lteethPl, float[] uteethPl) => ABI.Core3D_WinRT.IAPIStaticsMethods.requestTeethmaster(_objRef_global__Core3D_WinRT_IAPIStatics, idx, lgumPls, lgumPlCounts, ugumPls, ugumPlCounts, lteethPl, uteethPl);
        /// <summary>
        /// Returns score as a float, suitability as an eTeethmasterFitInfo and colliderHs as a
        /// UInt64[], all beside the eStatus.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus computeTeetmasterFit(UInt32 lidx, UInt32 uidx, float[] tfTM, float[] tfLJ, float maxTranslation, bool isShortFlow, Int32 corrAreaMethod, Int32 unimaxilInfo, out float score, out eTeethmasterFitInfo suitability, out UInt64[] colliderHs) => ABI.Core3D_WinRT.IAPIStaticsMethods.computeTeetmasterFit(_objRef_global__Core3D_WinRT_IAPIStatics, lidx, uidx, tfTM, tfLJ, maxTranslation, isShortFlow, corrAreaMethod, unimaxilInfo, out score, out suitability, out colliderHs);
        /// <summary>
        /// maxTranslation is a float[] here but a float in computeTeetmasterFit. bestTf and score
        /// come back as out values.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus computeTeethmasterBestFit(UInt32 lidx, UInt32 uidx, float[] tfLJ, float[] maxTranslation, float step, bool isShortFlow, Int32 corrAreaMethod, Int32 unimaxilInfo, out float[] bestTf, out float score) => ABI.Core3D_WinRT.IAPIStaticsMethods.computeTeethmasterBestFit(_objRef_global__Core3D_WinRT_IAPIStatics, lidx, uidx, tfLJ, maxTranslation, step, isShortFlow, corrAreaMethod, unimaxilInfo, out bestTf, out score);
        /// <summary>
        /// Takes only the UInt32 idx.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus releaseTeethmaster(UInt32 idx) => ABI.Core3D_WinRT.IAPIStaticsMethods.releaseTeethmaster(_objRef_global__Core3D_WinRT_IAPIStatics, idx);
        /// <summary>
        /// Takes no UInt64 at all, only upper and thickness.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus createBase(bool upper, float thickness) => ABI.Core3D_WinRT.IAPIStaticsMethods.createBase(_objRef_global__Core3D_WinRT_IAPIStatics, upper, thickness);
        /// <summary>
        /// createGingiva has three overloads, told apart by the type of the second parameter: a
        /// UInt64[], a float[], or a UInt64 followed by a float and out arrays.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus createGingiva(UInt64 teethMeshH, UInt64[] gPlHs, UInt64 gingMeshH) => ABI.Core3D_WinRT.IAPIStaticsMethods.createGingiva(_objRef_global__Core3D_WinRT_IAPIStatics, teethMeshH, gPlHs, gingMeshH);
        /// <summary>
        /// gingLines and gingLineCounts are a float[] and an Int32[], the types the next overload
        /// returns.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus createGingiva(UInt64 teethMeshH, float[] gingLines, Int32[] gingLineCounts, UInt64 gingMeshH) => ABI.Core3D_WinRT.IAPIStaticsMethods.createGingiva(_objRef_global__Core3D_WinRT_IAPIStatics, teethMeshH, gingLines, gingLineCounts, gingMeshH);
        /// <summary>
        /// The only createGingiva overload with outputs: gingPls and gingLineCounts, whose types
        /// match the inputs of the float[] overload and computeGingivaDeformationVertices.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus createGingiva(UInt64 teethMeshH, UInt64 loadMeshH, float coverOfs, UInt64 gingMeshH, out float[] gingPls, out Int32[] gingLineCounts) => ABI.Core3D_WinRT.IAPIStaticsMethods.createGingiva(_objRef_global__Core3D_WinRT_IAPIStatics, teethMeshH, loadMeshH, coverOfs, gingMeshH, out gingPls, out gingLineCounts);
        /// <summary>
        /// millingD, maxPocketDepth and jawOfs are forwarded unchecked, and brTeethMeshH and
        /// pocketMeshH are supplied by the caller.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus createBridgedTeeth4Milling(UInt64 teethMeshH, UInt64 gingBaseMeshH, UInt64 jawMeshH, float millingD, float maxPocketDepth, float jawOfs, UInt64 brTeethMeshH, UInt64 pocketMeshH) => ABI.Core3D_WinRT.IAPIStaticsMethods.createBridgedTeeth4Milling(_objRef_global__Core3D_WinRT_IAPIStatics, teethMeshH, gingBaseMeshH, jawMeshH, millingD, maxPocketDepth, jawOfs, brTeethMeshH, pocketMeshH);
        /// <summary>
        /// Same as the milling variant, minus the three float parameters.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus createBridgedTeeth4Printing(UInt64 teethMeshH, UInt64 gingBaseMeshH, UInt64 jawMeshH, UInt64 brTeethMeshH, UInt64 pocketMeshH) => ABI.Core3D_WinRT.IAPIStaticsMethods.createBridgedTeeth4Printing(_objRef_global__Core3D_WinRT_IAPIStatics, teethMeshH, gingBaseMeshH, jawMeshH, brTeethMeshH, pocketMeshH);
        /// <summary>
        /// removeTeethCollisions has three overloads. This one takes a float[] tfTeeth and has no
        /// out parameter. The other two return editedVs and differ in whether antagonist data
        /// arrives as a UInt64 or a GridBuffer.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus removeTeethCollisions(UInt64 antagMeshH, UInt64 teethMeshH, float[] tfTeeth) => ABI.Core3D_WinRT.IAPIStaticsMethods.removeTeethCollisions(_objRef_global__Core3D_WinRT_IAPIStatics, antagMeshH, teethMeshH, tfTeeth);
        /// <summary>
        /// editedVs comes back as an Int32[], the type cutTeethCover accepts as editedTeethVs.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus removeTeethCollisions(UInt64 antagMeshH, UInt64 teethMeshH, UInt64 gingivaMeshH, out Int32[] editedVs) => ABI.Core3D_WinRT.IAPIStaticsMethods.removeTeethCollisions(_objRef_global__Core3D_WinRT_IAPIStatics, antagMeshH, teethMeshH, gingivaMeshH, out editedVs);
        /// <summary>
        /// A GridBuffer first argument selects this overload instead of the UInt64 one above.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus removeTeethCollisions(GridBuffer antagVol, UInt64 teethMeshH, UInt64 gingivaMeshH, out Int32[] editedVs) => ABI.Core3D_WinRT.IAPIStaticsMethods.removeTeethCollisions(_objRef_global__Core3D_WinRT_IAPIStatics, antagVol, teethMeshH, gingivaMeshH, out editedVs);
        /// <summary>
        /// margin and angle are forwarded unchecked.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus cutTeethCover(UInt64 coverMeshH, UInt64 teethMeshH, Int32[] editedTeethVs, float margin, float angle) => ABI.Core3D_WinRT.IAPIStaticsMethods.cutTeethCover(_objRef_global__Core3D_WinRT_IAPIStatics, coverMeshH, teethMeshH, editedTeethVs, margin, angle);
        /// <summary>
        /// ofs is forwarded unchecked, and coverMeshH is supplied by the caller.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus createTeethCover(UInt64 teethMeshH, UInt64 gloadMeshH, float ofs, UInt64 coverMeshH) => ABI.Core3D_WinRT.IAPIStaticsMethods.createTeethCover(_objRef_global__Core3D_WinRT_IAPIStatics, teethMeshH, gloadMeshH, ofs, coverMeshH);
        /// <summary>
        /// marginLine comes back through an out float[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus computeMarginLine(UInt64 teethMeshH, float ofs, out float[] marginLine) => ABI.Core3D_WinRT.IAPIStaticsMethods.computeMarginLine(_objRef_global__Core3D_WinRT_IAPIStatics, teethMeshH, ofs, out marginLine);
        /// <summary>
        /// baseMeshH and baseDbPlH are supplied by the caller, and outflVs comes back as an
        /// Int32[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus createCustomTrayBase(UInt64 dbPlH, float ofs, float thickn, UInt64[] stRegionPlHs, UInt64 baseMeshH, UInt64 baseDbPlH, out Int32[] outflVs) => ABI.Core3D_WinRT.IAPIStaticsMethods.createCustomTrayBase(_objRef_global__Core3D_WinRT_IAPIStatics, dbPlH, ofs, thickn, stRegionPlHs, baseMeshH, baseDbPlH, out outflVs);
        /// <summary>
        /// Six UInt64 values are passed, with gumNBaseMeshH last.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus mergeGumWithBase(UInt64 gumMeshH, UInt64 baseMeshH, UInt64 jawMeshH, UInt64 dbPlH, UInt64 alvPlH, UInt64 gumNBaseMeshH) => ABI.Core3D_WinRT.IAPIStaticsMethods.mergeGumWithBase(_objRef_global__Core3D_WinRT_IAPIStatics, gumMeshH, baseMeshH, jawMeshH, dbPlH, alvPlH, gumNBaseMeshH);

        /// <summary>
        /// pocketPls and pocketSizes come back as a float[] and an Int32[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus createToothPockets(UInt64 gumMeshH, UInt64[] toothMeshHs, float ofs, out float[] pocketPls, out Int32[] pocketSizes) => ABI.Core3D_WinRT.IAPIStaticsMethods.createToothPockets(_objRef_global__Core3D_WinRT_IAPIStatics, gumMeshH, toothMeshHs, ofs, out pocketPls, out pocketSizes);

        /// <summary>
        /// ctrlVs and roiVs come back as Int32[], the types beginDeformMesh takes as ctrVs and
        /// roiVs. ctrlVsCounts comes back alongside them.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus computeGingivaDeformationVertices(UInt64 gingH, float[] gingPls, Int32[] gingPlCounts, float roiR, out Int32[] ctrlVs, out Int32[] ctrlVsCounts, out Int32[] roiVs) => ABI.Core3D_WinRT.IAPIStaticsMethods.computeGingivaDeformationVertices(_objRef_global__Core3D_WinRT_IAPIStatics, gingH, gingPls, gingPlCounts, roiR, out ctrlVs, out ctrlVsCounts, out roiVs);
        /// <summary>
        /// areaPlHs and reliefHeights are passed with no length comparison here.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus reliefAreasAndPPSealDesign(UInt64[] areaPlHs, float[] reliefHeights, out float[] perVertexDists) => ABI.Core3D_WinRT.IAPIStaticsMethods.reliefAreasAndPPSealDesign(_objRef_global__Core3D_WinRT_IAPIStatics, areaPlHs, reliefHeights, out perVertexDists);
        /// <summary>
        /// Adds reliefDir and destMeshH to the inputs of reliefAreasAndPPSealDesign.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus reliefAreas(UInt64[] areaPlHs, float[] reliefHeighs, float[] reliefDir, UInt64 destMeshH, out float[] perVertexDists) => ABI.Core3D_WinRT.IAPIStaticsMethods.reliefAreas(_objRef_global__Core3D_WinRT_IAPIStatics, areaPlHs, reliefHeighs, reliefDir, destMeshH, out perVertexDists);
        /// <summary>
        /// Four UInt64 values are passed, with no out parameter.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus copyPalateFromJaw(UInt64 gBaseMeshH, UInt64 palatePlH, UInt64 jawOMeshH, UInt64 uDBPlH) => ABI.Core3D_WinRT.IAPIStaticsMethods.copyPalateFromJaw(_objRef_global__Core3D_WinRT_IAPIStatics, gBaseMeshH, palatePlH, jawOMeshH, uDBPlH);
        /// <summary>
        /// vColors comes back as UInt32[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus previewToothSegmentation(UInt64 jawMeshH, float[] p, out UInt32[] vColors) => ABI.Core3D_WinRT.IAPIStaticsMethods.previewToothSegmentation(_objRef_global__Core3D_WinRT_IAPIStatics, jawMeshH, p, out vColors);
        /// <summary>
        /// Returns two UInt32[] arrays, colorPerTooth and vColors.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus segmentTeethline(UInt64 jawMeshH, float[] toothCtrs, out UInt32[] colorPerTooth, out UInt32[] vColors) => ABI.Core3D_WinRT.IAPIStaticsMethods.segmentTeethline(_objRef_global__Core3D_WinRT_IAPIStatics, jawMeshH, toothCtrs, out colorPerTooth, out vColors);
        /// <summary>
        /// Returns tmplAsPNG, width, height and amplitude. applyGingivaTemplate later takes only
        /// the bytes and amplitude, not width or height.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus createGingivaTemplate(UInt64 teethMeshH, UInt64 baseMesh0H, UInt64 baseMesh1H, out byte[] tmplAsPNG, out Int32 width, out Int32 height, out float amplitude) => ABI.Core3D_WinRT.IAPIStaticsMethods.createGingivaTemplate(_objRef_global__Core3D_WinRT_IAPIStatics, teethMeshH, baseMesh0H, baseMesh1H, out tmplAsPNG, out width, out height, out amplitude);
        /// <summary>
        /// Takes tmplAsPNG and amplitude as returned by createGingivaTemplate, plus baseMeshH.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus applyGingivaTemplate(UInt64 teethMeshH, byte[] tmplAsPNG, float amplitude, UInt64 baseMeshH) => ABI.Core3D_WinRT.IAPIStaticsMethods.applyGingivaTemplate(_objRef_global__Core3D_WinRT_IAPIStatics, teethMeshH, tmplAsPNG, amplitude, baseMeshH);
        /// <summary>
        /// printDir, xyScale and xyAbsOfs are forwarded unchecked.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus shrinkMeshSegmentForPrinting(UInt64 meshH, Int32[] vs, float[] printDir, float xyScale, float xyAbsOfs) => ABI.Core3D_WinRT.IAPIStaticsMethods.shrinkMeshSegmentForPrinting(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, vs, printDir, xyScale, xyAbsOfs);
        /// <summary>
        /// thickn is a float, and bdrV0 is an Int32.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus addSlimMeshBottom(UInt64 meshH, float thickn, Int32 bdrV0) => ABI.Core3D_WinRT.IAPIStaticsMethods.addSlimMeshBottom(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, thickn, bdrV0);
        /// <summary>
        /// Takes upDir and height in place of thickn.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus addBlockMeshBottom(UInt64 meshH, float[] upDir, float height, Int32 bdrV0) => ABI.Core3D_WinRT.IAPIStaticsMethods.addBlockMeshBottom(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, upDir, height, bdrV0);
        /// <summary>
        /// All size parameters are floats forwarded unchecked, and instMeshH is supplied by the
        /// caller.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus createHoneyCombPatternInstance(float holeDiam, float infillThickn, float infillDepth, float perfDiam, float perfInterv, float zMargin, bool preview, UInt64 instMeshH) => ABI.Core3D_WinRT.IAPIStaticsMethods.createHoneyCombPatternInstance(_objRef_global__Core3D_WinRT_IAPIStatics, holeDiam, infillThickn, infillDepth, perfDiam, perfInterv, zMargin, preview, instMeshH);
        /// <summary>
        /// Takes instMeshH and shift, and returns layout and tf as out float[] arrays.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus computeInternalPrintStructureLayout(UInt64 meshH, Int32[] vs, UInt64 instMeshH, float[] shift, out float[] layout, out float[] tf) => ABI.Core3D_WinRT.IAPIStaticsMethods.computeInternalPrintStructureLayout(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, vs, instMeshH, shift, out layout, out tf);
        /// <summary>
        /// Takes the same meshH, vs, instMeshH and shift, plus wallThickn.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus insertInternalPrintStructure(UInt64 meshH, Int32[] vs, UInt64 instMeshH, float wallThickn, float[] shift) => ABI.Core3D_WinRT.IAPIStaticsMethods.insertInternalPrintStructure(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, vs, instMeshH, wallThickn, shift);
        /// <summary>
        /// Takes meshH and a GridBuffer. The support-structure calls that follow are all keyed by a
        /// UInt64 meshH.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus requestSupportStructure(UInt64 meshH, GridBuffer vol) => ABI.Core3D_WinRT.IAPIStaticsMethods.requestSupportStructure(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, vol);
        /// <summary>
        /// vLabels is a UInt32[] forwarded without a length check.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus setSupportStructureSceneComponents(UInt64 meshH, UInt32[] vLabels) => ABI.Core3D_WinRT.IAPIStaticsMethods.setSupportStructureSceneComponents(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, vLabels);
        /// <summary>
        /// preset and maxWeight are plain UInt32 values, and the remaining parameters are forwarded
        /// unchanged.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus setSupportStructureBuildParameters(UInt64 meshH, UInt32 preset, float diam, float tipLength, float penDepth, float angle, UInt32 maxWeight, float vertXBarDist, float xbarConnectR, bool avoidMesh) => ABI.Core3D_WinRT.IAPIStaticsMethods.setSupportStructureBuildParameters(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, preset, diam, tipLength, penDepth, angle, maxWeight, vertXBarDist, xbarConnectR, avoidMesh);
        /// <summary>
        /// Takes only meshH.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus initSupportStructureBuild(UInt64 meshH) => ABI.Core3D_WinRT.IAPIStaticsMethods.initSupportStructureBuild(_objRef_global__Core3D_WinRT_IAPIStatics, meshH);
        /// <summary>
        /// type is a plain UInt32, and sPs comes back through an out float[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus computeSupportPoints(UInt64 meshH, Int32[] selVs, Int32[] avoidVs, UInt32 type, float dist, float maxAngle, out float[] sPs) => ABI.Core3D_WinRT.IAPIStaticsMethods.computeSupportPoints(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, selVs, avoidVs, type, dist, maxAngle, out sPs);
        /// <summary>
        /// idx comes back as a UInt32, the type removeSupportPoint takes.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus addSupportPoint(UInt64 meshH, float[] p, UInt32 preset, out UInt32 idx) => ABI.Core3D_WinRT.IAPIStaticsMethods.addSupportPoint(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, p, preset, out idx);
        /// <summary>
        /// Takes meshH and the UInt32 idx.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus removeSupportPoint(UInt64 meshH, UInt32 idx) => ABI.Core3D_WinRT.IAPIStaticsMethods.removeSupportPoint(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, idx);
        /// <summary>
        /// Returns sIdc as UInt32[] and sPs as float[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus selectSupportPoints(UInt64 meshH, Int32[] vs, out UInt32[] sIdc, out float[] sPs) => ABI.Core3D_WinRT.IAPIStaticsMethods.selectSupportPoints(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, vs, out sIdc, out sPs);
        /// <summary>
        /// outputPs comes back through an out float[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus matchPointsToMeshSegment(UInt64 meshH, Int32[] vs, float[] inputPs, out float[] outputPs) => ABI.Core3D_WinRT.IAPIStaticsMethods.matchPointsToMeshSegment(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, vs, inputPs, out outputPs);
        /// <summary>
        /// Returns six arrays through out parameters, with eTypes as a byte[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus buildSupportStructure(UInt64 meshH, out float[] vs, out UInt32[] vIdc, out UInt32[] vPrs, out UInt32[] es, out byte[] eTypes, out UInt32[] eIdc) => ABI.Core3D_WinRT.IAPIStaticsMethods.buildSupportStructure(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, out vs, out vIdc, out vPrs, out es, out eTypes, out eIdc);
        /// <summary>
        /// Takes only meshH.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus cleanSupportStructure(UInt64 meshH) => ABI.Core3D_WinRT.IAPIStaticsMethods.cleanSupportStructure(_objRef_global__Core3D_WinRT_IAPIStatics, meshH);
        /// <summary>
        /// Takes only meshH.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus releaseSupportStructure(UInt64 meshH) => ABI.Core3D_WinRT.IAPIStaticsMethods.releaseSupportStructure(_objRef_global__Core3D_WinRT_IAPIStatics, meshH);

        /// <summary>
        /// compUp and compDown are forwarded unchecked.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus applyZCompensation(UInt64 meshH, float compUp, float compDown) => ABI.Core3D_WinRT.IAPIStaticsMethods.applyZCompensation(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, compUp, compDown);

        /// <summary>
        /// type is a string passed straight through, so any text compiles.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus suggestPrintOrientation(UInt64 meshH, string type, Int32[] vsInPrepl, float[] insDir, out float[] tf) => ABI.Core3D_WinRT.IAPIStaticsMethods.suggestPrintOrientation(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, type, vsInPrepl, insDir, out tf);
        /// <summary>
        /// dentureHs, aoTfs and hs are passed with no length comparison here, and resTfs comes back
        /// through an out float[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus fitDenturesToPlatform(UInt64[] dentureHs, float[] aoTfs, float[] hs, float w, float h, out float[] resTfs) => ABI.Core3D_WinRT.IAPIStaticsMethods.fitDenturesToPlatform(_objRef_global__Core3D_WinRT_IAPIStatics, dentureHs, aoTfs, hs, w, h, out resTfs);
        /// <summary>
        /// vFlags comes back as byte[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus detectOverhangsAndAirBubbleTraps(UInt64 meshH, float[] upDir, float[] connPs, float chR, out byte[] vFlags) => ABI.Core3D_WinRT.IAPIStaticsMethods.detectOverhangsAndAirBubbleTraps(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, upDir, connPs, chR, out vFlags);
        /// <summary>
        /// Returns suitVals and connP as out float[] arrays; type is a string passed as given.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus suggestItemConnectorPoint(UInt64 meshH, Int32[] vsInPrepl, string type, float connR, out float[] suitVals, out float[] connP) => ABI.Core3D_WinRT.IAPIStaticsMethods.suggestItemConnectorPoint(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, vsInPrepl, type, connR, out suitVals, out connP);
        /// <summary>
        /// exitP comes back through an out float[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus suggestConnectorChannelDir(UInt64 meshH, float[] connP, out float[] exitP) => ABI.Core3D_WinRT.IAPIStaticsMethods.suggestConnectorChannelDir(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, connP, out exitP);
        /// <summary>
        /// type is a string, and tf comes back through an out float[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus suggestItemOrientation(UInt64 meshH, string type, Int32[] vsInPrepl, float[] connPs, float[] chDir, float maxHeight, float minChLength, out float[] tf) => ABI.Core3D_WinRT.IAPIStaticsMethods.suggestItemOrientation(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, type, vsInPrepl, connPs, chDir, maxHeight, minChLength, out tf);
        /// <summary>
        /// numPlun is a UInt32, and tfs comes back through an out float[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus suggestPlungerLayout(UInt64[] meshHs, float[] otfs, float[] chDirs, float chR, float maxHeight, float plunR, UInt32 numPlun, out float[] tfs) => ABI.Core3D_WinRT.IAPIStaticsMethods.suggestPlungerLayout(_objRef_global__Core3D_WinRT_IAPIStatics, meshHs, otfs, chDirs, chR, maxHeight, plunR, numPlun, out tfs);
        /// <summary>
        /// sscheme is an Int32[], and mulPlunLayout comes back through an out float[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus suggestMultiPlungerLayout(UInt64[] itemsPerPlun, float[] layoutsPerPlun, Int32[] sscheme, float plunR, float muffleR, out float[] mulPlunLayout) => ABI.Core3D_WinRT.IAPIStaticsMethods.suggestMultiPlungerLayout(_objRef_global__Core3D_WinRT_IAPIStatics, itemsPerPlun, layoutsPerPlun, sscheme, plunR, muffleR, out mulPlunLayout);
        /// <summary>
        /// prepPlH is an input with no out parameter.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus estimatePreparationLine(UInt64 meshH, UInt64 prepPlH) => ABI.Core3D_WinRT.IAPIStaticsMethods.estimatePreparationLine(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, prepPlH);
        /// <summary>
        /// dipIntoPlun is forwarded as given, and destMeshH is supplied by the caller.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus drawConnectorChannel(UInt64 meshH, Int32[] vsInPrepl, float[] connP0, float[] connP1, float r, float taperAngle, bool dipIntoPlun, UInt64 destMeshH) => ABI.Core3D_WinRT.IAPIStaticsMethods.drawConnectorChannel(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, vsInPrepl, connP0, connP1, r, taperAngle, dipIntoPlun, destMeshH);
        /// <summary>
        /// meshWasModified comes back as an out bool that is separate from the eStatus.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus preparePrintItemMesh(UInt64 meshH, out bool meshWasModified) => ABI.Core3D_WinRT.IAPIStaticsMethods.preparePrintItemMesh(_objRef_global__Core3D_WinRT_IAPIStatics, meshH, out meshWasModified);
        /// <summary>
        /// plungerHs and plungerCtrs are passed with no length comparison here.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus mergeT4ASetup(UInt64[] plungerHs, UInt64 baseH, float[] plungerCtrs, UInt64 setupH) => ABI.Core3D_WinRT.IAPIStaticsMethods.mergeT4ASetup(_objRef_global__Core3D_WinRT_IAPIStatics, plungerHs, baseH, plungerCtrs, setupH);
        /// <summary>
        /// code is a byte and systemType an int (the same type as Int32). h comes back as the
        /// UInt32 that the abutment calls below take as abutmH.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus registerAbutment(byte code, float diam, int systemType, out UInt32 h) => ABI.Core3D_WinRT.IAPIStaticsMethods.registerAbutment(_objRef_global__Core3D_WinRT_IAPIStatics, code, diam, systemType, out h);
        /// <summary>
        /// lhRankedAbutmHs comes back as UInt32[], the same element type registerAbutment returns.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus detectAbutment(UInt64 jawMeshH, float[] p, float[] viewDir, out UInt32[] colors, out UInt32[] lhRankedAbutmHs) => ABI.Core3D_WinRT.IAPIStaticsMethods.detectAbutment(_objRef_global__Core3D_WinRT_IAPIStatics, jawMeshH, p, viewDir, out colors, out lhRankedAbutmHs);
        /// <summary>
        /// Returns three float out values: lhSystem, lhRadius and lhCode.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus getAbutmentLikelihood(UInt32 abutmH, out float lhSystem, out float lhRadius, out float lhCode) => ABI.Core3D_WinRT.IAPIStaticsMethods.getAbutmentLikelihood(_objRef_global__Core3D_WinRT_IAPIStatics, abutmH, out lhSystem, out lhRadius, out lhCode);
        /// <summary>
        /// tf comes back through an out float[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus getAbutmentBestFitPose(UInt32 abutmH, UInt64 abutmRefMeshH, out float[] tf) => ABI.Core3D_WinRT.IAPIStaticsMethods.getAbutmentBestFitPose(_objRef_global__Core3D_WinRT_IAPIStatics, abutmH, abutmRefMeshH, out tf);
        /// <summary>
        /// perVertexErrors comes back through an out float[].
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus evaluateAbutmentFit(UInt64 abutmRefMeshH, float[] tf, out float[] perVertexErrors) => ABI.Core3D_WinRT.IAPIStaticsMethods.evaluateAbutmentFit(_objRef_global__Core3D_WinRT_IAPIStatics, abutmRefMeshH, tf, out perVertexErrors);
        /// <summary>
        /// pose and distToGum are forwarded unchecked.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus cutOutAbutment(UInt64 abutmRefMeshH, float[] pose, float distToGum) => ABI.Core3D_WinRT.IAPIStaticsMethods.cutOutAbutment(_objRef_global__Core3D_WinRT_IAPIStatics, abutmRefMeshH, pose, distToGum);
        /// <summary>
        /// Takes no UInt64 at all, and pInner and pOuter come back as out float[] arrays.
        /// </summary>
        public static unsafe global::Core3D_WinRT.eStatus abutmentCodeLetterPlacement(float[] p0, float[] dir, float maxDist, out float[] pInner, out float[] pOuter) => ABI.Core3D_WinRT.IAPIStaticsMethods.abutmentCodeLetterPlacement(_objRef_global__Core3D_WinRT_IAPIStatics, p0, dir, maxDist, out pInner, out pOuter);
    }
}
