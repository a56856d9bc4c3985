using System;

namespace Dental.Utils.SuiteAPI.RequestModels.License;

public class CheckV1
{
    public string  ModuleKey  { get; set; }
    /// <summary>
    /// Callers fill this from Resources.AppVersion when no version is given.
    /// </summary>
    public Version ModuleVersion { get; set; }
    /// <summary>If we're looking for module(s) that might be set outside the given hash, we need to specify
    /// which modules to check. This is because some other modules might be branded based on the FREE licenses
    /// in this module.</summary>
    public string? ModulesToCheck { get; set; } = null;
} 
