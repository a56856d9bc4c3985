/*
 * Checks that the libraries a selected module requires are present by handing its required-library
 * list and shortcut to OptionalPackages; a null module is only logged and skipped.
 */
using Dental.Utils.LibraryReaders;
using Dental.Utils;
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Dental.CAD.XMLUtils;
using Dental.Utils.XMLUtils;
using Dental.Utils.Core;

namespace Dental.CAD.Manager
{
    internal static class ModuleManager
    {
        public static async Task VerifyRequiredLibraries(XMLModuleConfiguration selectedModule)
        {
            if (selectedModule == null)
            {
                RunningLog.Instance.WriteLine("Module information was not found!");
                return;
            }

            // RequiredLibraries may be null, in which case a null list is passed on unchanged.
            List<XMLRequiredLibrary> reqLibraryList = selectedModule?.RequiredLibraries?.RequiredLibraryList;
            await OptionalPackages.VerifyRequiredLibraries(reqLibraryList, selectedModule.Shortcut);
        }
    }
}
