using System.Collections.Generic;

namespace Dental.Utils.WorkTypes.Json
{
    /// <summary>
    /// Choice fields shown one line each.
    /// </summary>
    public class MultilineChoice
    {
        public List<DentalFieldBase> Fields { get; } = new();
    }
}
