namespace Dental.Utils.Messages
{
    /// <summary>
    /// Message class for UI confirmation message. E.g. Confirm generating STL files.
    /// </summary>
    public class UIConfirmationMessage
    {
        /// <summary>
        /// Constructor where the default is set.
        /// </summary>
        public UIConfirmationMessage()
        {
            // By default the user stays in the current step.
            this.GotoNextStep = false;
        }

        /// <summary>
        /// Flag indicating wether to move to next step or to stay in current step.
        /// </summary>
        public bool GotoNextStep { get; set; }
    }
}
