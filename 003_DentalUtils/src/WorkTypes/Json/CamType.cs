/*
 * Represents a string-valued CAM type configuration entry. It also turns a separator-joined string
 * of GUID texts into a list of Guid values.
 */
using System;
using System.Collections.Generic;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;

namespace Dental.Utils.WorkTypes.Json
{
    public class CamType : ConfigObject<string>
    {
        public static string CAMTYPE_SEPARATOR = ";";

        public CamType()
        {
        }

        public CamType(CamType source)
            : base(source)
        {
        }

        public override bool IsReadyForSave => !string.IsNullOrEmpty(ShortName);

        public override string ToString()
        {
            return DisplayNameMUL;
        }

        public static List<Guid> DecomposeCamTypeInfo(string camTypes)
        {
            List<Guid> result = new List<Guid>();
            if (camTypes != null)
            {
                // Empty pieces are dropped, so "X;;Y;" with X and Y as GUID texts yields two
                // Guids. Null input yields an empty list, and any piece that is not GUID text
                // makes the Guid constructor throw FormatException.
                string[] camTypesCollection = camTypes.Split(CAMTYPE_SEPARATOR, StringSplitOptions.RemoveEmptyEntries);
                if (camTypesCollection != null)
                {
                    foreach (string camString in camTypesCollection)
                    {
                        result.Add(new Guid(camString));
                    }
                }
            }

            return result;
        }
    }
}
