/*
 * Levels at which a setting may be overridden, declared as flags with Global as zero.
 */
using System;

namespace Dental.Utils.WorkTypes.Json
{
    [Flags]
    public enum EOverrideLevel
    {
        Global                  = 0x00,
        WorkType                = 0x01,
        Material                = 0x02,
        Application             = 0x03,
    }
}
