/*
 * Common shape of a config object: identity, names, and a Reset method.
 */
using System;

namespace Dental.Utils.WorkTypes.Json
{
    public interface IConfigObject
    {
        Guid Id { get; set; }
        string ShortName { get; set; }
        string DisplayName { get; set; }
        string DisplayNameMUL { get; }

        void Reset();
    }
}
