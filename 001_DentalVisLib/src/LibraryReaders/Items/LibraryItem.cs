using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.LibraryReaders;
using Dental.VisLib.Managing;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Dental.VisLib.LibraryReaders.Items
{
    /// <summary>
    /// <para>
    /// A base for identifying items inside a library type uniquely, and providing features for local
    /// library handling controlled by the LPL.
    /// </para>
    /// </summary>
    public abstract class LibraryItem : Library, ILocalPackageLibraryItem, Dental.Utils.Core.IAsyncDisposable
    {
        #region IAsyncDisposable

        /// <summary>
        /// uint.MaxValue marks "not initialized"; an ID of MaxValue can therefore never be
        /// deinitialized.
        /// </summary>
        [XmlIgnore]
        private uint _id = uint.MaxValue;

        /// <inheritdoc />
        [XmlIgnore]
        public AsyncEventHandler<object> OnDisposingAsync => AsyncEventHandler<object>.Empty;

        #endregion

        #region Methods

        /// <inheritdoc />
        public override void AddLibraryEntries(Library entriesToAdd)
        {
        }

        /// <inheritdoc />
        public Task DisposeAsync()
        {
            // The ID is cleared before DeinitAsync runs, so a second dispose is a no-op.
            var id = _id;

            _id = uint.MaxValue;

            return id == uint.MaxValue ? Task.CompletedTask : this.DeinitAsync(id);
        }

        /// <summary>
        /// The package library disposes its items through System.IAsyncDisposable; same work as
        /// DisposeAsync.
        /// </summary>
        ValueTask System.IAsyncDisposable.DisposeAsync() => new(DisposeAsync());

        /// <inheritdoc />
        public async Task InitializeAsync(uint id)
        {
            // The ID is stored before InitAsync, so disposing during init still deinitializes it.
            _id = id;
            await InitAsync(_id);
        }

        protected virtual Task InitAsync(uint id)
        {
            return Task.CompletedTask;
        }

        protected virtual Task DeinitAsync(uint id)
        {
            return Task.CompletedTask;
        }

        #endregion

        #region Properties

        /// <inheritdoc />
        [XmlIgnore]
        public uint ID { get => _id; }

        /// <inheritdoc />
        [XmlIgnore]
        public abstract string GlobalID { get; }

        [XmlElement("DisplayInformation")]
        public string DisplayName { get; set; }
        #endregion
    }
}
