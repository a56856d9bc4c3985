/*
 * Converts between objects in an observable collection and string indexes, in one of two ways: by
 * a key computed from each object, or by the object's position. Either way the collection is
 * fetched through a delegate on every call, so it reflects the current source. The constructors
 * adapt data collections and grouped collections to that delegate.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.TestAutomation;

namespace Dental.Utils.MVVM
{
    public class IndexedOn<TObject, TIndex> : IIndexedOnByType<TObject> where TIndex : IEquatable<TIndex>
    {
        public static readonly LosslessCodec<TIndex> Codec = LosslessStringification.Instance.GetCodec<TIndex>();
        public readonly Func<ObservableCollection<TObject>> Collection;
        public readonly Func<TObject, TIndex> Indexing;
        public IndexedOn(Func<IObservableDataCollection<TObject>> collection, Func<TObject, TIndex> indexing) : this(() => collection().Result.UI, indexing) { }
        public IndexedOn(Func<IGroupedDataCollection<TObject>> collection, Func<TObject, TIndex> indexing) : this(() => collection().Source, indexing) { }
        public IndexedOn(Func<ObservableCollection<TObject>> collection, Func<TObject, TIndex> indexing)
        {
            this.Collection = collection;
            this.Indexing = indexing;
        }

        public String? TypedIndexOf(TObject? o)
        {
            // A null object is encoded as the default key.
            TIndex? idx = o is null ? default : Indexing(o);
            return Codec.Convert(idx);
        }

        public TObject? TypedObjectOf(String? i)
        {
            var idx = Codec.ConvertBack(i);
            // A linear scan returns the first object whose key equals the decoded one, or default
            // when none matches.
            return Collection().FirstOrDefault(subO => Indexing(subO).Equals(idx));
        }

        public ObservableCollection<TObject> UI => Collection();
    }
    public class IndexedOn<TObject> : IIndexedOnByType<TObject>
    {
        public static readonly LosslessCodec<Int32> Codec = LosslessStringification.Instance.IntCodec;
        public readonly Func<ObservableCollection<TObject>> Collection;
        public IndexedOn(Func<IObservableDataCollection<TObject>> collection) : this(() => collection().Result.UI) { }
        public IndexedOn(Func<IGroupedDataCollection<TObject>> collection) : this(() => collection().Source) { }
        public IndexedOn(Func<ObservableCollection<TObject>> collection)
        {
            this.Collection = collection;
        }
        public String? TypedIndexOf(TObject? o)
        {
            // An object that is not in the collection gives -1 before encoding.
            var idx = Collection().IndexOf(o);
            return Codec.Convert(idx);
        }

        public TObject? TypedObjectOf(String? i)
        {
            var idx = Codec.ConvertBack(i);
            // Out-of-range positions, such as a decoded -1, return default instead of throwing.
            return Collection().ElementAtOrDefault(idx);
        }
        public ObservableCollection<TObject> UI => Collection();
    }
}
