/*
 * A local package library of LibraryItem entries that exposes their containing typed LibraryItems
 * collection as Config.
 */
using Dental.Utils.Managing;
using Dental.VisLib.LibraryReaders;
using Dental.VisLib.LibraryReaders.Items;

namespace Dental.VisLib.Managing;

public interface IBaseItemsLPL<out TItems, TItem> : ILocalPackageLibrary<TItem>
    where TItems : LibraryItems<TItem> where TItem : LibraryItem {
    TItems Config { get; }
}
