namespace Dental.Utils.Core
{
    /// <summary>
    /// File names, extensions, folder names, zip entry names and settings keys shared by the
    /// program. Extensions include their leading dot; settings keys end with the separator that
    /// the appended ID follows.
    /// </summary>
    public static class Constants
    {
        #region Project files

        public const string MANAGER_PROJECT_FILE_NAME = "project";
        public const string MANAGER_PROJECT_FILE_EXTENSION = ".manager360";
        public const string DENTAL_PROJECT_FILEEXTENSION = ".dentalProject";
        public const string CONSTRUCTION_INFO_FILEEXTENSION = ".constructionInfo";
        public const string MODEL_INFO_FILEEXTENSION = ".modelInfo";
        public const string IMPLANTPLANNING_INFO_FILEEXTENSION = ".implantPlanningInfo";
        public const string SURGICAL_GUIDE_INFO_FILEEXTENSION = ".surgicalGuideInfo";
        public const string IMPLANT_POSITION_FILEEXTENSION = ".implantPosition";
        public const string THREESHAPEORDERFILE_INFO_FILEEXTENSION = ".xml";
        public const string WORKTYPE_DEFINITION_EXTENSION = ".wtd";
        public const string DEFAULT_THUMBNAIL_FILEEXTENSION = ".png";
        public const string DEFAULT_THUMBNAIL_FILE = "thumbnail" + DEFAULT_THUMBNAIL_FILEEXTENSION;
        /// <summary>Marks a project written by a newer program version.</summary>
        public const string FUTURE_FILEEXTENSION = ".future";
        /// <summary>Zero-length marker beside a file that was printed, or whose result was precomputed.</summary>
        public const string PRINTED_EXTENSION = ".printed";
        public const string PRECOMPUTED_EXTENSION = ".precomputed";
        public const string BAK_EXTENSION = ".bak";
        public const string USER_IMPORTED_PREFIX = "imported_";

        public const string XML_PRINT_REQUEST_EXTENSION_CAD = ".cad.printrequest.xml";
        public const string XML_PRINT_REQUEST_EXTENSION_CAM = ".cam.printrequest.xml";
        public const string JSON_PRINT_REQUEST_EXTENSION_CAD = ".cad.printrequest.json";
        public const string JSON_PRINT_REQUEST_EXTENSION_CAM = ".cam.printrequest.json";

        #endregion

        #region Folders and settings files

        public const string PATH_TO_MANAGER_PROJECTS = "Projects";
        public const string PATH_TO_ARCHIVED_PROJECTS = "Archive";
        public const string PATH_TO_SETTINGS = "Settings";
        public const string PATH_TO_EXTERNAL_WORKTYPE_LIBRARIES = "WorktypeLibraries";
        public const string LIBRARIES_FOLDER = "AppLibrary";
        public const string LIBRARIES_ENTRY_POINT_FILE = "libraries.json";
        /// <summary>
        /// The libraries are read from the installed library folder; no library server is named
        /// here.
        /// </summary>
        public const string LIBRARY_URL_BASE = "ms-appx:///" + LIBRARIES_FOLDER;
        public const string FILE_SETTINGS_FAVORITE = "favorites.json";
        public const string ERROR_LOGFILE_FEEDBACKFILE = "feedback.log";

        #endregion

        #region Zip entries of a saved state

        public const string ZIP_JSON_ENTRY = "state.json";
        public const string ZIP_BINARY_ENTRY = "state.bin";
        public const string ZIP_CORE_ENTRY = "core.bin";
        public const string ZIP_STATE_ENTRY = "state";
        public const string ZIP_LOG_ENTRY = "log.txt";
        /// <summary>External entries are named this plus "_" and a running number.</summary>
        public const string ZIP_EXTERNAL_ENTRY = "external";

        #endregion

        #region Settings keys

        public const string KEY_DEFAULT_WORKTYPE_CONFIG = "DefaultWorktypeConfig";
        public const string KEY_WORKTYPE_CAD_PREFIX = "WorktypeCAD_";
        public const string KEY_CAM_PREFIX = "CAM_";
        public const string KEY_CAM_FOLDER_PREFIX = "CAMFolder_";
        public const string KEY_EXPORT_PREFIX = "Export_";
        public const string KEY_SCANNER_PREFIX = "Scanner_";
        public const string KEY_MODELCREATOR_PREFIX = "ModelCreator_";

        #endregion

        #region Export options

        public const string ENCODE_EXPORT_DENTALPROJECT = "DentalProject";
        public const string ENCODE_EXPORT_IMPLANTPOSITION = "ImplantPosition";
        public const string ENCODE_EXPORT_MARKER = "Marker";
        public const string ENCODE_EXPORT_ORIGINALSCAN = "OriginalScan";
        public const string ENCODE_EXPORT_STENCILEDSCAN = "StenciledScan";

        #endregion

        /// <summary>Placeholder text for a material property that has no value.</summary>
        public const string MATERIALPROPERTY_NOTDEFINED_PLACEHOLDER = "-";

        public const int SERVER_POLL_INTERVALL_MSEC = 30000;
    }
}
