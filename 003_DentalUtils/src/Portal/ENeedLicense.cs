using System;

namespace Dental.Utils.Portal
{
    /// <summary>
    /// The license requirements that are needed for the application to run (or use a certain function).
    /// Wen passed to server, unmatched requirements result in an exception. 
    /// </summary>
    [Flags]
    public enum ENeedLicense : short
    {
        /// <summary>
        /// Members are single bits in a short, so they combine with |. None is zero and means no
        /// requirement, and a new flag must take an unused bit such as 0x0080.
        /// </summary>
        None            = 0x0000,
        /// <summary>
        /// A product licence key entered by the user in the UI
        /// </summary>
        Key             = 0x0001,
        /// <summary>
        /// A product license dongle to protect the product is checked within the application
        /// </summary>
        Dongle          = 0x0002,
        /// <summary>
        /// A license that is setup for a specific machine
        /// </summary>
        Machine         = 0x0004,
        /// <summary>
        /// The current machine using this apllication should identify itself with a MachineAPIkey
        /// </summary>
        MachineAPIkey   = 0x0008,
        /// <summary>
        /// A license that is setup for a specific user
        /// </summary>
        User            = 0x0010,
        /// <summary>
        /// A license that is setup for a specific company
        /// </summary>
        Company         = 0x0020,
        /// <summary>
        /// A license that has quantum, typically a storage license
        /// </summary>
        Quantity        = 0x0040
    }
}
