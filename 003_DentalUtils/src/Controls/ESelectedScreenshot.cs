namespace Dental.Utils.Controls
{
    ///<summary>selection of screenshot for better understanding in AXVM</summary>
    ///<remarks>All values except <see cref="Undefined"/> must be also defined in @appResources.xaml (as a numbered member) and TestsColorConverter.cs (so you can see them) </remarks>
    public enum ESelectedScreenshot
    {
        /// <summary>
        /// Undefined is -1; Screenshot0 through Screenshot4 map directly to indexes 0 to 4.
        /// </summary>
        Undefined = -1,
        Screenshot0 = 0,
        Screenshot1 = 1,
        Screenshot2 = 2,
        Screenshot3 = 3,
        Screenshot4 = 4,
    }
}
