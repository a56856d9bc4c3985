/*
 * Reads and writes translations and display names by category and short name; SetTranslations
 * takes both a list and its JSON counterpart, and GetDisplayName takes the JSON display name with
 * an optional null default.
 */
using Dental.Utils.WorkTypes.Json;
using System.Collections.Generic;

namespace Dental.Utils.WorkTypes.ExternalResources.Interfaces
{
    public interface IExternalTranslation
    {
        List<Translation> SetTranslations(string category, string shortName, List<Translation> translations, List<Translation> translationsJson);
        List<Translation> GetTranslations(string category, string shortName);
        string GetDisplayName(string category, string shortName, string displayNameJson, string defaultData = null);
        string SetDisplayName(string category, string shortname, string displayName, string defaultData);

    }
}
