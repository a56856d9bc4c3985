namespace Dental.Utils.WorkTypes.ExternalResources.Interfaces
{
    /// <summary>
    /// Each getter and setter takes category, shortName and item as the lookup key, plus
    /// defaultData, and returns a string.
    /// </summary>
    public interface IExternalData
    {
        /// <summary>
        /// sets data both in external json and definitions as specified in the interface
        /// </summary>
        string SetData(string category, string shortName, string item, string data, string defaultData);

        /// <summary>
        /// sets image in base64 format
        /// </summary>
        string SetImage(string category, string shortName, string item, string data, string defaultData);

        /// <summary>
        /// sets path to image
        /// </summary>
        string SetImagePath(string category, string shortName, string item, string data, string defaultData);

        /// <summary>
        /// gets data for the given item
        /// </summary>
        string GetData(string category, string shortName, string item, string jsonData, string defaultData);

        /// <summary>
        /// gets image for the given item
        /// </summary>
        string GetImage(string category, string shortName, string item, string jsonData, string defaultData);

        /// <summary>
        /// gets path to image for the given item
        /// </summary>
        string GetImagePath(string category, string shortName, string item, string jsonData, string defaultData = null);

    }
}
