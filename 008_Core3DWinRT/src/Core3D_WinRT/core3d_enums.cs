namespace Core3D_WinRT
{
  /// <summary>
  /// Codes pack fields into a 32-bit value. Bits 28-30 hold the severity, bits 24-27 the group,
  /// bits 16-23 the scope, and the low 16 bits a detail number. Test a field with a mask, not with
  /// equality, because codes combine several fields.
  /// </summary>
  [WinRT.WindowsRuntimeTypeAttribute("Core3D_WinRT")]
  [WinRT.WinRTExposedTypeAttribute(typeof(WinRT.EnumTypeDetails<eStatus>))]
  public enum eStatus
  {
    /// <summary>
    /// Zero has no severity, group or scope bits, so every mask test on Success yields 0.
    /// </summary>
    Success = 0, ///< Value for success.
    Warning = 0x1 << 28, ///< Value for warning.
    Failure = 0x2 << 28, ///< Value for failure.
    /// <summary>
    /// 0x4 &lt;&lt; 28 is 0x40000000. The severities stop below bit 31, so every code stays a
    /// positive int.
    /// </summary>
    Error = 0x4 << 28, ///< Value for error.

    /// <summary>
    /// IO sits in the group bits and is added on top of a scope. For example,
    /// DentalObject_FileReading_Error is 0x40000000 | 0x01000000 | 0x00200000 | 0x06 = 0x41200006.
    /// </summary>
    IO = 0x1 << 24, ///< Value for IO operation.

    /// <summary>
    /// This covers 0x70000000. Compare (code &amp; SeverityMask) with Warning, Failure or Error to
    /// read the severity.
    /// </summary>
    SeverityMask = Warning | Failure | Error, ///< Mask for severity type.
    GroupMask = 0xf << 24, ///< Mask for group identification (scope, IO, 3rd party libraries etc).
    /// <summary>
    /// This covers 0x00FF0000. It includes both the scopes shifted by 20 (General, DentalObject,
    /// Polyline, Mesh) and those shifted by 16 (OpenMesh, Abutment, ThreadSafety, DentalModule).
    /// Each scope is a single bit, so the two sets never overlap.
    /// </summary>
    ScopeMask = 0xff << 16, ///< Mask for scope.

    /// <summary>
    /// Each scope takes its own bit. Adding a scope means picking an unused bit inside ScopeMask.
    /// </summary>
    GeneralScope = 0x1 << 20,

    /// <summary>
    /// For example, General_IndexOutOfBounds_Error is 0x40000000 | 0x00100000 | 0x05 = 0x40100005.
    /// </summary>
    General_OutOfMemory_Error = Error | GeneralScope | 0x01, ///< Error caused by failed memory allocation.
    General_Internal_Error = Error | GeneralScope | 0x02, ///< Internal error.
    General_NotImplemented_Error = Error | GeneralScope | 0x03, ///< Error code for function calls not implemented.
    General_InvalidEnumValue_Error = Error | GeneralScope | 0x04, ///< Error code for invalid enumeration value.
    General_IndexOutOfBounds_Error = Error | GeneralScope | 0x05, ///< Error code for indices out of valid bounds.
    /// <summary>
    /// This has the same scope and detail number as the error above and differs only in severity.
    /// Stripping the severity bits therefore maps a warning and its matching error to the same
    /// value.
    /// </summary>
    General_IndexOutOfBounds_Warning = Warning | GeneralScope | 0x05,
    General_MissingData_Error = Error | GeneralScope | 0x06, ///< Error code for missing data.
    General_NullPtrInput_Error = Error | GeneralScope | 0x07, ///< Error code cased by a function call with null pointer.
    General_InputData_Error = Error | GeneralScope | 0x08, ///< Input is ill posed or contains improper / unsupported data.
    /// <summary>
    /// This shares detail 0x08 with General_InputData_Error but means something else. A detail
    /// number is only meaningful together with its severity.
    /// </summary>
    General_InvalidResult_Warning = Warning | GeneralScope | 0x08, ///< Result of operation is questionable.
    General_NewerFormat_Error = Error | GeneralScope | 0x09, ///< Loaded data is of newer format.
    General_FunctionCall_Error = Error | GeneralScope | 0x0a, ///< There happened an error within a function call - no further classification possible.
    General_FunctionCall_Warning = Warning | GeneralScope | 0x0a,
    General_InvalidPreconditions_Error = Error | GeneralScope | 0x0b, ///< Error code if preconditions of function call are not satisfied.
    General_ProblematicUserInput_Warning = Warning | GeneralScope | 0x0c, ///< Input is improper, maybe the user wants to change this.
    General_DoNotSave_Warning = Warning | GeneralScope | 0x0d, ///< Save operations are not recommended with objects with this warning.
    General_InterruptedProc_Warning = Warning | GeneralScope | 0x0e, ///< Procedure has been interrupted. See additional docu for details.
    General_InterruptedProc_Error = Error | GeneralScope | 0x0e, ///< Procedure has been interrupted. See additional docu for details.
    General_PartiallyFailedProc_Warning = Warning | GeneralScope | 0x0f, ///< Procedure failed partially. See documentation for details.

    DentalObjectScope = 0x2 << 20,

    DentalObject_NotExisting_Error = Error | DentalObjectScope | 0x01,
    DentalObject_NotExisting_Warning = Warning | DentalObjectScope | 0x02,
    DentalObject_WrongType_Error = Error | DentalObjectScope | 0x03,
    DentalObject_UndefinedType_Error = Error | DentalObjectScope | 0x04,
    DentalObject_GroupAbuse_Error = Error | DentalObjectScope | 0x05,
    DentalObject_FileReading_Error = Error | IO | DentalObjectScope | 0x06,
    DentalObject_Serialization_Error = Error | IO | DentalObjectScope | 0x07,
    DentalObject_ExceededMemoryLimits_Error = Error | DentalObjectScope | 0x08,
    DentalObject_NoMeshAssociated_Error = Error | DentalObjectScope | 0x09,
    DentalObject_RunOutOfIndices_Error = Error | DentalObjectScope | 0x0a,
    DentalObject_ObservedLinkingCycle_Error = Error | DentalObjectScope | 0x0b,
    DentalObject_FileWriting_Error = Error | DentalObjectScope | 0x0c,
    DentalObject_InputNullObject_Warning = Warning | DentalObjectScope | 0x0D,
    DentalObject_IsFixed_Warning = Warning | DentalObjectScope | 0x0E, 

    PolylineScope = 0x4 << 20,

    Polyline_NotRefined_Error = Error | PolylineScope | 0x01,
    Polyline_NotRefined_Warning = Warning | PolylineScope | 0x01,
    Polyline_NotRefinable_Error = Error | PolylineScope | 0x02,
    Polyline_CannotManipulateRefined_Warning = Warning | PolylineScope | 0x03,
    Polyline_IndexOutOfBounds_Warning = Warning | PolylineScope | 0x04,
    Polyline_IndexOutOfBounds_Error = Error | PolylineScope | 0x04,
    Polyline_CorruptedPointLinks_Error = Error | PolylineScope | 0x05,
    Polyline_PointHandlesChanged_Warning = Warning | PolylineScope | 0x06,
    Polyline_Degenerated_Error = Error | PolylineScope | 0x07,
    Polyline_NoMeshAssociation_Error = Error | PolylineScope | 0x08,
    Polyline_SelfIntersection_Error = Error | PolylineScope | 0x09,
    Polyline_SelfIntersection_Warning = Warning | PolylineScope | 0x09,

    MeshScope = 0x8 << 20,

    Mesh_Internal_Error = Error | MeshScope | 0x01, ///< Internal error.
    Mesh_IsEmpty_Error = Error | MeshScope | 0x02, ///< Mesh does not contain any data.
    Mesh_IsNotTriangular_Error = Error | MeshScope | 0x03, ///< Mesh is not triangular.
    Mesh_OutOfRangeTransform_Warning = Warning | MeshScope | 0x04, ///< Transformation has no effect.
    /// <summary>
    /// This has the same detail number as Mesh_RayIntersection_Error. Only the Failure or Error bit
    /// tells the two apart.
    /// </summary>
    Mesh_RayIntersection_Failure = Failure | MeshScope | 0x05, ///< Error code if computation of ray / mesh intersection delivers no result.
    Mesh_RayIntersection_Error = Error | MeshScope | 0x05, ///< Error code if computation of ray / mesh intersection delivers no result.
    Mesh_Search_Error = Error | MeshScope | 0x06, ///< Error code if KD tree search was not successful.
    Mesh_PathFinding_Error = Error | MeshScope | 0x07, ///< Error code if path finding was not successful.
    Mesh_BuildKDTree_Error = Error | MeshScope | 0x08, ///< Error code if KD tree construction failed.
    Mesh_BuildKDTree_Warning = Warning | MeshScope | 0x09, ///< Warning code if KD tree construction succeeded, but quality is not optimal.
    Mesh_PreserveIndexConsistency_Failure = Failure | MeshScope | 0x0a, ///< Failure code if mesh does not preserve index consistency (and shouldn't).
    Mesh_BuildFLANN_Error = Error | MeshScope | 0x0b, ///< Error code if FLANN tree construction failed.
    Mesh_BuildFLANN_Warning = Warning | MeshScope | 0x0B, ///< Warning code if FLANN tree construction succeeded, but quality is not optimal.
    Mesh_HasHoles_Error = Error | MeshScope | 0x0C, ///< Error code if mesh still has holes in the surface, so that a unique definition of inside or outside is impossible.
    Mesh_HasHoles_Warning = Warning | MeshScope | 0x0C, ///< Warning code if mesh still has holes in the surface, so that a unique definition of inside or outside is possibly impossible.
    Mesh_PoorAlignment_Warning = Warning | MeshScope | 0x0D, ///< Warning code if mesh alignment is of poor quality.
    Mesh_ProjectionPath_Error = Error | MeshScope | 0x0E, ///< Error code if mesh search on projection path fails.
    Mesh_FloodFillSegmentationLeak_Error = Error | MeshScope | 0x0F, ///< Error code if mesh segmentation fails by flood fill leak, no extremal point found for flooding ended.
    Mesh_InvalidIndex_Error = Error | MeshScope | 0x10, ///< Error code if an invalid index number in the mesh data has been detected.
    Mesh_IsTooThin_Warning = Warning | MeshScope | 0x11, ///< Warning code if mesh arises from mesh segmentation, is too thin - repair attempt possibly needed / fails.

    /// <summary>
    /// Bits 16-19 are scopes, not detail numbers. Detail numbers must stay in the low 16 bits, or
    /// they would change the scope.
    /// </summary>
    OpenMeshScope = (0x01 << 16),

    OpenMesh_Internal_Error = Error | OpenMeshScope | 0x01,
    OpenMesh_STLReading_Error = Error | IO | OpenMeshScope | 0x02, ///< Error while reading STL file with open mesh library.
    OpenMesh_OMReading_Error = Error | IO | OpenMeshScope | 0x03, ///< Error while reading OpenMesh file with open mesh library.
    OpenMesh_STLWriting_Error = Error | IO | OpenMeshScope | 0x04, ///< Error while writing STL file with open mesh library.
    OpenMesh_OMWriting_Error = Error | IO | OpenMeshScope | 0x05, ///< Error while writing OpenMesh file with open mesh library.
    OpenMesh_InvalidHandle_Error = Error | OpenMeshScope | 0x06, ///< Error when trying to use invalid vertex or face handle.
    OpenMesh_UpdateNormals_Error = Error | OpenMeshScope | 0x07, ///< Error when updating normals.

    AbutmentScope = 0x2 << 16,

    Abutment_CodeDetection_Failure = Failure | AbutmentScope | 0x01, ///< Failure if code of abutment cannot be computed.
    Abutment_Localization_Failure = Failure | AbutmentScope | 0x02, ///< Failure if automatic localization fails, as e.g. indicated by too small (weak) eigenvector negentropy.
    Abutment_Registration_Failure = Failure | AbutmentScope | 0x03, ///< Failure if registration of models fails.

    ThreadSafetyScope = 0x04 << 16,

    ThreadSafety_OngoingMeshProcessing_Error = Error | ThreadSafetyScope | 0x01,
    ThreadSafety_AccessToLockedObject_Error = Error | ThreadSafetyScope | 0x02,
    ThreadSafety_AccessToLockedObject_Warning = Warning | ThreadSafetyScope | 0x02,

    DentalModuleScope = 0x8 << 16,

    /// <summary>
    /// The value lies in bit 19, which is inside ScopeMask but outside GroupMask.
    /// </summary>
    DentalModule_WrongType_Error = Error | DentalModuleScope | 0x01 ///< Access to data type not supported by dental module.
  };
}

namespace Core3D_WinRT
{
  /// <summary>
  /// Fit ratings use single bits at positions 28-30, the same positions as the severity bits in
  /// eStatus. They are a separate type and are not eStatus codes.
  /// </summary>
  [WinRT.WindowsRuntimeTypeAttribute("Core3D_WinRT")]
  [WinRT.WinRTExposedTypeAttribute(typeof(WinRT.EnumTypeDetails<eTeethmasterFitInfo>))]
  public enum eTeethmasterFitInfo
  {
    /// <summary>
    /// These are distinct bits, so a combined value can hold more than one rating. Test each one
    /// with a bitwise AND.
    /// </summary>
    Suitable = 0x01 << 28,
    NotSuitable = 0x02 << 28,
    AlmostSuitable = 0x04 << 28
  };
}
