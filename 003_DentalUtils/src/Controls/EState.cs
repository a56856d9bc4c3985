namespace Dental.Utils.Controls
{
    /// <summary>
    /// The task is currently in this state
    /// No check was done
    /// </summary>
    /// <remarks>All values except <see cref="Undefined"/> must be also defined in @appResources.xaml (as a numbered member) and TestsColorConverter.cs (so you can see them) </remarks>
    public enum EState
    {
        /// <summary>
        /// Values are explicit, and None is 0, the default of an uninitialised field.
        /// </summary>
        Undefined = -1,
        None = 0,
        Success = 1,
        Warning = 2,
        Error = 3,
        Info = 4,
        InProgress = 5,
    }
}
