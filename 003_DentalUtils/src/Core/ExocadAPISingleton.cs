/*
 * Wraps one shared API client for a hardware dongle, created lazily through a nested class and
 * pointed at an activator executable under the install folder. Most methods lock on that client
 * while they query connection state, serial, info XML or module lists, and turn null results into
 * empty values. The credential-based methods replace the shared client with one built from an id
 * and secret, so every later call uses that new client. ActivateModule logs each outcome and
 * returns the activation ID only when the status reads 200.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dental.Utils.Core.IO;
using ExocadAPI;

namespace Dental.Utils.Core;

[Singleton]
public class ExocadAPISingleton
{
    #region singleton
    public static ExocadAPISingleton Instance => Nested.SingletonInstance;

    private readonly string? _exePath;
    private API _api;
    
    private ExocadAPISingleton()
    {
        // The executable path is built once here, and the credential-based methods reuse it each
        // time they rebuild the client.
        var dongleActivatorPath = Path.Combine(DataStorage.InstalledLocation.Path, "AppLibrary\\library\\ExocadExe\\DentalCADDongleActivator.exe");
        _exePath = dongleActivatorPath;
        _api = new API(_exePath);
    }
    #region nested_singleton
    private class Nested
    {
        // Explicit static constructor to tell C# compiler
        // not to mark type as beforefieldinit
        static Nested()
        {
        }

        public Nested()
        {
        }
    
        internal static readonly ExocadAPISingleton SingletonInstance = new();
    }
    #endregion // nested_singleton
    #endregion singleton
    
    #region methods
    public bool IsDongleConnected() {
        lock (_api)
        {
            return _api.IsDongleConnected();
        }
    }
    
    public string GetDongleKey()
    {
        lock (_api)
        {
            return _api.GetDongleSerial() ?? string.Empty;
        }
    }

    public string GetDongleInfo()
    {
        lock (_api)
        {
            return _api.GetDongleInfoXML() ?? string.Empty;
        }
    }

    /// <summary>
    /// Joins the modules into one semicolon-separated string, using the numeric ID when a name is
    /// null or empty; for example, a module named A and an unnamed module 7 give "A;7".
    /// </summary>
    public string ActiveDongleModules()
    {
        var modules = _api.GetDongleModulesDirectly();
        modules ??= new List<ExocadAPI.Models.ModuleInfo>();
        var modulesString = new List<string>();
        foreach (var module in modules)
        {
            if (string.IsNullOrEmpty(module.ModuleName))
            {
                modulesString.Add(module.ModuleId.ToString());
            }
            else
            {
                modulesString.Add(module.ModuleName);    
            }
        }
        
        return string.Join(';', modulesString);
    }
    
    public bool IsDongleModuleActivated(int moduleId, string id, string secret)
    {
        API api;
        lock (_api)
        {
            // The field is replaced inside the lock and a local reference is kept, so the query
            // below runs outside the lock on the client just built.
            api = _api = new API(id, secret, _exePath);
        }
        
        var modules = api.GetActiveModules();
        modules ??= new List<ExocadAPI.Models.ExoPortalDongleModuleInfo>();
        // A module matches when its ID converts to the given number; a null ID becomes 0 through
        // GetValueOrDefault, so a moduleId of 0 matches modules that have no ID.
        return modules.Any(m => (m.ModuleId != null ? Conversions.AsInt(m.ModuleId) : default(int?)).GetValueOrDefault() == moduleId);
    }
    
    public bool IsDongleModuleActivatedQuick(int id)
    {
        List<ExocadAPI.Models.ModuleInfo> modules;
        lock (_api)
        {
            // Reads modules straight from the dongle without credentials, and a null list becomes
            // empty, so Any returns false.
            modules = _api.GetDongleModulesDirectly() ?? [];
        }

        return modules.Any(m => m.ModuleId == id);
    }

    public string? ActivateModule(int moduleId, string id, string secret)
    {
        API api;
        lock (_api)
        {
            api = _api = new API(id, secret, _exePath);
        }
        
        var result = api.ActivateModule(moduleId);
        if (result == null)
        {
            RunningLog.Instance.WriteLine("Exocad module activation error: Portal call failed.");
            return null;
        }
        
        RunningLog.Instance.WriteLine("Exocad module activation result: {0}", result.Status);
        const string successStatus = "200";
        // Status is compared through its string form, so only a value that prints as 200 counts as
        // success; any other value is logged by case and returns null.
        if (!string.Equals(successStatus, result.Status.ToString()))
        {
            switch (result.Status)
            {
                case -1:
                    RunningLog.Instance.WriteLine("Exocad module activation error: Authorization issue", result.Status.ToString());
                    break;
                case -2:
                    RunningLog.Instance.WriteLine("Exocad module activation error: Fetching dongle modules from server issue", result.Status.ToString());
                    break;
                case -3:
                    RunningLog.Instance.WriteLine("Exocad module activation error: Given module not found on the server for this dongle", result.Status.ToString());
                    break;
                case 0:
                    RunningLog.Instance.WriteLine("Exocad module activation error: Given module not found on the server for this dongle", result.Status.ToString() + result.Data?.ID);
                    break;
                default:
                    RunningLog.Instance.WriteLine("Exocad module activation error: {0}", result.Status.ToString());
                    break;
            }
            return null;
        }

        // On success a missing data ID gives an empty string, which callers can tell apart from
        // the null returned on failure.
        return result.Data?.ID ?? string.Empty;
    }
    #endregion methods
    
}
