namespace Dental.Utils.Project.Exocad
{
    /// <summary>
    /// This is used to determine the way a conflict should be handled
    /// </summary>
    public enum ECIConflictHandling
    {
        /// <summary>
        /// NotSet is 0, so a default value means no handling has been chosen yet.
        /// </summary>
        CICH_NotSet = 0,
        CICH_Ignore = 1,
        CICH_ManualFix = 2,
        CICH_ImportFix = 3,
        CICH_ColorFix = 4
    }
}
