using System;

namespace Installer
{
    /// <summary>
    /// Flags lets one dialog offer several buttons. For example, Yes | Cancel = 5 shows both of
    /// those buttons.
    /// </summary>
    [Flags]
    public enum EMessagesBoxExOptions
    {
        /// <summary>
        /// Ja
        /// </summary>
        Yes = 1,
        /// <summary>
        /// Nein
        /// </summary>
        No = 2,
        /// <summary>
        /// Abbrechen
        /// </summary>
        Cancel = 4,
        /// <summary>
        /// OK
        /// </summary>
        OK = 8,
        /// <summary>
        /// No dialog button is tagged with this value, so on its own it shows no buttons.
        /// </summary>
        ResetMehrarbeit = 16,
    }
}
