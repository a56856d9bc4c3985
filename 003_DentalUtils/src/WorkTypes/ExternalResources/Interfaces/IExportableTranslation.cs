/*
 * Exports translations as a dictionary of string dictionaries, taking a boolean named dirty.
 */
using System.Collections.Generic;

namespace Dental.Utils.WorkTypes.ExternalResources.Interfaces
{
    public interface IExportableTranslation
    {
        Dictionary<string, Dictionary<string, string>> ExportTranslations(bool dirty);
    }
}
