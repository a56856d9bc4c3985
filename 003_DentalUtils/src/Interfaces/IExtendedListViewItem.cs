/*
 * A list view item whose enabled state can be read and set.
 */
namespace Dental.Utils.Interfaces
{
    public interface IExtendedListViewItem
    {
        bool IsEnabled { get; set; }
    }
}
