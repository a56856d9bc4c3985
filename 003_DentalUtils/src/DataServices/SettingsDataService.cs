/*
 * Keeps per-user preferences in the app's local settings: the default work type library id, a
 * default CAD id for each work type, a folder path for each CAM id and the last chosen material
 * category. Keys are built from constant prefixes plus an id or a work type short name. Most
 * setters remove the old key before adding the new value. Reading a work type's CAD default also
 * moves values saved under the older id-based key over to the short-name key.
 */
using static Dental.Utils.Core.Constants;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Windows.Storage;
using Dental.Utils.Library;
using Dental.Utils.Library.ExternalApps;
using Microsoft.UI;
using Windows.Foundation.Metadata;
using Dental.Utils.WorkTypes.Json;

namespace Dental.Utils.DataServices;

public class SettingsDataService : SettingsStoreBase
{
    // Instance of the settings container
    static SettingsDataService()
    {
        // The static constructor points the base class's shared container at the local settings
        // store before any static member of this class is used.
        SettingsContainer = ApplicationData.Current.LocalSettings;
    }

    /// <summary>
    /// Save the default work type library
    /// </summary>
    public static void SaveDefaultWorkTypeLibrary(Guid id)
    {
        RemoveSetting(KEY_DEFAULT_WORKTYPE_CONFIG);
        AddSetting(KEY_DEFAULT_WORKTYPE_CONFIG, id);
    }

    /// <summary>
    /// get default work type library
    /// </summary>
    public static Guid GetDefaultWorkTypeLibrary()
    {
        // The value is read as object and then cast, so a missing key gives Guid.Empty, while a
        // stored value that is not a Guid would throw on the cast.
        object result = Get<object>(KEY_DEFAULT_WORKTYPE_CONFIG);
        if (result == null)
        {
            return Guid.Empty;
        }
        return (Guid)result;
    }

    private static string GetWorkTypeKey(WorkType workType)
    {
        // Legacy key form: prefix plus the work type's Guid id, so each library's copy of a work
        // type had its own entry.
        return KEY_WORKTYPE_CAD_PREFIX + workType.Id.ToString();
    }

    private static string GetWorkTypeKeyV2(WorkType workType)
    {
        // Current key form: prefix plus the short name, so work types with the same short name in
        // different libraries share one CAD default.
        return KEY_WORKTYPE_CAD_PREFIX + workType.ShortName;
    }

    private static string GetCAMFolderKey(Guid camID)
    {
        return KEY_CAM_FOLDER_PREFIX + camID.ToString();
    }

    public static void AddDefaultCADForWorkType(Guid cadID, WorkType workType)
    {
        RemoveDefaultCADForWorkType(workType);
        AddSetting(GetWorkTypeKeyV2(workType), cadID);
    }

    public static void RemoveDefaultCADForWorkType(WorkType workType)
    {
        RemoveSetting(GetWorkTypeKeyV2(workType));
    }

    public static void AddCAMFolderSetting(Guid camID, string path)
    {
        RemoveCAMFolderSetting(camID);
        AddSetting(GetCAMFolderKey(camID), path);
    }

    public static void RemoveCAMFolderSetting(Guid camID)
    {
        RemoveSetting(GetCAMFolderKey(camID));
    }

    public static string GetCAMFolderSetting(CAM cam)
    {
        if (cam == null)
        {
            return string.Empty;
        }

        // A missing key comes back as null and is turned into an empty string.
        var val = Get<string>(GetCAMFolderKey(cam.Id));
        if (val == null)
        {
            return "";
        }

        return val;
    }

    public static Guid GetDefaultCADForWorkType(WorkType workType)
    {
        string key = GetWorkTypeKeyV2(workType);
        var val = Get<Guid?>(key);
        if (val == null)
        {
            // No short-name entry exists yet, so values saved under the legacy keys of every
            // enabled work type with this short name are looked up.
            var enabledTypes = WorktypeConfigDataService.GetAllEnabledWorkTypes();
            // legacy conversion
            var libsWtypes = enabledTypes
                .Where(w => w.ShortName == workType.ShortName);

            // find legacy id's for active worktype libraries and convert them
            foreach (var oldWType in libsWtypes)
            {
                key = GetWorkTypeKey(oldWType);
                val = Get<Guid?>(key);
                if (val != null)
                {
                    // The legacy key is removed once it has been copied, so each old entry is
                    // converted only one time.
                    RemoveSetting(key);
                    AddDefaultCADForWorkType(val.Value, oldWType);
                }
            }

            // Guid.Empty is returned even when a legacy value was just moved; the converted value
            // is only returned on the next call.
            return Guid.Empty;
        }

        return val.Value;
    }

    public static void SetLastSelectedMaterialCategory(Guid type)
    {
        SetValue("MaterialCategoryID", type);
    }

    public static Guid? GetLastSelectedMaterialCategory()
    {
        var val = Get<Guid?>("MaterialCategoryID");
        if (val != null)
        {
            return val.Value;
        }

        // Without a stored value a fixed category id is returned, so this method never actually
        // returns null despite its nullable type.
        return new Guid("46C7FD68-126E-4722-B490-D67C58ECCE26");
    }
}
