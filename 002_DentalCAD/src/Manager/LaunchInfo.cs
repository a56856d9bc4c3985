/*
 * Holds a program of type T and a work type, either of which may be null.
 */
using Dental.Utils.Library;
using Dental.Utils.Library.ExternalApps;
using Dental.Utils.Models;
using Dental.Utils.WorkTypes.Json;

namespace Dental.CAD.Manager
{
    public class LaunchInfo<T>
    {
        public T? Program { get; set; }

        public WorkType? Worktype { get; set; }
    }

}
