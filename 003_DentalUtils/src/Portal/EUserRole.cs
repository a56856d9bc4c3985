using System;

namespace Dental.Utils.Portal
{
    /// <summary>
    /// Flags to combine the different roles of the user within his inner organization
    /// </summary>
    [Flags]
    public enum EUserRole : byte
    {
        /// <summary>
        /// Bits combine, so a user can be both Admin and Member (0x03). None is 0, and the request
        /// states use the high bits 0x20 to 0x80.
        /// </summary>
        None = 0x00,
        Admin = 0x01,
        Member = 0x02,
        Group = 0x04,

        Undefined = 0x20,
        PendingRequest = 0x80,
        /// <summary>
        /// Listed after PendingRequest but its value is lower. The bit value matters, not the order
        /// of declaration.
        /// </summary>
        Requested = 0x40,
    }
}
