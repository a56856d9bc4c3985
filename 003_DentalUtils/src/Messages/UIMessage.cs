using System;

namespace Dental.Utils.Messages
{
    /// <summary>
    /// Carries a titled message as event arguments; Success tells whether it reports a successful
    /// outcome.
    /// </summary>
    public class UIMessage : EventArgs
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public bool Success { get; set; }

        /// <summary>
        /// Indicates that the message should be shown over a floating toast on device
        /// </summary>
        public bool ShowToastNotification { get; set; }

        public UIMessage()
        {

        }
    }
}
