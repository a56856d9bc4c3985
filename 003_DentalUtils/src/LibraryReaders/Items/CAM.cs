/*
 * CAM application config with no members beyond Appconfig.
 */
namespace Dental.Utils.LibraryReaders.Items
{
    public class CAM : Appconfig
    {
        public override void AddLibraryEntries(Library entriesToAdd)
        {
            throw new NotImplementedException();
        }
    }
}
