/*
 * Enumerates project types, each with a fixed integer; None is zero, so a default-initialized
 * value means no project type was set.
 */
using Nito.AsyncEx;
using System.Collections.Concurrent;

namespace Dental.Utils.SuiteAPI.Models
{
    public enum EProjectType
    {
        None = 0,
        FullProthesisUL = 1,
        UnimaxProthesis = 2,
        Gnathofinder = 3,
        CustomTrayUL = 4,
        CustomTrayOne = 5,
        Full = 6,
        UpperJaw = 7,
        LowerJaw = 8,
        LowerAndAntagonist = 9,
        Splinting = 10
    }
}
