namespace Dental.Utils.Controls
{
    ///<summary>States of the task when it already passed all necessary tests.</summary>
    ///<remarks>All values except <see cref="Undefined"/> must be also defined in @appResources.xaml (as a numbered member) and TestsColorConverter.cs (so you can see them) </remarks>
    public enum EQualityCheckResult
    {
        /// <summary>
        /// Undefined is the only negative value and has no resource entry; the remaining values are
        /// positional and start at 0.
        /// </summary>
        Undefined = -1,
        Passed = 0,
        Failed = 1,
        NotControlled = 2,
    }
}
