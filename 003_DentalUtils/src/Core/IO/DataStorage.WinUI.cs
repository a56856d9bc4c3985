/*
 * Keeps the app's known storage folders and the current root, project and scene folders, and
 * layers retrying, lock-guarded read, write and serialize helpers over LTSFile and LTSFolder. Most
 * reads and writes go through GenericReadAsync or GenericWriteAsync. These take a per-path lock
 * from FileRWLocker and retry up to ten times, Timeout milliseconds apart, before logging,
 * optionally showing a message box, and returning a default or throwing. The nested Synced*
 * classes hold one reader or writer lock across several awaited steps until disposed, and are used
 * to build zip archives in memory before one final write. The root folder comes from a shared
 * publisher-cache map, the future access list or a brand resource path, and is cached in
 * _rootFolder until ClearCachedFoldersAsync or SelectRootFolder replaces it; changes are announced
 * through the async properties and events declared first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Storage.AccessCache;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.DataProtection;
using Nito.AsyncEx;
using Dental.Utils.BrandManagement;
using Dental.Utils.Core.Async;
using Dental.Utils.Export;
using Dental.Utils.History;
using Dental.Utils.JSONUtils;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Popups;
using Dental.Utils.MVVM;
using Dental.Utils.TestAutomation;
using Dental.Utils.Portal;
using Newtonsoft.Json;

namespace Dental.Utils.Core.IO
{

	public static class DataStorage
	{
		/// <summary>
		/// Delay in milliseconds between retry attempts in GenericReadAsync, GenericWriteAsync and
		/// SafeCreateFileAsync. With ten tries, an operation that keeps failing waits about 10 ×
		/// 500 = 5000 ms before it gives up. The field is public and mutable, so changing it
		/// affects every later retry loop.
		/// </summary>
		public static int Timeout = 500;
		/// <summary>
		/// Wrappers over the package and application-data folders; TryComputeFilePathFromURI reads
		/// their Path, and other helpers call GetLTSAsync on them to get an LTSFolder.
		/// </summary>
		public static readonly FolderAccessor InstalledLocation = new FolderAccessor(Windows.ApplicationModel.Package.Current.InstalledLocation);
		public static readonly FolderAccessor LocalFolder = new FolderAccessor(Windows.Storage.ApplicationData.Current.LocalFolder);
		public static readonly FolderAccessor LocalCacheFolder = new FolderAccessor(Windows.Storage.ApplicationData.Current.LocalCacheFolder);
		public static readonly FolderAccessor TemporaryFolder = new FolderAccessor(Windows.Storage.ApplicationData.Current.TemporaryFolder);
		public static readonly FolderAccessor RoamingFolder = new FolderAccessor(Windows.Storage.ApplicationData.Current.RoamingFolder);
		/// <summary>
		/// Raised with a (root, projects) pair. A root change alone sends null as the projects
		/// folder, and ClearCachedFoldersAsync sends (null, null).
		/// </summary>
		public static readonly AsyncEventHandler<Tuple<LTSFolder, LTSFolder>> ProjectFolderChangedAsync = new AsyncEventHandler<Tuple<LTSFolder, LTSFolder>>();
		public static readonly Property<LTSFolder> OverriddenHistoryFolder = new Property<LTSFolder>((PropertyCA<LTSFolder>)null);
		public static readonly AsyncEventHandler<LTSFolder> OnRootFolderChangedAsync = new AsyncEventHandler<LTSFolder>();

		/// <summary>
		/// Public view of the resolved root folder. GetRootFolderAsync and SelectRootFolder set it,
		/// ClearCachedFoldersAsync resets it to null, and every change is forwarded to
		/// OnRootFolderChangedAsync with the new value.
		/// </summary>
		public static readonly AsyncProperty<LTSFolder> RootFolder = new AsyncProperty<LTSFolder>(
			new AsyncPropertyCA<LTSFolder>(
				new AsyncProperty<LTSFolder>.OnChangedAsyncEx(self => OnRootFolderChangedAsync.InvokeAsync(self.Value)),
				null,
				null,
				false));

		/// <summary>
		/// Chooses the branch GetRootFolderAsync takes and starts as AppLocal. Its change handler
		/// is GetRootFolderAsync itself, so assigning a new location re-resolves the root. For
		/// AppLocal and Shared a cached _rootFolder is returned first, so it has to be cleared for
		/// the new location to take effect.
		/// </summary>
		public static readonly AsyncProperty<ELocation> Location = new AsyncProperty<ELocation>(
			new AsyncPropertyCA<ELocation>(
				new AsyncProperty<ELocation>.OnChangedAsync(GetRootFolderAsync),
				null,
				ELocation.AppLocal,
				false));

		public static readonly AsyncEventHandler<LTSFolder> OnProjectFolderChangedAsync = new AsyncEventHandler<LTSFolder>();

		/// <summary>
		/// Current project folder; each change is forwarded to OnProjectFolderChangedAsync.
		/// ClearCachedFoldersAsync resets it to null.
		/// </summary>
		public static readonly AsyncProperty<LTSFolder> ProjectFolder = new AsyncProperty<LTSFolder>(
			new AsyncPropertyCA<LTSFolder>(
				new AsyncProperty<LTSFolder>.OnChangedAsyncEx(self => OnProjectFolderChangedAsync.InvokeAsync(self.Value)),
				null,
				null,
				false));

		public static readonly AsyncEventHandler<LTSFolder> OnSceneFolderChangedAsync = new AsyncEventHandler<LTSFolder>();

		/// <summary>
		/// Current scene folder; each change is forwarded to OnSceneFolderChangedAsync.
		/// ClearCachedFoldersAsync resets it to null.
		/// </summary>
		public static readonly AsyncProperty<LTSFolder> SceneFolder = new AsyncProperty<LTSFolder>(
			new AsyncPropertyCA<LTSFolder>(
				new AsyncProperty<LTSFolder>.OnChangedAsyncEx(self => OnSceneFolderChangedAsync.InvokeAsync(self.Value)),
				null,
				null,
				false));

		/// <summary>
		/// Cache behind GetRootFolderAsync and GetRawRootFolder, always replaced with
		/// Interlocked.Exchange. While it is non-null, AppLocal and Shared lookups return it
		/// without touching storage.
		/// </summary>
		private static LTSFolder _rootFolder;
		/// <summary>
		/// Cache behind GetProjectsFolder. It is set to null whenever the root changes, so the
		/// projects folder is worked out again under the new root.
		/// </summary>
		private static LTSFolder _projectsFolder;

		/// <summary>
		/// Name of the LocalFolder subfolder that GetInstalledPackagesFolderAsync moves into the
		/// publisher cache when both exist.
		/// </summary>
		public const string PackageCacheSuffix = "LC";
		/// <summary>
		/// Publisher-cache folder name under which GetInstalledPackagesFolderAsync opens a
		/// subfolder per brand.
		/// </summary>
		public const string PackageCachePrefix = "GlobalPackagesCache";

		/// <summary>
		/// Holds a FileRWLocker reader or writer lock on one file, or on a folder plus file name,
		/// from first use until Dispose. The lock is taken and the file opened only once, on the
		/// first Read, Write or payload request. Later calls reuse that state. Whether the lock is
		/// a reader or writer lock depends only on the constructor flag. Callers must dispose the
		/// object, or the lock is neither released nor returned to FileRWLocker.
		/// </summary>
		public class SyncedFile : IDisposable
		{
			private LTSFile _file;
			private LTSFolder _folder;
			private readonly string _fileName;
			private readonly bool _isWrite;
			/// <summary>
			/// Fetches the lock from FileRWLocker on first access; _lockLocal records that this
			/// happened so Dispose returns the lock only when it was actually taken.
			/// </summary>
			private readonly Lazy<AsyncReaderWriterLock> _lock;
			private AsyncReaderWriterLock _lockLocal;
			/// <summary>
			/// Runs acquire, open and payload build exactly once, however many callers await it;
			/// _lockObjectLocal keeps the release handle for Dispose.
			/// </summary>
			private readonly AsyncLazy<IDisposable> _lockObject;
			private IDisposable _lockObjectLocal;

			private SyncedFile(LTSFile file, LTSFolder folder, string fileName, bool isWrite)
			{
				_file = file;
				_folder = folder;
				_fileName = fileName;
				_isWrite = isWrite;
				// In folder mode the lock is keyed by folder and name because the file may not
				// exist yet; in file mode it is keyed by the file itself.
				_lock = new Lazy<AsyncReaderWriterLock>(() =>
				{
					AsyncReaderWriterLock answer = _folder != null
						? FileRWLocker.Instance.GetLock(_folder, _fileName)
						: FileRWLocker.Instance.GetLock(_file);
					_lockLocal = answer;
					return answer;
				});
				_lockObject = new AsyncLazy<IDisposable>(async () =>
				{
					AsyncReaderWriterLock l = _lock.Value;
					// Awaiting here suspends the caller until conflicting holders of the same lock
					// have released it; only then is the file touched.
					IDisposable obj = await (_isWrite ? l.WriterLockAsync() : l.ReaderLockAsync());
					_lockObjectLocal = obj;
					// In folder mode the file is created with ReplaceExisting whatever the
					// read/write flag. In file mode the LTSFile given to the constructor is used
					// as is.
					LTSFile openFile = folder == null
						? _file
						: await _folder.CreateFileAsync(_fileName, CreationCollisionOption.ReplaceExisting);
					// In write mode the existing content is discarded, so writes from the payload
					// start on an empty file.
					if (_isWrite)
					{
						await openFile.EmptyFileAsync();
					}

					// Subclass hook that runs under the lock after the file is open; since
					// AsyncLazy runs this body once, the payload is built once per instance.
					await PayloadAsync(openFile);
					return obj;
				});
			}

			public SyncedFile(LTSFile file, bool isWrite)
				: this(file, null, null, isWrite)
			{ }

			public SyncedFile(LTSFolder folder, string fileName, bool isWrite)
				: this(null, folder, fileName, isWrite)
			{ }

			/// <summary>
			/// All four Read/Write methods behave the same way: they make sure the lock is held and
			/// the file is open, then run the callback while the lock is still held.
			/// </summary>
			public async Task ReadAsync(Func<Task> task)
			{
				await OpenFileAsync();
				await task();
			}

			public async Task<T> ReadAsync<T>(Func<Task<T>> task)
			{
				await OpenFileAsync();
				return await task();
			}

			public async Task WriteAsync(Func<Task> task)
			{
				await OpenFileAsync();
				await task();
			}

			public async Task<T> WriteAsync<T>(Func<Task<T>> task)
			{
				await OpenFileAsync();
				return await task();
			}

			/// <summary>
			/// The first caller starts the lazy acquisition. Concurrent callers await the same
			/// task, so they never acquire twice.
			/// </summary>
			protected async Task OpenFileAsync()
			{
				await _lockObject;
			}

			/// <summary>
			/// Releases the lock handle first, then returns the lock to FileRWLocker only if it was
			/// fetched. Interlocked.Exchange turns a second Dispose into a no-op for both steps.
			/// The return key is rebuilt from _folder/_fileName or _file, so those fields are
			/// cleared only afterwards.
			/// </summary>
			protected virtual void Dispose(bool disposing)
			{
				Interlocked.Exchange(ref _lockObjectLocal, null)?.Dispose();
				if (Interlocked.Exchange(ref _lockLocal, null) != null)
				{
					if (_folder != null)
					{
						FileRWLocker.Instance.ReturnLock(_folder, _fileName);
					}
					else
					{
						FileRWLocker.Instance.ReturnLock(_file);
					}
				}

				_file = null;
				_folder = null;
			}

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			/// <summary>
			/// Base hook with no payload; SyncedPayloadFile overrides it.
			/// </summary>
			protected virtual Task PayloadAsync(LTSFile f)
			{
				return Task.CompletedTask;
			}
		}

		/// <summary>
		/// Builds a payload from the opened file with the supplied generator, once and under the
		/// lock, and hands it out through GetPayloadAsync. A payload that implements IDisposable is
		/// disposed before the lock is released.
		/// </summary>
		public class SyncedPayloadFile<T> : SyncedFile
		{
			private T _payload;
			private readonly Func<LTSFile, Task<T>> _generator;

			public SyncedPayloadFile(LTSFile file, bool isWrite, Func<LTSFile, Task<T>> generator)
				: base(file, isWrite)
			{
				_generator = generator;
			}

			public SyncedPayloadFile(LTSFolder folder, string fileName, bool isWrite, Func<LTSFile, Task<T>> generator)
				: base(folder, fileName, isWrite)
			{
				_generator = generator;
			}

			/// <summary>
			/// The payload is disposed before base.Dispose, so its resources go while the file lock
			/// is still held.
			/// </summary>
			protected override void Dispose(bool disposing)
			{
				if (_payload is IDisposable disp)
				{
					disp.Dispose();
				}

				base.Dispose(disposing);
			}

			protected override async Task PayloadAsync(LTSFile f)
			{
				_payload = await _generator(f);
			}

			/// <summary>
			/// Awaits the lazy open first, so the payload is never returned before the generator
			/// has run.
			/// </summary>
			public async Task<T> GetPayloadAsync()
			{
				await OpenFileAsync();
				return _payload;
			}
		}

		/// <summary>
		/// Writer-mode synced file whose payload is the opened file itself; the serialize helpers
		/// write raw bytes into the already emptied file.
		/// </summary>
		public class SyncedWriteFile : SyncedPayloadFile<LTSFile>
		{
			private static Task<LTSFile> Generator(LTSFile f)
			{
				return Task.FromResult(f);
			}

			public SyncedWriteFile(LTSFile file)
				: base(file, true, Generator)
			{ }

			public SyncedWriteFile(LTSFolder folder, string fileName)
				: base(folder, fileName, true, Generator)
			{ }

			public async Task WriteXMLAsync<T>(T data, UnicodeEncoding encoding = UnicodeEncoding.Utf8)
			{
				// Passes false for the same flag that AddXMLEntryAsync derives from the encoding
				// for a byte-order mark.
				byte[] bytesToSave = data.AsXMLBytesArray(encoding, false);
				LTSFile f = await GetPayloadAsync();
				await f.WriteFileRawAsync(bytesToSave);
			}

			public async Task WriteJSONAsync<T>(T data, UnicodeEncoding encoding = UnicodeEncoding.Utf8)
			{
				string json = JsonConvert.SerializeObject(data);
				LTSFile f = await GetPayloadAsync();
				await f.WriteFileRawAsync(json, encoding);
			}
		}

		/// <summary>
		/// Payload is a ZipArchive in Create mode over a MemoryStream, together with the target
		/// file. Entries collect in memory, and nothing reaches the file until FlushAsync.
		/// </summary>
		public class SyncedZipWriteFile : SyncedPayloadFile<Tuple<ZipArchive, LTSFile, MemoryStream>>
		{
			private static Task<Tuple<ZipArchive, LTSFile, MemoryStream>> Generator(LTSFile f)
			{
				MemoryStream memoryStream = new MemoryStream();
				return Task.FromResult(
					new Tuple<ZipArchive, LTSFile, MemoryStream>(
						new ZipArchive(memoryStream, ZipArchiveMode.Create),
						f,
						memoryStream));
			}

			/// <summary>
			/// Disposing the archive writes its central directory into the memory stream, so only
			/// after that does ToArray hold a complete zip. The archive accepts no more entries
			/// after this call.
			/// </summary>
			public async Task FlushAsync()
			{
				Tuple<ZipArchive, LTSFile, MemoryStream> p = await GetPayloadAsync();
				p.Item1.Dispose();
				byte[] bytesToSave = p.Item3.ToArray();
				await p.Item2.WriteFileRawAsync(bytesToSave);
			}

			public SyncedZipWriteFile(LTSFile file)
				: base(file, true, Generator)
			{ }

			public SyncedZipWriteFile(LTSFolder folder, string fileName)
				: base(folder, fileName, true, Generator)
			{ }

			/// <summary>
			/// Null or empty text adds no entry at all. Other text is stored as UTF-8 bytes without
			/// a byte-order mark.
			/// </summary>
			public async Task AddEntryAsync(string entryName, string data)
			{
				if (string.IsNullOrEmpty(data))
				{
					return;
				}

				Tuple<ZipArchive, LTSFile, MemoryStream> p = await GetPayloadAsync();
				byte[] bytes = Encoding.UTF8.GetBytes(data);
				ZipArchiveEntry entry = p.Item1.CreateEntry(entryName);
				await using (Stream entryStream = entry.Open())
				{
					await entryStream.WriteAsync(bytes, 0, bytes.Length);
					await entryStream.FlushAsync();
				}
			}

			public async Task AddXMLEntryAsync<T>(string entryName, T data, UnicodeEncoding encoding = UnicodeEncoding.Utf8)
			{
				// A byte-order mark is requested for every encoding except UTF-8; for example,
				// UTF-16 entries get one and UTF-8 entries do not.
				bool bom = encoding != UnicodeEncoding.Utf8;
				ZipArchiveEntry entry = (await GetPayloadAsync()).Item1.CreateEntry(entryName);
				await using (Stream entryStream = entry.Open())
				{
					byte[] bytesToSave = data.AsXMLBytesArray(new XmlWriterSettings(), encoding, bom);
					await entryStream.WriteAsync(bytesToSave, 0, bytesToSave.Length);
					await entryStream.FlushAsync();
				}
			}

			/// <summary>
			/// There is no empty check here, so null data is still serialized and stored as an
			/// entry. StoreAsync commits the DataWriter buffer to the entry stream before the
			/// stream is flushed.
			/// </summary>
			public async Task AddJSONEntryAsync<T>(string entryName, T data)
			{
				ZipArchiveEntry entry = (await GetPayloadAsync()).Item1.CreateEntry(entryName);
				await using (Stream entryStream = entry.Open())
				using (Windows.Storage.Streams.DataWriter writer = new Windows.Storage.Streams.DataWriter(entryStream.AsOutputStream()))
				{
					writer.WriteString(JsonConvert.SerializeObject(data));
					await writer.StoreAsync();
					await entryStream.FlushAsync();
				}
			}

			/// <summary>
			/// Null or zero-length arrays are skipped, so no zero-byte entry is ever created.
			/// </summary>
			public async Task AddEntryAsync(string entryName, byte[] data)
			{
				if (data == null || data.Length == 0)
				{
					return;
				}
				ZipArchiveEntry entry = (await GetPayloadAsync()).Item1.CreateEntry(entryName);
				await using (Stream entryStream = entry.Open())
				{
					await entryStream.WriteAsync(data, 0, data.Length);
					await entryStream.FlushAsync();
				}
			}
		}

		/// <summary>
		/// Represent a package to be exported into a zip archive.
		/// All parameters can be null or empty, in that case the respective zip entry is not created.
		/// Keep in mind that at least one parameter has to be non-null and non-empty.
		/// No checks are performed however
		/// </summary>
		/// <typeparam name="T">Type of object holding the serializable project data</typeparam>
		public class PackedHistoryData<T> where T : class
		{
			public readonly T CS;
			public readonly byte[] BinaryCS;
			public readonly byte[] BinaryCPP;
			public readonly string State;
			public readonly Dictionary<string, string> Entries;
			public readonly Dictionary<string, byte[]> BinaryRenderers = new Dictionary<string, byte[]>();

			/// <summary>
			/// Renderer blobs are copied into this instance's own dictionary, so later changes to
			/// the caller's dictionary do not show here; Entries is kept by reference.
			/// </summary>
			public PackedHistoryData(T cs, byte[] binaryCS, byte[] binaryCPP, string state, Dictionary<string, string> entries, Dictionary<string, byte[]> binaryRenderers)
			{
				CS = cs;
				BinaryCS = binaryCS;
				BinaryCPP = binaryCPP;
				State = state;
				Entries = entries;
				if (binaryRenderers != null)
				{
					foreach (KeyValuePair<string, byte[]> br in binaryRenderers)
					{
						BinaryRenderers.Add(br.Key, br.Value);
					}
				}
			}

			/// <summary>
			/// Only null is tested for Entries, so a package with an empty Entries dictionary is
			/// not empty. For example, new PackedHistoryData(null, null, null, "", new Dictionary,
			/// null) reports false.
			/// </summary>
			public bool IsEmpty()
			{
				return CS == null && BinaryCS == null && BinaryCPP == null && String.IsNullOrEmpty(State) && Entries == null && !BinaryRenderers.Any();
			}
		}

		public enum EDataType : byte
		{
			Order = 0,
		}

		/// <summary>
		/// Selects the branch in GetRootFolderAsync: AppLocal and Shared resolve the same way,
		/// DataBase yields null, and DemoPojects resolves to a folder inside an optional package.
		/// </summary>
		public enum ELocation : byte
		{
			AppLocal,
			Shared,
			DataBase,
			DemoPojects
		}

		/// <summary>
		/// A null file is a no-op. The delete runs under FileRWLocker's write lock for the file, so
		/// it waits for current readers and writers.
		/// </summary>
		public static async Task TryDeleteAsync(this LTSFile @this, StorageDeleteOption option = StorageDeleteOption.Default)
		{
			if (@this != null)
			{
				await FileRWLocker.Instance.WriteAsync(@this, async () => { await @this.DeleteAsync(option); });
			}
		}

		/// <summary>
		/// Stateless extension methods
		/// </summary>
		public static async Task TryDeleteAsync(this LTSFile @this, string suffix = null)
		{
			// With no suffix the file itself is deleted permanently. Otherwise the suffix is
			// appended to the full path and that sibling is deleted; for example, "a.json" with
			// ".bak" deletes "a.json.bak".
			if (String.IsNullOrEmpty(suffix))
			{
				await TryDeleteAsync(@this, StorageDeleteOption.PermanentDelete);
			}
			else
			{
				await TryDeleteAsync(await LTSFile.GetFileFromPathAsync(@this.Path + suffix), StorageDeleteOption.PermanentDelete);
			}
		}

		public static async Task<byte[]> ReadAsBinaryRawAsync(this string @this)
		{
			return await (await LTSFile.GetFileFromPathAsync(@this)).ReadAsBinaryRawAsync();
		}

		public static async Task<string> ReadAsTextRawAsync(this string @this, UnicodeEncoding encoding)
		{
			return await (await LTSFile.GetFileFromPathAsync(@this)).ReadAsTextRawAsync(encoding);
		}

		public static async Task<byte[]> PreviewBinaryFileRawAsync(this string @this, long position, long length)
		{
			 return await (await LTSFile.GetFileFromPathAsync(@this)).PreviewBinaryFileRawAsync(position, length);
		}

		/// <summary>
		/// Write helpers obtain the file through CreateFileFromPathAsync, while the append helper
		/// below uses GetFileFromPathAsync on an existing path.
		/// </summary>
		public static async Task WriteFileRawAsync(this string @this, byte[] content)
		{
			await (await LTSFile.CreateFileFromPathAsync(@this)).WriteFileRawAsync(content);
		}

		public static async Task WriteFileRawAsync(this string @this, string content, UnicodeEncoding encoding)
		{
			await (await LTSFile.CreateFileFromPathAsync(@this)).WriteFileRawAsync(content, encoding);
		}

		public static async Task AppendFileRawAsync(this string @this, string content, UnicodeEncoding encoding)
		{
			await (await LTSFile.GetFileFromPathAsync(@this)).AppendFileRawAsync(content, encoding);
		}

		/// <summary>
		/// Creates the named file with ReplaceExisting and discards the result. A null folder does
		/// nothing, and errors are logged, not thrown.
		/// </summary>
		public static async Task ZeroFileAsync(this LTSFolder @this, string name)
		{
			try
			{
				if (@this == null)
				{
					return;
				}
				_ = await @this.CreateFileAsync(name, CreationCollisionOption.ReplaceExisting);
			}
			catch (Exception e)
			{
				RunningLog.Instance.LogException(e);
			}
		}

		/// <summary>
		/// The returned file's name can differ from the requested one because of
		/// GenerateUniqueName. A null folder or any error yields null.
		/// </summary>
		public static async Task<LTSFile> CreateUniqueZeroFileAsync(this LTSFolder @this, string name)
		{
			try
			{
				if (@this == null)
				{
					return null;
				}

				return await @this.CreateFileAsync(name, CreationCollisionOption.GenerateUniqueName);
			}
			catch (Exception e)
			{
				RunningLog.Instance.LogException(e);
				return null;
			}
		}

		/// <summary>
		/// Returns false for a null folder, a missing file or any error; errors are also logged.
		/// </summary>
		public static async Task<bool> CheckFile(this LTSFolder @this, string name)
		{
			bool answer;
			try
			{
				if (@this == null)
				{
					return false;
				}
				answer = await @this.IsFilePresent(name);
			}
			catch (Exception e)
			{
				RunningLog.Instance.LogException(e);
				answer = false;
			}
			return answer;
		}

		/// <summary>
		/// Returns null for a null folder or an empty path; otherwise it opens the subfolder,
		/// creating it if needed.
		/// </summary>
		public static async Task<LTSFolder> CreateOrOpenExistingFolder(this LTSFolder @this, string path)
		{
			if (@this == null)
			{
				return null;
			}
			return String.IsNullOrEmpty(path) ? null : await @this.CreateFolderAsync(path, CreationCollisionOption.OpenIfExists);
		}

		/// <summary>
		/// Opens the file's parent folder in the shell; the file must not be null.
		/// </summary>
		public static async Task LaunchFolderAsync(LTSFile file)
		{
			await (await file.GetParentAsync()).OpenInExplorerAsync();
		}

		/// <summary>
		/// Only files are counted, so a folder holding just subfolders reports empty; a null folder
		/// is reported as empty too.
		/// </summary>
		public static async Task<bool> IsEmptyAsync(this LTSFolder @this)
		{
			if (@this == null)
			{
				return true;
			}

			List <LTSFile> files = await @this.GetFilesAsync();
			return files == null || files.Count == 0;
		}

		/// <summary>
		/// Probes write access by creating a uniquely named "_TEST_" file and deleting it. Any
		/// exception in either step returns false.
		/// </summary>
		public static async Task<bool> IsFolderWriteableAsync(this LTSFolder @this)
		{
			if (@this == null)
			{
				return false;
			}

			try
			{
				LTSFile f = await @this.CreateFileAsync("_TEST_", CreationCollisionOption.GenerateUniqueName);
				await f.DeleteAsync(StorageDeleteOption.PermanentDelete);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Both paths get a trailing separator and are lower-cased, then a substring test is made.
		/// "C:\A" is the parent of "c:\a\b", but the separator stops "C:\A" matching "C:\AB". A
		/// folder also counts as its own parent.
		/// </summary>
		public static bool IsParentOf(this LTSFolder @this, LTSFolder child)
		{
			if (@this == null || child == null)
			{
				return false;
			}

			return child.Path.MakeFolderPath().ToLowerInvariant().Contains(@this.Path.MakeFolderPath().ToLowerInvariant());
		}

		/// <summary>
		/// Exceptions from the lookup count as "not present".
		/// </summary>
		public static async Task<bool> IsFilePresent(this LTSFolder @this, string fileName)
		{
			if (@this == null)
			{
				return false;
			}

			try
			{
				return await @this.TryGetFileAsync(fileName) != null;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Only a null source is guarded; errors from the copy itself propagate.
		/// </summary>
		public static async Task TryCopyAsync(this LTSFolder @this, LTSFolder dst, NameCollisionOption option = NameCollisionOption.ReplaceExisting)
		{
			if (@this == null)
			{
				return;
			}

			await @this.CopyAsync(dst, option);
		}

		/// <summary>
		/// Returns true when newName already exists (nothing is renamed), when oldName is missing,
		/// or after a successful rename. It returns false only for a null folder or an exception,
		/// such as the rename failing.
		/// </summary>
		public static async Task<bool> TryRenameFileAsync(this LTSFolder @this, string oldName, string newName)
		{
			if (@this == null)
			{
				return false;
			}

			bool answer;
			try
			{
				if (await @this.TryGetFileAsync(newName) != null)
				{
					return true;
				}

				LTSFile file = await @this.TryGetFileAsync(oldName);
				if (file != null)
				{
					await file.RenameAsync(newName, NameCollisionOption.FailIfExists);
				}

				answer = true;
			}
			catch
			{
				answer = false;
			}
			return answer;
		}

		/// <summary>
		/// Null-tolerant parent lookups: a null input gives null instead of an exception.
		/// </summary>
		public static async Task<LTSFolder> TryGetParentAsync(this LTSFile @this)
		{
			if (@this == null)
			{
				return null;
			}

			return await @this.GetParentAsync();
		}

		public static async Task<LTSFolder> TryGetParentAsync(this LTSFolder @this)
		{
			if (@this == null)
			{
				return null;
			}

			return await @this.GetParentAsync();
		}

		/// <summary>
		/// Hands the message-box task back through a ref parameter; the box runs on the thread pool
		/// through Task.Run, and callers await the task when it is non-null.
		/// </summary>
		private static void MessageBoxByRef(string title, string text, DialogID id, ref Task t)
		{
			t = Task.Run(async () =>
			{
				await MessageBox.ShowOkAsync(title, text, id);
			});
		}

		/// <summary>
		/// Runs the reader inside FileRWLocker's read lock for the path string, trying up to ten
		/// times with Timeout ms between attempts. The success flag and try count live outside the
		/// lambda, so they can be checked after the lock is released. A null file returns the
		/// default at once, with no logging. If every try fails, the failure is logged, an optional
		/// message box is awaited, and then either the default is returned or an IOException is
		/// thrown. For example, a file locked for 2 s fails about four times and then succeeds.
		/// </summary>
		internal static async Task<TOut> GenericReadAsync<TIn, TOut>(TIn file, bool showMessage, bool noThrow, TOut defaultValue, Func<TIn, Task<TOut>> reader, Func<TIn, string> path) where TIn : class
		{
			if (file == null)
			{
				return defaultValue;
			}

			bool success = false;
			int tries = 10;
			TOut answer = await FileRWLocker.Instance.ReadAsync(path(file), async () =>
			{
				TOut localAnswer = defaultValue;
				while (!success && tries > 0)
				{
					try
					{
						localAnswer = await reader(file);
						success = true;
					}
					catch (Exception)
					{
						success = false;
						await Task.Delay(Timeout);
						--tries;
					}
				}

				return localAnswer;
			});
			// The success flag set inside the lock decides the outcome; answer alone cannot tell a
			// real result from the default.
			if (success)
			{
				return answer;
			}

			RunningLog.Instance.LogStacktrace($"{nameof(GenericReadAsync)} *** Exceeded the number of tries to read the file {path(file)}");

			if (showMessage)
			{
				Task t = null;
				MessageBoxByRef(Resources.GetString("Error_FileR_Title"),
					Resources.GetString("Error_FileR_Description", path(file)),
					new DialogID(0),
					ref t);
				if (t != null)
				{
					await t;
				}
			}

			if (noThrow)
			{
				return defaultValue;
			}

			throw new IOException("Exceeded the number of tries to read the file!");
		}

		/// <summary>
		/// Reads length bytes starting at position; on failure it returns an empty array if noThrow
		/// is set.
		/// </summary>
		public static Task<byte[]> PreviewBinaryFileAsync(this LTSFile @this, long position, long length, bool showMessage = true, bool noThrow = false)
		{
			return GenericReadAsync(
					@this,
					showMessage,
					noThrow,
					Array.Empty<byte>(),
					async f => await f.PreviewBinaryFileRawAsync(position, length),
					f => f.Path);
		}

		public static Task<byte[]> ReadBinaryFileAsync(this LTSFile @this, bool showMessage = true, bool noThrow = false)
		{
			return GenericReadAsync(
					@this,
					showMessage,
					noThrow,
					Array.Empty<byte>(),
					async f => await f.ReadAsBinaryRawAsync(),
					f => f.Path);
		}

		/// <summary>
		/// The path is resolved again on every attempt, so a file that is missing at first counts
		/// as a failed try and is retried until it appears or the ten tries run out.
		/// </summary>
		public static Task<byte[]> ReadBinaryFileAsync(this string @this, bool showMessage = true, bool noThrow = false)
		{
			return GenericReadAsync(
					@this,
					showMessage,
					noThrow,
					Array.Empty<byte>(),
					async f => await f.ReadAsBinaryRawAsync(),
					f => f);
		}

		/// <summary>
		/// The folder's Path is read before GenericReadAsync's null check, so the folder must not
		/// be null. The lock is keyed by the combined path string.
		/// </summary>
		public static Task<byte[]> ReadBinaryFileAsync(this LTSFolder @this, string @file, bool showMessage = true, bool noThrow = false)
		{
			return GenericReadAsync(
					Path.Combine(@this.Path, @file),
					showMessage,
					noThrow,
					Array.Empty<byte>(),
					async f => await f.ReadAsBinaryRawAsync(),
					f => f);
		}

		/// <summary>
		/// Text variants mirror the binary ones, with string.Empty as the fallback value and the
		/// given encoding.
		/// </summary>
		public static Task<string> ReadTextFileAsync(this LTSFile @this, bool showMessage = true, bool noThrow = false, UnicodeEncoding encoding = UnicodeEncoding.Utf8)
		{
			return GenericReadAsync(
					@this,
					showMessage,
					noThrow,
					string.Empty,
					async f => await f.ReadAsTextRawAsync(encoding),
					f => f.Path);
		}

		public static Task<string> ReadTextFileAsync(this string @this, bool showMessage = true, bool noThrow = false, UnicodeEncoding encoding = UnicodeEncoding.Utf8)
		{
			return GenericReadAsync(
					@this,
					showMessage,
					noThrow,
					string.Empty,
					async f => await f.ReadAsTextRawAsync(encoding),
					f => f);
		}

		public static Task<string> ReadTextFileAsync(this LTSFolder @this, string @file, bool showMessage = true, bool noThrow = false, UnicodeEncoding encoding = UnicodeEncoding.Utf8)
		{
			return GenericReadAsync(
					Path.Combine(@this.Path, @file),
					showMessage,
					noThrow,
					string.Empty,
					async f => await f.ReadAsTextRawAsync(encoding),
					f => f);
		}

		/// <summary>
		/// Same retry scheme as GenericReadAsync, but under the write lock. A null file returns
		/// false. After ten failed tries it logs, always shows the error message box, and throws
		/// IOException. So every non-null call returns true or throws.
		/// </summary>
		internal static async Task<bool> GenericWriteAsync<TIn, TOut>(TIn file, TOut content, Func<TIn, TOut, Task> writer, Func<TIn, string> path) where TIn : class
		{
			if (file == null)
			{
				return false;
			}

			bool success = false;
			int tries = 10;
			await FileRWLocker.Instance.WriteAsync(path(file), async () =>
			{
				while (!success && tries > 0)
				{
					try
					{
						await writer(file, content);
						success = true;
					}
					catch (Exception)
					{
						success = false;
						await Task.Delay(Timeout);
						--tries;
					}
				}
			});

			if (success)
			{
				return true;
			}

			RunningLog.Instance.LogStacktrace($"{nameof(WriteFileAsync)} *** Exceeded the number of tries to write the file {path(file)}");

			Task t = null;
			MessageBoxByRef(Resources.GetString("Error_FileW_Title"),
				Resources.GetString("Error_FileW_Description", path(file)),
				new DialogID(0),
				ref t);
			if (t != null)
			{
				await t;
			}

			throw new IOException("Exceeded the number of write to save the file!");
		}

		/// <summary>
		/// Overloads that only supply how the lock key is taken from the target: the file's Path,
		/// or the path string itself.
		/// </summary>
		internal static Task<bool> GenericWriteAsync<T>(LTSFile file, T content, Func<LTSFile, T, Task> writer)
		{
			return GenericWriteAsync(file, content, writer, f => f.Path);
		}

		private static Task<bool> GenericWriteAsync<T>(string file, T content, Func<string, T, Task> writer)
		{
			return GenericWriteAsync(file, content, writer, f => f);
		}

		/// <summary>
		/// Null content is replaced by an empty array, so writing null leaves an empty file instead
		/// of failing.
		/// </summary>
		public static Task<bool> WriteFileAsync(this LTSFile @this, byte[] content)
		{
			return GenericWriteAsync(@this, content ?? Array.Empty<byte>(), WriteFileRawAsync);
		}

		public static Task<bool> WriteFileAsync(this string @this, byte[] content)
		{
			return GenericWriteAsync(@this, content ?? Array.Empty<byte>(), WriteFileRawAsync);
		}

		public static Task<bool> WriteFileAsync(this LTSFolder @this, string @file, byte[] content)
		{
			return GenericWriteAsync(Path.Combine(@this.Path, @file), content ?? Array.Empty<byte>(), WriteFileRawAsync);
		}

		/// <summary>
		/// Null text is written as an empty string in the requested encoding.
		/// </summary>
		public static Task<bool> WriteFileAsync(this LTSFile @this, string content, UnicodeEncoding encoding = UnicodeEncoding.Utf8)
		{
			return GenericWriteAsync(@this, content ?? string.Empty, async (f, c) => await f.WriteFileRawAsync(c, encoding));
		}

		public static Task<bool> WriteFileAsync(this string @this, string content, UnicodeEncoding encoding = UnicodeEncoding.Utf8)
		{
			return GenericWriteAsync(@this, content ?? string.Empty, async (f, c) => await f.WriteFileRawAsync(c, encoding));
		}

		public static Task<bool> WriteFileAsync(this LTSFolder @this, string @file, string content, UnicodeEncoding encoding = UnicodeEncoding.Utf8)
		{
			return GenericWriteAsync(Path.Combine(@this.Path, @file), content ?? string.Empty, async (f, c) => await f.WriteFileRawAsync(c, encoding));
		}

		/// <summary>
		/// Append variants go through the same locked retry loop; null content appends nothing.
		/// </summary>
		public static Task<bool> AppendFileAsync(this LTSFile @this, string content, UnicodeEncoding encoding = UnicodeEncoding.Utf8)
		{
			return GenericWriteAsync(@this, content ?? string.Empty, async (f, c) => await f.AppendFileRawAsync(c, encoding));
		}
		public static Task<bool> AppendFileAsync(this string @this, string content, UnicodeEncoding encoding = UnicodeEncoding.Utf8)
		{
			return GenericWriteAsync(@this, content ?? string.Empty, async (f, c) => await f.AppendFileRawAsync(c, encoding));
		}

		public static Task<bool> AppendFileAsync(this LTSFolder @this, string @file, string content, UnicodeEncoding encoding = UnicodeEncoding.Utf8)
		{
			return GenericWriteAsync(Path.Combine(@this.Path, @file), content ?? string.Empty, async (f, c) => await f.AppendFileRawAsync(c, encoding));
		}

		/// <summary>
		/// Calls a ref-style helper to get the UI-thread task; if no task was produced, a completed
		/// task with null is returned.
		/// </summary>
		public static Task<LTSFile> PickFileAsync(DialogID dialogID, string commitButtonText = null, IList<string> exts = null, PickerViewMode view = PickerViewMode.List, PickerLocationId loc = PickerLocationId.DocumentsLibrary, string settingsID = null, bool addAllFiles = false)
		{
			Task<LTSFile> t = null;
			PickFileByRef(dialogID, commitButtonText, exts, view, loc, settingsID, addAllFiles, ref t);
			return t ?? Task.FromResult(default(LTSFile));
		}

		private static void PickFileByRef(
			DialogID dialogID,
			string commitButtonText, 
			IList<string> exts, PickerViewMode view, PickerLocationId loc, string settingsID, bool addAllFiles,
			ref Task<LTSFile> t)
		{
			// Runs on the UI thread. When ChangesCapture.ConsumeFFE returns true, the picker is
			// skipped and the first returned path is opened instead; an empty array gives null.
			t = AsyncTasks.RunInUI(async () =>
			{
				if (ChangesCapture.Instance.ConsumeFFE(dialogID.UniqueID, false, false, false, out string[] ffe))
				{
					return ffe.Length == 0 ? null : await LTSFile.GetFileFromPathAsync(ffe[0]);
				}

				LTSFile file = await LTSFile.FromUWPAsync(
					await ConfigurePicker(commitButtonText, exts, view, loc, settingsID, addAllFiles).PickSingleFileAsync());
				// With addAllFiles any file can be picked, so the choice is checked again: it is
				// dropped when its path ends with none of exts, ignoring case. For example, with
				// {".stl"}, "scan.STL" is kept and "scan.obj" becomes null.
				if (file != null && exts != null && exts.All(ext => !file.Path.EndsWith(ext, StringComparison.OrdinalIgnoreCase)))
				{
					file = null;
				}
				// The final choice is passed to AddFFE with the same flags as the ConsumeFFE call
				// above; its path is null when the picker was cancelled or the file was rejected.
				ChangesCapture.Instance.AddFFE(dialogID.UniqueID, new[] {file?.Path}, false, false, false);
				return file;
			});
		}

		public static Task<List<LTSFile>> PickFilesAsync(DialogID dialogID, string commitButtonText = null, IList<string> exts = null, PickerViewMode view = PickerViewMode.List, PickerLocationId loc = PickerLocationId.DocumentsLibrary, string settingsID = null, bool addAllFiles = false)
		{
			Task<List<LTSFile>> t = null;
			PickFilesByRef(dialogID, commitButtonText, exts, view, loc, settingsID, addAllFiles, ref t);
			return t ?? Task.FromResult(new List<LTSFile>(0));
		}

		private static void PickFilesByRef(
			DialogID dialogID,
			string commitButtonText, 
			IList<string> exts, PickerViewMode view, PickerLocationId loc, string settingsID, bool addAllFiles,
			ref Task<List<LTSFile>> t)
		{
			// On the ConsumeFFE path, paths that no longer resolve are dropped and the result is
			// returned before AddFFE. On the picker path, the files are converted, filtered by
			// extension, and only then recorded.
			t = AsyncTasks.RunInUI(async () =>
			{
				List<LTSFile> answer = new List<LTSFile>();
				if (ChangesCapture.Instance.ConsumeFFE(dialogID.UniqueID, true, false, false, out string[] ffe))
				{
					foreach (string f in ffe)
					{
						LTSFile workFile = await LTSFile.GetFileFromPathAsync(f);
						if (workFile != null)
						{
							answer.Add(workFile);
						}
					}

					return answer;
				}
				else
				{
					IReadOnlyList<Windows.Storage.StorageFile> files = await ConfigurePicker(
						commitButtonText, exts, view, loc, settingsID, addAllFiles).PickMultipleFilesAsync();
					foreach (Windows.Storage.StorageFile file in files)
					{
						LTSFile workFile = await LTSFile.FromUWPAsync(file);
						if (workFile != null)
						{
							answer.Add(workFile);
						}
					}

					EnsureFileExtensions(answer, exts);
				}

				ChangesCapture.Instance.AddFFE(dialogID.UniqueID, answer.Select(f => f.Path).ToArray(), true, false, false);
				return answer;
			});
		}

		public static Task<LTSFolder> PickFolderAsync(DialogID dialogID, PickerViewMode view = PickerViewMode.List, PickerLocationId loc = PickerLocationId.DocumentsLibrary, string settingsID = null, bool writeable = false)
		{
			Task<LTSFolder> t = null;
			PickFolderByRef(dialogID, view, loc, settingsID, writeable, ref t);
			return t ?? Task.FromResult(default(LTSFolder));
		}

		private static void PickFolderByRef(DialogID dialogID, PickerViewMode view, PickerLocationId loc, string settingsID, bool writeable, ref Task<LTSFolder> t)
		{
			// ConsumeFFE gets the writeable flag here, matching the flags later given to AddFFE
			// for this dialog.
			t = AsyncTasks.RunInUI(async () =>
			{
				if (ChangesCapture.Instance.ConsumeFFE(dialogID.UniqueID, false, true, writeable, out string[] ffe))
				{
					return ffe.Length == 0 ? null : await LTSFolder.GetFolderFromPathAsync(ffe[0]);
				}

				Windows.Storage.Pickers.FolderPicker folderPicker = new Windows.Storage.Pickers.FolderPicker
				{
					ViewMode = view.Cvt(),
					SuggestedStartLocation = loc.Cvt()
				};
				// Desktop WinUI pickers need the owner window handle before they are shown.
				WinRT.Interop.InitializeWithWindow.Initialize(folderPicker, AppInitializer.WindowHandle);
				if (!String.IsNullOrEmpty(settingsID))
				{
					folderPicker.SettingsIdentifier = settingsID;
				}

				// A folder picker needs at least one filter entry; "*" lets any folder be chosen.
				folderPicker.FileTypeFilter.Add("*");
				LTSFolder folder = await LTSFolder.FromUWPAsync(
					await folderPicker.PickSingleFolderAsync());
				// When write access is required, a folder that fails the probe is reported in a
				// message box and treated as cancelled.
				if (folder != null && writeable && !await folder.IsFolderWriteableAsync())
				{
					await MessageBox.ShowOkWithTitleAsync(Resources.GetString("FolderNotWriteable", folder.Path), new DialogID(0));
					folder = null;
				}
				ChangesCapture.Instance.AddFFE(dialogID.UniqueID, new [] { folder?.Path }, false, true, writeable);
				return folder;
			});
		}

		public static Task<LTSFile> PickSaveFileAsync(DialogID dialogID, IList<FileTypeChoice> choices = null, string suggestion = null, PickerLocationId loc = PickerLocationId.DocumentsLibrary, string settingsID = null)
		{
			Task<LTSFile> t = null;
			PickSaveFileByRef(dialogID, choices, suggestion, loc, settingsID, ref t);
			return t ?? Task.FromResult((LTSFile)null);
		}

		private static void PickSaveFileByRef(DialogID dialogID, IList<FileTypeChoice> choices, string suggestion, PickerLocationId loc, string settingsID, ref Task<LTSFile> t)
		{
			// On the ConsumeFFE path the save target is created from the first recorded path
			// instead of showing the picker.
			t = AsyncTasks.RunInUI(async () =>
			{
				if (ChangesCapture.Instance.ConsumeFFE(dialogID.UniqueID, false, false, true, out string[] ffe))
				{
					return ffe.Length == 0 ? null : await LTSFile.CreateFileFromPathAsync(ffe[0]);
				}

				Windows.Storage.Pickers.FileSavePicker newPicker = new Windows.Storage.Pickers.FileSavePicker
				{
					SuggestedStartLocation = loc.Cvt(),
				};
				WinRT.Interop.InitializeWithWindow.Initialize(newPicker, AppInitializer.WindowHandle);
				if (!String.IsNullOrEmpty(suggestion))
				{
					newPicker.SuggestedFileName = suggestion;
				}

				if (!String.IsNullOrEmpty(settingsID))
				{
					newPicker.SettingsIdentifier = settingsID;
				}

				if (choices != null)
				{
					// Each choice becomes one dropdown entry, with its caption mapped to its list
					// of file types.
					foreach (FileTypeChoice ftc in choices)
					{
						newPicker.FileTypeChoices.Add(ftc.Caption, ftc.FileTypes);
					}
				}
				LTSFile file = await LTSFile.FromUWPAsync(await newPicker.PickSaveFileAsync());
				ChangesCapture.Instance.AddFFE(dialogID.UniqueID, new [] { file?.Path }, false, false, true);
				return file;
			});
		}

		/// <summary>
		/// Atomically stores src into dst and compares the previous value with src. Both null gives
		/// true, one null gives false, and otherwise the old path must end with src's path,
		/// ignoring case. For example, "C:\Data\Root" against "c:\data\root" is true. dst is
		/// updated whatever the result.
		/// </summary>
		public static bool AreFoldersSame(ref LTSFolder dst, LTSFolder src)
		{
			LTSFolder newDst = Interlocked.Exchange(ref dst, src);
			if(newDst == null && src == null)
			{
				return true;
			}

			if (newDst == null || src == null)
			{
				return false;
			}

			return newDst.Path.EndsWith(src.Path, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Appends the platform separator only when it is missing: "C:\A" becomes "C:\A\", and
		/// "C:\A\" is unchanged.
		/// </summary>
		public static string MakeFolderPath(this string @this)
		{
			return @this.EndsWith(Path.DirectorySeparatorChar)
				? @this
				: @this + Path.DirectorySeparatorChar;
		}

		/// <summary>
		/// A null folder or missing file yields the default value; any exception is logged and also
		/// yields the default.
		/// </summary>
		public static async Task<T> DeserializeJsonData<T>(this LTSFolder @this, string name, bool showMessage = true)
		{
			T answer = default;
			try
			{
				if (@this == null)
				{
					return answer;
				}

				LTSFile file = await @this.TryGetFileAsync(name);
				if (file != null)
				{
					answer = await file.DeserializeJsonData<T>(showMessage);
				}
			}
			catch (Exception e)
			{
				RunningLog.Instance.LogException(e);
			}
			return answer;
		}

		/// <summary>
		/// The read uses noThrow, so a failed read gives an empty string and therefore the default,
		/// not an exception; parse errors are logged and give the default as well.
		/// </summary>
		public static async Task<T> DeserializeJsonData<T>(this LTSFile @this, bool showMessage = true)
		{
			try
			{
				string query = await @this.ReadTextFileAsync(showMessage, true);
				return String.IsNullOrEmpty(query)
					? default
					: JsonConvert.DeserializeObject<T>(query, new VersionConverter());
			}
			catch (Exception e)
			{
				RunningLog.Instance.LogException(e);
				return default;
			}
		}

		/// <summary>
		/// Same as DeserializeJsonData but restricted to reference types, returning null for empty
		/// or failing input.
		/// </summary>
		public static async Task<T> DeserializeJsonAsync<T>(this LTSFile @this, bool showMessage = true) where T : class
		{
			try
			{
				string query = await @this.ReadTextFileAsync(showMessage, true);
				return string.IsNullOrEmpty(query)
					? null
					: JsonConvert.DeserializeObject<T>(query, new VersionConverter());
			}
			catch(Exception e)
			{
				RunningLog.Instance.LogException(e);
				return null;
			}
		}

		/// <summary>
		/// How the file is created depends on the option. ReplaceExisting and FailIfExists run
		/// under the write lock for folder plus name, OpenIfExists under the read lock, and both
		/// paths retry ten times and return null on failure. GenerateUniqueName runs once, without
		/// a lock, and its exceptions propagate. With FailIfExists and an existing file, every try
		/// fails, so the call waits 10 × Timeout (5 s by default) and returns null.
		/// </summary>
		public static async Task<LTSFile> SafeCreateFileAsync(
			this LTSFolder @this,
			string fileName,
			CreationCollisionOption flags,
			bool showMessage = true)
		{
			bool success = false;
			int tries = 10;
			// Built with a backslash only for log and message text; the create calls use the
			// folder and name directly.
			string filePath = @this.Path + "\\" + fileName;
			LTSFile file = null;
			switch (flags)
			{
				case CreationCollisionOption.ReplaceExisting:
				case CreationCollisionOption.FailIfExists:
					file = await FileRWLocker.Instance.WriteAsync(@this, fileName, async () =>
					{
						LTSFile localFile = null;
						while (!success && tries > 0)
						{
							try
							{
								localFile = await @this.CreateFileAsync(fileName, flags);
								success = true;
							}
							catch (Exception)
							{
								success = false;
								await Task.Delay(Timeout);
								--tries;
							}
						}

						return localFile;
					});

					if (!success)
					{
						RunningLog.Instance.LogStacktrace($"{nameof(SafeCreateFileAsync)} *** Exceeded the number of tries to write the file {filePath}");
						if (showMessage)
						{
							await MessageBox.ShowOkAsync(
								Resources.GetString("Error_FileW_Title"),
								Resources.GetString("Error_FileW_Description", filePath),
								new DialogID(1));
						}
						return null;
					}
					break;

				case CreationCollisionOption.OpenIfExists:
					file = await FileRWLocker.Instance.ReadAsync(@this, fileName, async () =>
					{
						LTSFile localFile = null;
						while (!success && tries > 0)
						{
							try
							{
								localFile = await @this.CreateFileAsync(fileName, flags);
								success = true;
							}
							catch (Exception)
							{
								success = false;
								await Task.Delay(Timeout);
								--tries;
							}
						}

						return localFile;
					});
					if (!success)
					{
						RunningLog.Instance.LogStacktrace($"{nameof(SafeCreateFileAsync)} *** Exceeded the number of tries to read the file {filePath}");
						if (showMessage)
						{
							await MessageBox.ShowOkAsync(
								Resources.GetString("Error_FileW_Title"),
								Resources.GetString("Error_FileR_Description", filePath),
								new DialogID(2));
						}
						return null;
					}
					break;

				case CreationCollisionOption.GenerateUniqueName:
					file = await @this.CreateFileAsync(fileName, flags);
					break;
			}

			return file;
		}

		/// <summary>
		/// If no settings are passed, reference loops are configured to raise an error. The
		/// converter is appended to the settings object itself, so a settings instance reused by
		/// the caller gains one more converter per call. Any serialize or write failure, including
		/// the IOException from exhausted write retries, is logged and reported as AccessDenied.
		/// </summary>
		public static async Task<PortalResult> SerializeJsonDataAsync<T>(this LTSFile @this, T data, Newtonsoft.Json.JsonSerializerSettings serializerSettings = null, string keyParam = null)
		{
			PortalResult answer = new PortalResult() { ServerResult = EResult.Success };
			try
			{
				serializerSettings ??= new Newtonsoft.Json.JsonSerializerSettings()
				{
					ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Error
				};

				serializerSettings.Converters.Add(new VersionConverter());
				string newData = JsonConvert.SerializeObject(data, serializerSettings);
				await @this.WriteFileAsync(newData, encoding: UnicodeEncoding.Utf8);
			}
			catch (Exception e)
			{
				RunningLog.Instance.LogException(e);
				answer.ServerResult = EResult.AccessDenied;
			}

			return answer;
		}

		/// <summary>
		/// An optional backup is made first, then the file is replaced and written through the
		/// retrying WriteFileAsync. The return value is the file's DisplayName, and exceptions
		/// propagate to the caller.
		/// </summary>
		public static async Task<string> SerializeJsonDataAsync<T>(this LTSFolder @this, string name, T data, bool createBakFile = true, string keyParam = null) where T : class
		{
			if(createBakFile)
			{
				await @this.MakeBackupOfAsync(name);
			}

			LTSFile file = await @this.CreateFileAsync(name, CreationCollisionOption.ReplaceExisting);
			if (@file == null)
			{
				return null;
			}

			string json = JsonConvert.SerializeObject(data, new VersionConverter());
			await file.WriteFileAsync(json);

			return @file.DisplayName;
		}

		/// <summary>
		/// A null folder yields null. A missing file reaches ReadBinaryFileAsync as null, which
		/// returns an empty array, so "missing" comes back as empty rather than null. A read that
		/// exhausts its retries throws, is logged here, and gives null.
		/// </summary>
		public static async Task<byte[]> LoadBytes(this LTSFolder @this, string name)
		{
			byte[] bytes = null;
			try
			{
				if (@this == null)
				{
					return null;
				}

				LTSFile file = await @this.TryGetFileAsync(name);
				bytes = await file.ReadBinaryFileAsync();
			}
			catch (Exception e)
			{
				RunningLog.Instance.LogException(e);
			}
			return bytes;
		}

		/// <summary>
		/// An existing file whose attribute string contains "r" is not overwritten: the refusal is
		/// logged and null is returned. Otherwise the file is replaced and the DisplayName of the
		/// written file is returned.
		/// </summary>
		public static async Task<string> SaveBinary(this LTSFolder @this, string name, byte[] data)
		{
			if (@this == null)
			{
				return null;
			}

			LTSFile oldFile = await @this.TryGetFileAsync(name);
			if (oldFile != null)
			{
				if ((await oldFile.GetAttributesAsync()).Contains("r"))
				{
					RunningLog.Instance.WriteLine($"{nameof(SaveBinary)} *** Cannot write to read-only file {@this.Path}\\{name}");
					return null;
				}
			}

			return await (await @this.CreateFileAsync(name, CreationCollisionOption.ReplaceExisting)).SaveBinary(data);
		}

		/// <summary>
		/// A null file yields null; write failures from WriteFileAsync propagate.
		/// </summary>
		public static async Task<string> SaveBinary(this LTSFile @this, byte[] data)
		{
			string answer = null;
			if (@this != null)
			{
				await @this.WriteFileAsync(data);
				answer = @this.DisplayName;
			}

			return answer;
		}

		/// <summary>
		/// Each struct is marshalled into one reusable unmanaged buffer of SizeOf&lt;T&gt; bytes
		/// and copied into the next slot. For example, 3 items of 12 bytes give 36 bytes, with item
		/// i at offset 12·i. A null collection gives an empty array.
		/// </summary>
		public static byte[] SaveBinary<T>(IList<T> collection) where T : struct
		{
			if (collection == null)
			{
				return Array.Empty<byte>();
			}

			int size = Marshal.SizeOf<T>();
			byte[] data = new byte[collection.Count * size];
			IntPtr ptr = Marshal.AllocHGlobal(size);
			for (int i = 0; i < collection.Count; ++i)
			{
				Marshal.StructureToPtr(collection[i], ptr, true);
				Marshal.Copy(ptr, data, i * size, size);
			}

			Marshal.FreeHGlobal(ptr);
			return data;
		}

		/// <summary>
		/// Reads one struct every SizeOf&lt;T&gt; bytes; for example, 36 bytes with a 12-byte
		/// struct give 3 items, from offsets 0, 12 and 24. The input length is expected to be a
		/// multiple of the struct size. Null or empty input gives an empty list.
		/// </summary>
		public static unsafe List<T> LoadBinary<T>(byte[] input) where T : struct
		{
			List<T> items = new List<T>();
			if (input == null || input.Length == 0)
			{
				return items;
			}

			int size = Marshal.SizeOf<T>();
			for(int i = 0; i < input.Length;)
			{
				fixed (byte* b = &input[i])
				{
					items.Add(Marshal.PtrToStructure<T>(new IntPtr(b)));
				}
				i += size;
			}
			return items;
		}

		/// <summary>
		/// data must hold at least one structure's worth of bytes, because its first element is
		/// pinned and read as a T.
		/// </summary>
		public static unsafe T ToStructure<T>(byte[] data)
		{
			fixed (byte* ptr = &data[0])
			{
				return Marshal.PtrToStructure<T>(new IntPtr(ptr));
			}
		}

		/// <summary>
		/// Inverse of ToStructure: the value is marshalled into a temporary unmanaged buffer,
		/// copied into a managed array, and the buffer is freed.
		/// </summary>
		public static byte[] FromStructure<T>(T data)
		{
			int size = Marshal.SizeOf(data);
			byte[] answer = new byte[size];
			IntPtr ptr = Marshal.AllocHGlobal(size);
			Marshal.StructureToPtr(data, ptr, true);
			Marshal.Copy(ptr, answer, 0, size);
			Marshal.FreeHGlobal(ptr);
			return answer;
		}

		/// <summary>
		/// Deserializes XML created text file
		/// </summary>
		public static async Task<T> DeserializeXMLData<T>(this LTSFolder @this, string filename) where T : new()
		{
			// A missing file reaches the file overload as null, which returns the default, so only
			// unexpected errors reach the catch.
			T data = default;
			try
			{
				data = await (await @this.TryGetFileAsync(filename)).DeserializeXMLData<T>();
			}
			catch (Exception e)
			{
				RunningLog.Instance.LogException(e);
			}
			return data;
		}

		/// <summary>
		/// Deserializes XML created text file
		/// </summary>
		public static async Task<T> DeserializeXMLData<T>(this LTSFile @this)
		{
			// The read shows no message and does not throw, so a failed read reaches FromXMLString
			// as an empty string; any exception there is logged and yields the default.
			if (@this == null)
			{
				return default;
			}

			try
			{
				return (await @this.ReadTextFileAsync(false, true)).FromXMLString<T>();
			}
			catch (Exception e)
			{
				RunningLog.Instance.LogException(e);
				return default;
			}
		}

		/// <summary>
		/// Serializes text file as XML
		/// </summary>
		public static async Task<LTSFile> SerializeXMLData<T>(this LTSFolder @this, string name, T data, UnicodeEncoding encoding = UnicodeEncoding.Utf8)
		{
			// Writes with the byte-order-mark flag set. A null folder, a failed create or any
			// exception gives null.
			if (@this == null)
			{
				return null;
			}

			try
			{
				LTSFile file = await @this.CreateFileAsync(name, CreationCollisionOption.ReplaceExisting);
				if (file == null)
				{
					return null;
				}
				await file.WriteFileAsync(data.AsXMLBytesArray(new XmlWriterSettings(), encoding, true));
				return file;
			}
			catch (Exception e)
			{
				RunningLog.Instance.LogException(e);
				return null;
			}
		}

		/// <summary>
		/// Serializes text file as XML
		/// </summary>
		public static async Task<LTSFile> SerializeXMLData<T>(this LTSFile @this, T data, UnicodeEncoding encoding = UnicodeEncoding.Utf8) where T : class
		{
			// Unlike the folder overload, write failures are not caught here, so the IOException
			// from exhausted retries reaches the caller.
			if (@this == null)
			{
				return null;
			}
			await @this.WriteFileAsync(data.AsXMLBytesArray(new XmlWriterSettings(), encoding, true));
			return @this;
		}

		/// <summary>
		/// Turns an ms-appx or ms-appdata URI into a file path, then checks the file in its
		/// directory. A miss or an error is logged and gives false.
		/// </summary>
		public static async Task<bool> IsFilePresent(this Uri uri)
		{
			if (!TryComputeFilePathFromURI(uri, out string p))
			{
				return false;
			}

			try
			{
				bool answer = await (await LTSFolder.GetFolderFromPathAsync(Legacy.GetDirectoryName(p))).IsFilePresent(Legacy.GetFileName(p));
				if(!answer)
				{
					RunningLog.Instance.WriteLine($"{nameof(IsFilePresent)} *** Couldn't find '{uri}' file");
				}
				return answer;

			}
			catch
			{
				RunningLog.Instance.WriteLine($"{nameof(IsFilePresent)} *** Couldn't find '{uri}' file");
				return false;
			}
		}

		/// <summary>
		/// ms-appx maps to the installed location. ms-appdata maps by its leading segment to the
		/// local, temp or roaming folder, and that segment is removed. For example, a local path of
		/// "/local/data/x.json" becomes LocalFolder.Path + "\data\x.json". Any other scheme or
		/// segment leaves the base path empty and returns false.
		/// </summary>
		public static bool TryComputeFilePathFromURI(Uri uri, out string p)
		{
			p = string.Empty;
			if (null == uri)
			{
				return false;
			}

			if (!uri.IsLoopback)
			{
				RunningLog.Instance.WriteLine($"{nameof(IsFilePresent)} *** Couldn't find '{uri}' file");
				return false;
			}

			string path = string.Empty;
			string localPath = uri.LocalPath.Replace('/', '\\');
			switch (uri.Scheme)
			{
				case "ms-appx":
					path = InstalledLocation.Path;
					break;

				case "ms-appdata":
					if (localPath.StartsWith("\\local", StringComparison.OrdinalIgnoreCase))
					{
						path = LocalFolder.Path;
						localPath = localPath.Remove(0, 6);
					}

					if (localPath.StartsWith("\\temp", StringComparison.OrdinalIgnoreCase))
					{
						path = TemporaryFolder.Path;
						localPath = localPath.Remove(0, 5);
					}

					if (localPath.StartsWith("\\roaming", StringComparison.OrdinalIgnoreCase))
					{
						path = RoamingFolder.Path;
						localPath = localPath.Remove(0, 8);
					}

					break;
			}

			if (string.IsNullOrWhiteSpace(path))
			{
				return false;
			}

			p = path + localPath;
			return true;
		}

		/// <summary>
		/// Every failure, including a missing file, ends silently.
		/// </summary>
		public static async Task DeleteFileAsync(this LTSFolder @this, string name, StorageDeleteOption option = StorageDeleteOption.PermanentDelete)
		{
			if (@this == null)
			{
				return;
			}

			try
			{
				LTSFile file = await @this.TryGetFileAsync(name);
				if (file == null)
				{
					return;
				}

				await file.DeleteAsync(option);
			}
			catch
			{
				// Failure to delete is ok
			}
		}

		public static async Task<T> DeserializeProtectedJsonData<T>(this string @this, bool showMessage = true, bool decrypt = false, string keyParam = null)
		{
			T answer = default;
			try
			{
				var fileName = @this;
				var f = await LocalFolder.GetLTSAsync();
				var ss = await f.SafeCreateFileAsync(fileName, CreationCollisionOption.OpenIfExists);
				var readFile = await ss.ReadTextFileAsync(showMessage, true);
				string data = readFile;
				if(decrypt)
				{
					data = await DecryptStringAsync(data, keyParam);
				}
				return string.IsNullOrEmpty(data)
					? default
					: JsonConvert.DeserializeObject<T>(data, new VersionConverter());
			}
			catch (Exception e)
			{
				RunningLog.Instance.LogException(e);
				return answer;
			}
		}

		/// <summary>
		/// A failure while encrypting or writing deletes the file, so a stale copy does not stay
		/// behind, and the result is still Success. Only serialization or folder lookup failures
		/// give AccessDenied. A failed encryption returns an empty string, which is then written as
		/// an empty file.
		/// </summary>
		public static async Task<PortalResult> SerializeProtectedJsonDataAsync<T>(this string @this, T data, Newtonsoft.Json.JsonSerializerSettings serializerSettings = null, bool encrypt = false, string keyParam = null)
		{
			PortalResult answer = new PortalResult() { ServerResult = EResult.Success };
			try
			{
				serializerSettings ??= new Newtonsoft.Json.JsonSerializerSettings()
				{
					ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Error
				};

				string content = JsonConvert.SerializeObject(data, serializerSettings);
				LTSFolder folder = await LocalFolder.GetLTSAsync();
				try
				{
					if (encrypt)
					{
						content = await EncryptStringAsync(content, keyParam);
					}

					await (await folder.SafeCreateFileAsync(@this, CreationCollisionOption.ReplaceExisting)).WriteFileAsync(content, encoding: UnicodeEncoding.Utf8);
				}
				catch
				{
					await folder.DeleteFileAsync(@this, StorageDeleteOption.PermanentDelete);
				}
			}
			catch (Exception e)
			{
				RunningLog.Instance.LogException(e);
				answer.ServerResult = EResult.AccessDenied;
			}

			return answer;
		}

		/// <summary>
		/// A null file gets a fixed default name. With a hash, the whole file is read, and a null
		/// file then gives size 0 and the hash of an empty array. Without a hash, the size comes
		/// from GetSizeAsync, with 0 for a null file or an unknown size.
		/// </summary>
		public static async Task<Portal.ProjectFile> AsProjectFileAsync(this LTSFile @this, string contentType, string tag, bool withHash = true)
		{
			Portal.ProjectFile p = new Portal.ProjectFile();
			p.ContentType.Set(contentType);
			p.TagString.Set(tag);
			p.FileName.Set(@this?.Name ?? "project.manager360");
			if (withHash)
			{
				byte[] bytes = await @this.ReadBinaryFileAsync();
				p.FileSize.Set((ulong)bytes.Length);
				p.Hash.Set(HashFunction.Hash(bytes));
			}
			else
			{
				p.FileSize.Set(@this == null ? 0ul : (ulong)(await @this.GetSizeAsync()).GetValueOrDefault());
			}

			return p;
		}

		/// <summary>
		/// Creates the subfolder with the given option, then writes its desktop.ini so the shell
		/// shows displayName.
		/// </summary>
		public static async Task<LTSFolder> CreateFolderExtAsync(this LTSFolder @this, string name, string displayName, CreationCollisionOption options = CreationCollisionOption.FailIfExists)
		{
			LTSFolder subFolder = await @this.CreateFolderAsync(name, options);
			await HideFolderAsync(name, displayName, subFolder);
			return subFolder;
		}

		/// <summary>
		/// Writes a desktop.ini whose LocalizedResourceName sets the name the shell shows and whose
		/// InfoTip sets the tooltip; degree signs are removed from the tip. The folder gets the
		/// system attribute and the ini gets system plus hidden, because the shell reads
		/// desktop.ini only in such folders. Failures are logged, not thrown.
		/// </summary>
		public static async Task HideFolderAsync(string name, string displayName, LTSFolder folder)
		{
			try
			{
				LTSFile desktopIni = await folder.CreateFileAsync("desktop.ini", CreationCollisionOption.ReplaceExisting);

				string infoTip = Resources.GetString("ProjectFolder_InfoTip", Resources.GetString("Manager_DisplayName"), name);
				string localizedResourceName = $"LocalizedResourceName={displayName}";
				string iniContent = $"[.ShellClassInfo]\r\nConfirmFileOp=0\r\n{localizedResourceName}\r\nInfoTip={infoTip.Replace("°", "")}\r\n";
				await desktopIni.WriteFileAsync(iniContent, encoding: UnicodeEncoding.Utf8);
				bool folderSet = await IOFuncMapImplementation.Instance.SetDirectoryAttributesAsync(folder.Path, "s");
				bool iniSet = await IOFuncMapImplementation.Instance.SetFileAttributesAsync(desktopIni.Path, "sh");
				if (!(folderSet && iniSet))
				{
					RunningLog.Instance.WriteLine("Error while creating desktop.ini.");
				}
			}
			catch (Exception e)
			{
				RunningLog.Instance.LogException(e, "Error while creating desktop.ini.");
			}
		}

		/// <summary>
		/// Lists the top-level files of projectFolder\relativePath as history entries. The tag is
		/// tagPrefix + relativePath, sizes are read without hashing, and Folder is set to
		/// relativePath. A folder that cannot be opened gives an empty list.
		/// </summary>
		public static async Task<List<Portal.ProjectFile>> GetFilesInFolder(this LTSFolder projectFolder, string relativePath, string tagPrefix)
		{
			List<Portal.ProjectFile> fileInfos = new List<Portal.ProjectFile>();
			string tag = tagPrefix + relativePath;
			string historyFolder = Legacy.CombinePaths(projectFolder.Path, relativePath);
			LTSFolder folder;
			try
			{
				folder = await LTSFolder.GetFolderFromPathAsync(historyFolder);
			}
			catch
			{
				return fileInfos;
			}

			if (folder == null)
			{
				return fileInfos;
			}

			List<LTSFile> files = await folder.GetFilesAsync();
			if (files != null)
			{
				foreach (LTSFile histFile in files)
				{
					Portal.ProjectFile fileInfo = await histFile.AsProjectFileAsync("application/history", tag, withHash: false);
					fileInfo.Folder.Set(relativePath);
					fileInfos.Add(fileInfo);
				}
			}

			return fileInfos;
		}

		/// <summary>
		/// The methods from here on mostly forward to IOFuncMapImplementation.Instance unchanged;
		/// only GetFreeSpaceAsync adds a check of its own.
		/// </summary>
		public static Task<FoundObjects> ListFilesAsync(string path)
		{
			return IOFuncMapImplementation.Instance.ListFilesAsync(path);
		}

		public static Task<FoundObjects> ListAllFilesAsync(string path)
		{
			return IOFuncMapImplementation.Instance.ListAllFilesAsync(path);
		}

		public static Task<FoundObjects> ListDirectoriesAsync(string path)
		{
			return IOFuncMapImplementation.Instance.ListDirectoriesAsync(path);
		}

		public static Task<FoundObjects> ListAllDirectoriesAsync(string path)
		{
			return IOFuncMapImplementation.Instance.ListAllDirectoriesAsync(path);
		}

		/// <summary>
		/// Relative paths and paths starting with a backslash, such as "\\server\share" or "\dir",
		/// give null without a call; IsSpaceAvailableAsync treats null as enough space.
		/// </summary>
		public static async Task<long?> GetFreeSpaceAsync(string path)
		{
			if (!Legacy.IsPathRooted(path) || path.StartsWith("\\", StringComparison.OrdinalIgnoreCase))
			{
				return null;
			}

			return await IOFuncMapImplementation.Instance.GetFreeSpaceAsync(path);
		}

		public static Task<string> GetFileAttributesAsync(string path)
		{
			return IOFuncMapImplementation.Instance.GetFileAttributesAsync(path);
		}

		public static Task<string> GetDirectoryAttributesAsync(string path)
		{
			return IOFuncMapImplementation.Instance.GetDirectoryAttributesAsync(path);
		}

		public static Task ZeroFileAsync(this LTSFile @this, string suffix = null)
		{
			return IOFuncMapImplementation.Instance.ZeroFileAsync(@this, suffix);
		}

		/// <summary>
		/// SyncedFile calls this to empty a file before writing in write mode.
		/// </summary>
		public static Task EmptyFileAsync(this LTSFile @this)
		{
			return IOFuncMapImplementation.Instance.EmptyFileAsync(@this);
		}

		public static Task WriteFileRawAsync(this LTSFile @this, byte[] content)
		{
			return IOFuncMapImplementation.Instance.WriteFileRawAsync(@this, content);
		}

		public static Task<byte[]> ReadAsBinaryRawAsync(this LTSFile @this)
		{
			return IOFuncMapImplementation.Instance.ReadAsBinaryRawAsync(@this);
		}

		public static Task<byte[]> PreviewBinaryFileRawAsync(this LTSFile @this, long position, long length)
		{
			return IOFuncMapImplementation.Instance.PreviewBinaryFileRawAsync(@this, position, length);
		}

		public static Task WriteFileRawAsync(this LTSFile @this, string content, UnicodeEncoding encoding)
		{
			return IOFuncMapImplementation.Instance.WriteFileRawAsync(@this, content, encoding);
		}

		public static Task AppendFileRawAsync(this LTSFile @this, string content, UnicodeEncoding encoding)
		{
			return IOFuncMapImplementation.Instance.AppendFileRawAsync(@this, content, encoding);
		}

		public static Task<string> ReadAsTextRawAsync(this LTSFile @this, UnicodeEncoding encoding)
		{
			return IOFuncMapImplementation.Instance.ReadAsTextRawAsync(@this, encoding);
		}

		public static Task<IOResult<Tuple<DateTime, DateTime, bool>>> OpenFileAsync(string path)
		{
			return IOFuncMapImplementation.Instance.OpenFileAsync(path);
		}

		public static Task<IOResult<Tuple<DateTime, DateTime, bool>>> OpenDirectoryAsync(string path)
		{
			return IOFuncMapImplementation.Instance.OpenDirectoryAsync(path);
		}

		public static Task<IOResult<string>> CreateFileAsync(string path, CreationCollisionOption option)
		{
			return IOFuncMapImplementation.Instance.CreateFileAsync(path, option);
		}

		public static Task<IOResult<string>> CreateDirectoryAsync(string path, CreationCollisionOption option)
		{
			return IOFuncMapImplementation.Instance.CreateDirectoryAsync(path, option);
		}

		public static Task<bool> DeleteFileAsync(string path, StorageDeleteOption option)
		{
			return IOFuncMapImplementation.Instance.DeleteFileAsync(path, option);
		}

		public static Task<bool> DeleteDirectoryAsync(string path, StorageDeleteOption option)
		{
			return IOFuncMapImplementation.Instance.DeleteDirectoryAsync(path, option);
		}

		public static Task<IOResult<long>> GetFileSizeAsync(string path)
		{
			return IOFuncMapImplementation.Instance.GetFileSizeAsync(path);
		}

		public static Task<IOResult<long>> GetDirectorySizeAsync(string path)
		{
			return IOFuncMapImplementation.Instance.GetDirectorySizeAsync(path);
		}

		public static Task<bool> MoveDirectoryAsync(string fromPath, string to)
		{
			return IOFuncMapImplementation.Instance.MoveDirectoryAsync(fromPath, to);
		}

		public static Task<bool> CheckNonZeroFile(this LTSFolder @this, string name)
		{
			return IOFuncMapImplementation.Instance.CheckNonZeroFile(@this, name);
		}

		public static Task<bool> BackupFileAsync(string path)
		{
			return IOFuncMapImplementation.Instance.BackupFileAsync(path);
		}

		public static Task<bool> FilteredCopyAsync(string src, string dst, string include, string exclude)
		{
			return IOFuncMapImplementation.Instance.FilteredCopyAsync(src, dst, include, exclude);
		}

		public static Task<bool> FilteredMoveAsync(string src, string dst, string include, string exclude)
		{
			return IOFuncMapImplementation.Instance.FilteredMoveAsync(src, dst, include, exclude);
		}

		public static Task<IOResult<string>> CopyFileAsync(string src, string dst, NameCollisionOption option)
		{
			return IOFuncMapImplementation.Instance.CopyFileAsync(src, dst, option);
		}

		public static Task<IOResult<string>> MoveFile2Async(string src, string dst, NameCollisionOption option)
		{
			return IOFuncMapImplementation.Instance.MoveFile2Async(src, dst, option);
		}

		public static Task<IOResult<string>> CopyAndReplaceFileAsync(string src, string dst)
		{
			return IOFuncMapImplementation.Instance.CopyAndReplaceFileAsync(src, dst);
		}

		public static Task<IOResult<string>> MoveAndReplaceFileAsync(string src, string dst)
		{
			return IOFuncMapImplementation.Instance.MoveAndReplaceFileAsync(src, dst);
		}

		public static Task<IOResult<string>> CopyDirectoryAsync(string src, string dst, NameCollisionOption option)
		{
			return IOFuncMapImplementation.Instance.CopyDirectoryAsync(src, dst, option);
		}

		public static Task<IOResult<string>> MoveDirectory2Async(string src, string dst, NameCollisionOption option)
		{
			return IOFuncMapImplementation.Instance.MoveDirectory2Async(src, dst, option);
		}

		public static Task<bool> ZipDirectoryAsync(string src, string dst, string include, string exclude)
		{
			return IOFuncMapImplementation.Instance.ZipDirectoryAsync(src, dst, include, exclude);
		}

		public static Task<bool> UnzipArchiveAsync(string src, string dst)
		{
			return IOFuncMapImplementation.Instance.UnzipArchiveAsync(src, dst);
		}

		public static Task<LTSFolder> DirectoryExistsAsync(string path)
		{
			return IOFuncMapImplementation.Instance.DirectoryExistsAsync(path);
		}

		public static Task<LTSFile> FileExistsAsync(string path)
		{
			return IOFuncMapImplementation.Instance.FileExistsAsync(path);
		}

		public static Task<bool[]> FSObjectsExistAsync(string[] paths)
		{
			return IOFuncMapImplementation.Instance.FSObjectsExistAsync(paths);
		}

		public static Task<bool> FSObjectExistsAsync(string path)
		{
			return IOFuncMapImplementation.Instance.FSObjectExistsAsync(path);
		}

		internal static Task<IOResult<Tuple<FileEntryChange[], bool>>> AddIOWatchAsync(string path, string exts, bool recursive, string id, string content, bool fullDifference)
		{
			return IOFuncMapImplementation.Instance.AddIOWatch(path, exts, recursive, id, content, fullDifference);
		}

		internal static Task<bool> RemoveIOWatchAsync(string id)
		{
			return IOFuncMapImplementation.Instance.RemoveIOWatchAsync(id);
		}

		internal static Task<IOResult<FileEntryChange[]>> SyncIOWatcherAsync(string id)
		{
			return IOFuncMapImplementation.Instance.SyncIOWatcherAsync(id);
		}

		internal static Task<bool> PauseIOWatchAsync(string id)
		{
			return IOFuncMapImplementation.Instance.PauseIOWatchAsync(id);
		}

		internal static Task<IOResult<FileEntryChange[]>> ResumeIOWatchAsync(string id)
		{
			return IOFuncMapImplementation.Instance.ResumeIOWatchAsync(id);
		}

		public static Task<IOResult<bool>> CreateProcessAsync(string path, string arguments)
		{
			return IOFuncMapImplementation.Instance.CreateProcessAsync(path, arguments);
		}

		public static Task<bool> LaunchAsync(string path)
		{
			return IOFuncMapImplementation.Instance.LaunchAsync(path);
		}

		public static Task<bool> OpenInExplorerAsync(string path)
		{
			return IOFuncMapImplementation.Instance.OpenInExplorerAsync(path);
		}

		public static Task<IOResult<Tuple<string, DateTime, DateTime, bool>>> GetLibraryFolderAsync(string code)
		{
			return IOFuncMapImplementation.Instance.GetLibraryFolderAsync(code);
		}

		public static Task<string> GetContentTypeAsync(string path)
		{
			return IOFuncMapImplementation.Instance.GetContentTypeAsync(path);
		}

		public static Task<IOResult<string>> GetActualNameAsync(string path)
		{
			return IOFuncMapImplementation.Instance.GetActualNameAsync(path);
		}

		/// <summary>
		/// These return the cached fields as they are, without resolving anything, so they can be
		/// null before the first lookup or after a clear.
		/// </summary>
		public static LTSFolder GetRawRootFolder()
		{
			return _rootFolder;
		}

		public static LTSFolder GetRawProjectFolder()
		{
			return _projectsFolder;
		}

		/// <summary>
		/// Token under which the root is stored in the future access list, and the prefix of every
		/// GetFolderToken value. It is "RootFolder" with no postfix and "RootFolder_user1" for
		/// postfix "user1".
		/// </summary>
		private static string RootFolderPath => $"RootFolder{(string.IsNullOrWhiteSpace(RootFolderPostfix) ? string.Empty : "_" + RootFolderPostfix)}";
		public static string RootFolderPostfix { get; private set; }

		/// <summary>
		/// Null becomes empty. The caches are cleared before the root is resolved again, so the
		/// lookup uses the new token instead of returning the old cached folder.
		/// </summary>
		public static async Task SetRootFolderPostfixAsync(string value)
		{
			RootFolderPostfix = value ?? string.Empty;
			await ClearCachedFoldersAsync();
			await GetRootFolderAsync(); // Force early evaluation and switch
		}

		/// <summary>
		/// A configured download path wins; otherwise the user's Downloads folder is used.
		/// </summary>
		public static string DownloadRootFolder
		{
			get
			{
				return !string.IsNullOrWhiteSpace(SettingsStoreBase.DownloadRootPath) ? SettingsStoreBase.DownloadRootPath : Windows.Storage.UserDataPaths.GetDefault().Downloads;
			}
		}

		/// <summary>
		/// Needs a BrandID; without one it returns null. When both the local PackageCacheSuffix
		/// folder and the brand's publisher-cache folder exist, the local one is moved into the
		/// shared one and deleted, and every "Merge.wtu" file is then removed recursively. The
		/// shared folder is preferred and the local one is the fallback.
		/// </summary>
		public static async Task<LTSFolder> GetInstalledPackagesFolderAsync()
		{
			if (!BrandConfig.GetString("BrandID", out string brandID))
			{
				return null;
			}

			LTSFolder globalCache = null;
			try
			{
				globalCache =
					await LTSFolder.FromUWPAsync(Windows.Storage.ApplicationData.Current.GetPublisherCacheFolder(PackageCachePrefix));
				if (globalCache != null)
				{
					globalCache = await globalCache.CreateFolderAsync(brandID, CreationCollisionOption.OpenIfExists);
				}
			}
			catch
			{
				// The publisher cache may be unavailable
			}

			LTSFolder local = await LocalFolder.GetLTSAsync();
			if (local == null)
			{
				return null;
			}

			LTSFolder localCache = await local.TryGetFolderAsync(PackageCacheSuffix);
			if (localCache != null && globalCache != null)
			{
				await localCache.MoveAsync(globalCache, NameCollisionOption.ReplaceExisting);
				await localCache.DeleteAsync(StorageDeleteOption.PermanentDelete);

				List<LTSFile> undesiredFiles = await globalCache.GetRecursiveFilesAsync("Merge.wtu");
				foreach (LTSFile f in undesiredFiles)
				{
					await f.DeleteAsync(StorageDeleteOption.PermanentDelete);
				}
				localCache = null;
			}

			return globalCache ?? localCache;
		}

		/// <summary>
		/// Clears in order: the project and scene properties first (their events fire with null),
		/// then both caches, then RootFolder, and finally ProjectFolderChangedAsync with (null,
		/// null).
		/// </summary>
		public static async Task ClearCachedFoldersAsync()
		{
			await ProjectFolder.SetAsync(null);
			await SceneFolder.SetAsync(null);
			Interlocked.Exchange(ref _projectsFolder, null);
			Interlocked.Exchange(ref _rootFolder, null);
			await RootFolder.SetAsync(null);
			await ProjectFolderChangedAsync.InvokeAsync(Tuple.Create((LTSFolder)null, (LTSFolder)null));
		}

		/// <summary>
		/// Returns the cached folder when there is one. A filePath under the root is taken as a
		/// project file, and its grandparent directory is used only if it ends with the projects
		/// folder name. For example, "&lt;root&gt;\&lt;projects&gt;\P1\scan.xml" gives
		/// "&lt;root&gt;\&lt;projects&gt;". Otherwise the projects folder is opened or created
		/// under the root. Each success updates the cache and fires ProjectFolderChangedAsync.
		/// </summary>
		public static async Task<LTSFolder> GetProjectsFolder(string filePath = null)
		{
			string projectsFolderName = Constants.PATH_TO_MANAGER_PROJECTS;
			LTSFolder answer = _projectsFolder;
			if (answer != null)
			{
				return answer;
			}

			LTSFolder rootFolder = await GetRootFolderAsync();
			if (rootFolder != null)
			{
				// The trailing backslash stops a sibling such as "D:\Root2\x" from matching root
				// "D:\Root". A path under the root whose grandparent does not match falls through
				// to null without being cached.
				if (!String.IsNullOrEmpty(filePath) && filePath.StartsWith(rootFolder.Path + "\\"))
				{
					// We are loading a project
					try
					{
						string folderPath = Legacy.GetDirectoryName(Legacy.GetDirectoryName(filePath));
						if(!string.IsNullOrEmpty(folderPath) && folderPath.EndsWith(projectsFolderName))
						{
							LTSFolder folder = await LTSFolder.GetFolderFromPathAsync(folderPath);
							Interlocked.Exchange(ref _projectsFolder, folder);
							await ProjectFolderChangedAsync.InvokeAsync(Tuple.Create(rootFolder, folder));
							return folder;
						}
					}
					catch
					{
						// Project specified file path is inconsistent
					}
				}
				else
				{
					// New project - create needed folders
					LTSFolder folder2 = await rootFolder.CreateFolderAsync(projectsFolderName, CreationCollisionOption.OpenIfExists);
					Interlocked.Exchange(ref _projectsFolder, folder2);
					await ProjectFolderChangedAsync.InvokeAsync(Tuple.Create(rootFolder, folder2));
					return folder2;
				}
			}
			return null;
		}

		/// <summary>
		/// For AppLocal and Shared, the cached folder is returned first. Otherwise the lookup tries
		/// the shared publisher-cache map, then the future access list token, and if the token is
		/// absent the brand's configured path. A found folder resets the projects cache, becomes
		/// the new cache, and is published through RootFolder and ProjectFolderChangedAsync. Any
		/// exception gives null.
		/// </summary>
		public static async Task<LTSFolder> GetRootFolderAsync()
		{
			LTSFolder answer;
			switch (Location.Value)
			{
				case ELocation.AppLocal:
				case ELocation.Shared:
					try
					{
						answer = _rootFolder;
						if (answer != null)
						{
							return answer;
						}

						answer = await GetGlobalFolderAsync();
						if (answer == null)
						{
							if (!StorageApplicationPermissions.FutureAccessList.ContainsItem(RootFolderPath))
							{
								answer = await GetRootFolderForBrand();
							}
							else
							{
								// FastLocationsOnly limits retrieval to locations the system
								// considers fast to reach.
								Windows.Storage.StorageFolder folder = await StorageApplicationPermissions.FutureAccessList.GetFolderAsync(RootFolderPath, AccessCacheOptions.FastLocationsOnly);
								answer = await LTSFolder.FromUWPAsync(folder);
							}
						}

						if (answer == null)
						{
							return null;
						}

						// We now know the location of the folder. Update corresponding entries.
						Interlocked.Exchange(ref _projectsFolder, null);
						// The projects cache is cleared before the new root is stored, so
						// GetProjectsFolder cannot return a folder from the old root.
						Interlocked.Exchange(ref _rootFolder, answer);
						await RootFolder.SetAsync(answer);
						await ProjectFolderChangedAsync.InvokeAsync(Tuple.Create(answer, (LTSFolder)null));
						return answer;
					}
					catch
					{
						return null;
					}

				case ELocation.DataBase:
					return null;

				// The demo location is a folder inside an optional package. It is not cached and
				// fires no events, and any missing step gives null.
				case ELocation.DemoPojects:
					try
					{
						answer = await Dental.Utils.LibraryReaders.OptionalPackages.GetInstalledLocationAsync("Dental.Libraries.EncodeLibrary");
						if (answer == null)
						{
							return null;
						}

						answer = await answer.GetFolderAsync("library");
						if (answer == null)
						{
							return null;
						}

						answer = await answer.GetFolderAsync("DemoProject");
						if (answer == null)
						{
							return null;
						}

						return answer;

					}
					catch
					{
						return null;
					}

				default:
					return null;
			}
		}

		private static async Task<LTSFolder> GetRootFolderForBrand()
		{
			string postfix = !string.IsNullOrWhiteSpace(RootFolderPostfix) ? RootFolderPostfix.ToSafeFileName() : "default_user";
			LTSFolder answer = null;
			string path = Resources.GetStringOrDefault("ProjectFolderPath", null);
			bool isOverride = false;
			if (string.IsNullOrWhiteSpace(path))
			{
				path = Resources.GetStringOrDefault("ProjectFolderPath_Override_" + Resources.GlobalModeProperty.Value, null);
				isOverride = true;
			}

			if (string.IsNullOrWhiteSpace(path))
			{
				return null;
			}

			try
			{
				const string myDocuments = "%mydocuments%";
				if (path.Contains(myDocuments, StringComparison.InvariantCultureIgnoreCase))
				{
					Windows.Storage.StorageFolder documents = Windows.Storage.KnownFolders.DocumentsLibrary;
					path = path.Replace(myDocuments + "\\", string.Empty, StringComparison.InvariantCultureIgnoreCase);
					Windows.Storage.StorageFolder created = await documents.CreateFolderAsync(path, Windows.Storage.CreationCollisionOption.OpenIfExists);
					path = created.Path;
				}

				path = Environment.ExpandEnvironmentVariables(path);
				if (!isOverride)
				{
					path = Legacy.CombinePaths(path, postfix);
				}

				string root = Path.GetPathRoot(path);
				// Creating from the drive root with a relative path creates every missing level in
				// one OpenIfExists call.
				path = Path.GetRelativePath(root, path);
				answer = await LTSFolder.GetFolderFromPathAsync(root);
				answer = await answer.CreateFolderAsync(path, CreationCollisionOption.OpenIfExists);
				await SelectRootFolder(answer);
			}
			catch(Exception e)
			{
				answer = null;
				RunningLog.Instance.LogException(e);
			}

			return answer;
		}

		/// <summary>
		/// A null folder gives false. With save set, the previous root is first registered again
		/// under its own per-path token, so access to it is kept, and the new one is stored under
		/// RootFolderPath and in the shared map. Without save, only the caches, the property and
		/// the event change.
		/// </summary>
		public static async Task<bool> SelectRootFolder(LTSFolder folder, bool save = true)
		{
			if(folder == null)
			{
				return false;
			}

			if (save && StorageApplicationPermissions.FutureAccessList.ContainsItem(RootFolderPath))
			{
				// Keep the previous root folder accessible under its own token
				try
				{
					Windows.Storage.StorageFolder previous = await StorageApplicationPermissions.FutureAccessList.GetFolderAsync(RootFolderPath, AccessCacheOptions.FastLocationsOnly);
					StorageApplicationPermissions.FutureAccessList.AddOrReplace(GetFolderToken(previous.Path), previous);
				}
				catch
				{
					// Nothing to do
				}
			}

			Interlocked.Exchange(ref _projectsFolder, null);
			Interlocked.Exchange(ref _rootFolder, folder);
			if(save)
			{
				StorageApplicationPermissions.FutureAccessList.AddOrReplace(RootFolderPath, await folder.ToUWPAsync());
				await SetGlobalFolderAsync(folder);
			}
			await RootFolder.SetAsync(folder);
			await ProjectFolderChangedAsync.InvokeAsync(Tuple.Create(folder, (LTSFolder)null));

			return true;
		}

		public static async Task<LTSFolder> GetDownloadRootFolderAsync()
		{
			return await LTSFolder.TryGetFolderFromPathAsync(DownloadRootFolder);
		}

		/// <summary>
		/// The token is derived from the folder path through GetFolderToken, so
		/// GetFolderFromFutureAccessList can find the folder from its path later.
		/// </summary>
		public static  Task<bool> AddFolderToFutureAccessList(this LTSFolder @this)
		{
			return AddFolderToFutureAccessList(@this, GetFolderToken(@this.Path));
		}

		/// <summary>
		/// Adds or replaces the entry under the given token. A null folder or any failure gives
		/// false.
		/// </summary>
		public static async Task<bool> AddFolderToFutureAccessList(this LTSFolder @this, string token)
		{
			if(@this == null)
			{
				return false;
			}
			try
			{
				StorageApplicationPermissions.FutureAccessList.AddOrReplace(token, await @this.FolderAsync);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Looks the folder up by its path-derived token; a blank path, a missing token or any
		/// error gives null.
		/// </summary>
		public static async Task<LTSFolder> GetFolderFromFutureAccessList(this string @this)
		{
			if (string.IsNullOrWhiteSpace(@this))
			{
				return null;
			}

			try
			{
				return await LTSFolder.FromUWPAsync(await StorageApplicationPermissions.FutureAccessList.GetFolderAsync(GetFolderToken(@this)));
			}
			catch
			{
				return null;
			}
		}

		public static async Task<LTSFolder> GetFolderFromFutureAccessListRaw(this string @this)
		{
			if (string.IsNullOrWhiteSpace(@this) || !StorageApplicationPermissions.FutureAccessList.ContainsItem(@this))
			{
				return null;
			}
			
			try
			{
				
				return await LTSFolder.FromUWPAsync(await StorageApplicationPermissions.FutureAccessList.GetFolderAsync(@this));
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// With no postfix, "C:\Data\Cases" gives "RootFolder_C=-Data-Cases". Because the token
		/// includes the postfix, a folder registered under one postfix is not found under another.
		/// </summary>
		public static string GetFolderToken(string folderPath)
		{
			return $"{RootFolderPath}_{folderPath.Replace('\\', '-').Replace(':', '=')}";
		}

		public static async Task<LTSFolder> GetAssetsFolder()
		{
			return await (await InstalledLocation.GetLTSAsync()).TryGetFolderAsync("Assets");
		}

		/// <summary>
		/// Opens the system drive through the WinRT storage API only to see whether that succeeds;
		/// the outcome shows up only in the log.
		/// </summary>
		public static async Task CheckBroadFileSystemAccess()
		{
			try
			{
				await Windows.Storage.StorageFolder.GetFolderFromPathAsync(Environment.GetEnvironmentVariable("SystemDrive"));
			}
			catch (Exception e)
			{
				RunningLog.Instance.LogException(e, "CheckBroadFileSystemAccess Failure:");
			}
		}

		/// <summary>
		/// Splits on the platform's invalid file-name characters and joins with "_", then replaces
		/// each run of non-ASCII characters with one "_". For example, "a:b/ü.txt" gives
		/// "a_b_ü.txt" and then "a_b__.txt". Blank input gives an empty string.
		/// </summary>
		public static string Sanitize(string fileName)
		{
			return String.IsNullOrWhiteSpace(fileName)
				? string.Empty
				: CustomLocaleFile.Replace(string.Join("_", fileName.Split(BadCharactersFile)), "_");
		}

		private static readonly char[] BadCharactersFile = Path.GetInvalidFileNameChars();
		private static readonly Regex CustomLocaleFile = new Regex(@"[^\u0000-\u007F]+");

		/// <summary>
		/// Works only when the brand enables GlobalFolderPath and has a BrandID. It reads
		/// "&lt;BrandID&gt;.dat" from the shared publisher cache as a postfix-to-path map and
		/// returns the folder stored for the current user postfix. A missing file gives an empty
		/// map; other failures give null.
		/// </summary>
		private static async Task<LTSFolder> GetGlobalFolderAsync()
		{
			if (!BrandConfig.GetBrandConfigBooleanValue("GlobalFolderPath"))
			{
				return null;
			}

			if (!BrandConfig.GetString("BrandID", out string mroot))
			{
				return null;
			}

			string postfix = !string.IsNullOrWhiteSpace(RootFolderPostfix) ? RootFolderPostfix.ToSafeFileName() : "default_user";
			try
			{
				LTSFolder f = await LTSFolder.FromUWPAsync(Windows.Storage.ApplicationData.Current.GetPublisherCacheFolder("GlobalFolderSharing"));
				if(f == null)
				{
					return null;
				}
				LTSFile fileData = await f.TryGetFileAsync(mroot + ".dat");
				Dictionary<string, string> dataStorage = new Dictionary<string, string>();
				if (fileData != null)
				{
					dataStorage = await fileData.DeserializeJsonAsync<Dictionary<string, string>>(false);
				}

				return dataStorage.ContainsKey(postfix) ? await LTSFolder.TryGetFolderFromPathAsync(dataStorage[postfix]) : null;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Read-modify-write of the same map: the current postfix is pointed at folder.Path and the
		/// file is saved with a backup. Every failure is swallowed, which leaves the map as it was.
		/// </summary>
		private static async Task SetGlobalFolderAsync(LTSFolder folder)
		{
			if (!BrandConfig.GetBrandConfigBooleanValue("GlobalFolderPath"))
			{
				return;
			}

			if (!BrandConfig.GetString("BrandID", out string mroot))
			{
				return;
			}

			string postfix = !string.IsNullOrWhiteSpace(RootFolderPostfix) ? RootFolderPostfix.ToSafeFileName() : "default_user";
			try
			{
				LTSFolder dataFolder = await LTSFolder.FromUWPAsync(Windows.Storage.ApplicationData.Current.GetPublisherCacheFolder("GlobalFolderSharing"));
				if(dataFolder == null)
				{
					return;
				}
				LTSFile fileData = await dataFolder.TryGetFileAsync(mroot + ".dat");
				Dictionary<string, string> dataStorage = new Dictionary<string, string>();
				if (fileData != null)
				{
					dataStorage = await fileData.DeserializeJsonAsync<Dictionary<string, string>>(false);
				}

				if (dataStorage.ContainsKey(postfix))
				{
					dataStorage[postfix] = folder.Path;
				}
				else
				{
					dataStorage.Add(postfix, folder.Path);
				}

				await dataFolder.SerializeJsonDataAsync(mroot + ".dat", dataStorage, true);
			}
			catch
			{
				// Nothing to do
			}
		}

		/// <summary>
		/// The prefix test is case-sensitive and requires the double slash.
		/// </summary>
		public static bool IsURI(this string s)
		{
			return !string.IsNullOrEmpty(s) && (s.StartsWith("ms-appx://") || s.StartsWith("ms-appdata://"));
		}

		/// <summary>
		/// A missing file gives null instead of an exception.
		/// </summary>
		public static async Task<byte[]> LoadSTLAsync(this LTSFolder @this, string filename)
		{
			return await @this.IsFilePresent(filename)
				? await (await @this.GetFileAsync(filename)).LoadSTLAsync()
				: null;
		}

		/// <summary>
		/// The extension decides the decoding: ".stc" content is decrypted with the file path as an
		/// extra argument, ".stp" goes through DecryptSTPArray, and anything else is returned raw.
		/// Read or decrypt failures are logged and give null.
		/// </summary>
		public static async Task<byte[]> LoadSTLAsync(this LTSFile @this)
		{
			if (@this == null)
			{
				return null;
			}

			try
			{
				byte[] content = await @this.ReadBinaryFileAsync();
				if (@this.Name.EndsWith(".stc"))
				{
					return await Task.Run(() => CryptoEngine.Instance.DecryptArray(content, @this.Path));
				}

				if (@this.Name.EndsWith(".stp"))
				{
					return await Task.Run(() => CryptoEngine.Instance.DecryptSTPArray(content));
				}

				return content;
			}
			catch (Exception e)
			{
				RunningLog.Instance.LogException(e);
				return null;
			}
		}

		/// <summary>
		/// Uses the default read settings, so a failed read shows a message and throws instead of
		/// returning an empty file.
		/// </summary>
		public static async Task<CSVFile> ReadCsvFileAsync(this LTSFile @this)
		{
			return new CSVFile((await @this.ReadTextFileAsync()).SplitToLines());
		}

		/// <summary>
		/// Reads the whole file into memory before opening the archive. A file without the zip
		/// signature, or one the archive constructor rejects, gives null.
		/// </summary>
		public static async Task<ZipArchive> OpenZipArchiveAsync(LTSFile file)
		{
			if (!await IsZip(file))
			{
				return null;
			}

			try
			{
				return new ZipArchive(new MemoryStream(await file.ReadBinaryFileAsync()), ZipArchiveMode.Read);
			}
			catch
			{
				// We tried.
				return null;
			}
		}

		/// <summary>
		/// True only when exactly four bytes come back and they equal the local file header
		/// signature "PK\x03\x04". An empty zip starts with the end-of-directory signature instead,
		/// so it is reported as not a zip. An exception returns true, leaving the decision to the
		/// ZipArchive constructor.
		/// </summary>
		public static async Task<bool> IsZip(LTSFile file)
		{
			if (file == null)
			{
				return false;
			}

			try
			{
				byte[] magic = await file.PreviewBinaryFileAsync(0, 4);
				if(magic == null)
				{
					return false;
				}

				return magic.Length == 4 && 
				       magic[0] == 'P' && 
				       magic[1] == 'K' && 
				       magic[2] == '\x03' && 
				       magic[3] == '\x04';
			}
			catch
			{
				return true;
			}
		}

		/// <summary>
		/// The archive to extract from
		/// The name of the entry to get - case-sensitive
		/// </summary>
		public static async Task<Stream> GetZipEntryAsStreamAsync(ZipArchive archive, string entryName)
		{
			// The entry name must match exactly. The returned stream belongs to the caller, and a
			// missing entry gives null.
			if (string.IsNullOrEmpty(entryName) || archive == null)
			{
				return null;
			}
			
			ZipArchiveEntry wanted = archive.GetEntry(entryName);
			Stream answer = null;
			if (wanted != null)
			{
				answer = await Task.Run(() => wanted.Open());
			}

			return answer;
		}

		/// <summary>
		/// The archive to extract from
		/// The name of the entry to get - case-sensitive
		/// </summary>
		public static async Task<string> GetZipEntryAsStringAsync(ZipArchive archive, string entryName)
		{
			// A missing entry or archive gives null; the stream is disposed when the method ends.
			await using Stream stream = await GetZipEntryAsStreamAsync(archive, entryName);
			if (stream == null)
			{
				return null;
			}
			using (StreamReader reader = new StreamReader(stream))
			{
				return await Task.Run(() => reader.ReadToEndAsync());
			}
		}

		/// <summary>
		/// The archive must not be null. The buffer is sized to the entry's uncompressed length and
		/// filled by repeated reads; for example, reads of 4096, 4096 and 1808 bytes fill a
		/// 10000-byte entry. If the stream ends early, the rest stays zero.
		/// </summary>
		public static async Task<byte[]> GetZipEntryAsBinaryAsync(ZipArchive archive, string entryName)
		{
			ZipArchiveEntry wanted = archive.GetEntry(entryName);
			if (wanted == null)
			{
				return null;
			}

			byte[] answer = new byte[wanted.Length];
			await using (Stream reader = await Task.Run(() => wanted.Open()))
			{
				int length = answer.Length;
				int index = 0;
				while (length > 0)
				{
					int count = await Task.Run(() => reader.ReadAsync(answer, index, length));
					if (count == 0)
					{
						break;
					}

					index += count;
					length -= count;
				}
			}
			return answer;
		}

		/// <summary>
		/// A backup is made first. The synced writer then holds the write lock on folder plus name
		/// and empties the file while the archive is built in memory. Empty parts add no entry, and
		/// the running log is always appended last. FlushAsync must run before dispose, because the
		/// zip bytes reach the file only there.
		/// </summary>
		public static async Task<string> ZipHistoryDataAsync<T>(PackedHistoryData<T> data, LTSFolder folder, string name) where T : class
		{
			await folder.MakeBackupOfAsync(name);
			using (SyncedZipWriteFile dst = new SyncedZipWriteFile(folder, name))
			{
				if (data.CS != null)
				{
					await dst.AddEntryAsync(Constants.ZIP_JSON_ENTRY, data.CS.StringifyJson());
				}
				if (data.BinaryCS != null)
				{
					await dst.AddEntryAsync(Constants.ZIP_BINARY_ENTRY, data.BinaryCS);
				}
				if (data.BinaryCPP != null)
				{
					await dst.AddEntryAsync(Constants.ZIP_CORE_ENTRY, data.BinaryCPP);
				}
				if (!String.IsNullOrEmpty(data.State))
				{
					await dst.AddEntryAsync(Constants.ZIP_STATE_ENTRY, data.State);
				}

				if (data.Entries != null)
				{
					foreach (KeyValuePair<string, string> entry in data.Entries)
					{
						await dst.AddEntryAsync(entry.Key, entry.Value);
					}
				}

				foreach (KeyValuePair<string, byte[]> entry in data.BinaryRenderers)
				{
					await dst.AddEntryAsync(entry.Key, entry.Value);
				}
				await dst.AddEntryAsync(Constants.ZIP_LOG_ENTRY, RunningLog.Instance.Get());

				await dst.FlushAsync();
			}

			return name;
		}

		/// <summary>
		/// A null folder, a missing file or a file that is not a zip gives an empty package. ps
		/// must not be null. Each provider's ID names one entry, which is null if absent, and two
		/// providers with the same ID throw from Dictionary.Add.
		/// </summary>
		public static async Task<PackedHistoryData<T>> UnzipJsonDataAsync<T>(LTSFolder folder, string name, IList<IHistoryProvider> ps)
			where T : class
		{
			if (folder == null)
			{
				return new PackedHistoryData<T>(default, null, null, null, null, null);
			}

			LTSFile f = await folder.TryGetFileAsync(name);
			if (f == null)
			{
				return new PackedHistoryData<T>(default, null, null, null, null, null);
			}

			using (ZipArchive archive = await OpenZipArchiveAsync(f))
			{
				if (archive == null)
				{
					return new PackedHistoryData<T>(default, null, null, null, null, null);
				}

				Dictionary<string, string> additionalEntries = null;
				if (ps.Any())
				{
					additionalEntries = new Dictionary<string, string>();
					foreach (IHistoryProvider p in ps)
					{
						string id = p.ID();
						additionalEntries.Add(id, await GetZipEntryAsStringAsync(archive, id));
					}
				}
				// Handle non-standard entries provided by the renderers
				string start = Constants.ZIP_EXTERNAL_ENTRY;
				// Renderer entries are picked by a case-insensitive name prefix and stored under
				// their entry Name.
				List<ZipArchiveEntry> nonStandardEntries = archive.Entries.Where(entry => entry.Name.StartsWith(start, StringComparison.OrdinalIgnoreCase)).ToList();
				Dictionary<string, byte[]> rendererEntries = new Dictionary<string, byte[]>();
				foreach (ZipArchiveEntry e in nonStandardEntries)
				{
					rendererEntries.Add(e.Name, await GetZipEntryAsBinaryAsync(archive, e.Name));
				}

				string jsonEntry = await GetZipEntryAsStringAsync(archive, Constants.ZIP_JSON_ENTRY);

				// An absent JSON entry leaves the typed part at its default instead of failing.
				T cs = jsonEntry == null ? default : jsonEntry.UnStringifyJson<T>();
				byte[] binaryCS = await GetZipEntryAsBinaryAsync(archive, Constants.ZIP_BINARY_ENTRY);
				byte[] binaryCPP = await GetZipEntryAsBinaryAsync(archive, Constants.ZIP_CORE_ENTRY);
				string state = await GetZipEntryAsStringAsync(archive, Constants.ZIP_STATE_ENTRY);
				return new PackedHistoryData<T>(cs, binaryCS, binaryCPP, state, additionalEntries, rendererEntries);
			}
		}

		public static async Task<byte[]> UnzipBinaryDataAsync(LTSFolder folder, string name)
		{
			try
			{
				LTSFile file = await folder.TryGetFileAsync(name);
				if (file == null)
				{
					return null;
				}

				using ZipArchive archive = await OpenZipArchiveAsync(file);
				// Only the binary entry is read. A non-zip file leaves archive null, the entry
				// read then fails, and the catch logs it and returns null.
				return await GetZipEntryAsBinaryAsync(archive, Constants.ZIP_BINARY_ENTRY);
			}
			catch (Exception e)
			{
				RunningLog.Instance.LogException(e);
				return null;
			}
		}

		/// <summary>
		/// Configures a <see cref="Windows.Storage.Pickers.FileOpenPicker">FileOpenPicker</see> to appear properly in manager360
		/// </summary>
		internal static Windows.Storage.Pickers.FileOpenPicker ConfigurePicker(string commitButtonText = null, IEnumerable<string> exts = null, PickerViewMode view = PickerViewMode.List,
			PickerLocationId loc = PickerLocationId.DocumentsLibrary, string settingsID = null, bool addAllFiles = false)
		{
			// The picker needs the owner window handle. With exts null no filters are added;
			// addAllFiles adds "*" only after the given extensions.
			Windows.Storage.Pickers.FileOpenPicker newPicker = new Windows.Storage.Pickers.FileOpenPicker
			{
				ViewMode = view.Cvt(),
				SuggestedStartLocation = loc.Cvt()
			};
			WinRT.Interop.InitializeWithWindow.Initialize(newPicker, AppInitializer.WindowHandle);
			if (!string.IsNullOrEmpty(commitButtonText))
			{
				newPicker.CommitButtonText = commitButtonText;
			}

			if (!string.IsNullOrEmpty(settingsID))
			{
				newPicker.SettingsIdentifier = settingsID;
			}

			if (exts == null)
			{
				return newPicker;
			}

			foreach (string ext in exts)
			{
				newPicker.FileTypeFilter.Add(ext);
			}

			if (addAllFiles)
			{
				newPicker.FileTypeFilter.Add("*");
			}
			return newPicker;
		}

		/// <summary>
		/// Nulls are removed first, so the extension test never sees a null file; then files whose
		/// path ends with none of exts are removed, ignoring case.
		/// </summary>
		private static void EnsureFileExtensions(List<LTSFile> files, IList<string> exts = null)
		{
			files.RemoveAll(file => file == null);
			if (exts != null)
			{
				files.RemoveAll(file => exts.All(ext => !file.Path.EndsWith(ext, StringComparison.OrdinalIgnoreCase)));
			}
		}

		/// <summary>
		/// Reads without a message and without throwing, so a missing or unreadable cache file
		/// gives an empty string.
		/// </summary>
		public static async Task<string> ReadCacheFileAsText(string fileName)
		{
			return await(await LocalCacheFolder.GetLTSAsync()).ReadTextFileAsync(fileName, false, true);
		}

		/// <summary>
		/// Blank content deletes the cache file instead of writing an empty one.
		/// </summary>
		public static async Task WriteCacheTextFile(string fileName, string content)
		{
			if (string.IsNullOrWhiteSpace(content))
			{
				LTSFile file = await (await LocalCacheFolder.GetLTSAsync()).TryGetFileAsync(fileName);
				if (file != null)
				{
					await file.DeleteAsync();
				}
			}
			else
			{
				await (await LocalCacheFolder.GetLTSAsync()).WriteFileAsync(fileName, content);
			}
		}

		public static async Task DeleteCacheFile(string fileName)
		{
			await (await LocalCacheFolder.GetLTSAsync()).DeleteFileAsync(fileName);
		}

		/// <summary>
		/// Created on first use with the machine-scoped descriptor and then reused; a construction
		/// error is logged and rethrown.
		/// </summary>
		private static DataProtectionProvider DataProtectionMachine
		{
			get
			{
				if (_dataProtectionMachine != null)
				{
					return _dataProtectionMachine;
				}

				try
				{
					_dataProtectionMachine = new DataProtectionProvider("LOCAL=machine");
				}
				catch(Exception e)
				{
					RunningLog.Instance.WriteLine($"{nameof(DataProtectionMachine)} -> Error: {e}");
					throw;
				}
				return _dataProtectionMachine;
			}
		}

		private static DataProtectionProvider _dataProtectionMachine;

		/// <summary>
		/// Same lazy pattern with the user-scoped descriptor; EncryptStringAsync and
		/// DecryptStringAsync use this provider.
		/// </summary>
		public static DataProtectionProvider DataProtectionUser
		{
			get
			{
				if (_dataProtectionUser != null)
				{
					return _dataProtectionUser;
				}

				try
				{
					_dataProtectionUser = new DataProtectionProvider("LOCAL=user");
				}
				catch(Exception e)
				{
					RunningLog.Instance.WriteLine($"{nameof(DataProtectionUser)} -> Error: {e}");
					throw;
				}
				return _dataProtectionUser;
			}
		}

		private static DataProtectionProvider _dataProtectionUser;

		/// <summary>
		/// Blank data removes the key and returns false. Otherwise the UTF-8 bytes are protected
		/// with the machine provider and stored as a byte array in LocalSettings; errors are logged
		/// and rethrown.
		/// </summary>
		public static async Task<bool> EncryptAppData(string key, string data)
		{
			Windows.Storage.ApplicationDataContainer container = Windows.Storage.ApplicationData.Current.LocalSettings;
			// Nothing to store
			if (string.IsNullOrWhiteSpace(data))
			{
				if (container.Values.ContainsKey(key))
				{
					container.Values.Remove(key);
				}
				return false;
			}
			try
			{
				Windows.Storage.Streams.IBuffer buffProtected = await DataProtectionMachine.ProtectAsync(CryptographicBuffer.ConvertStringToBinary(data,
					BinaryStringEncoding.Utf8));
				container.Values[key] = buffProtected.ToArray();
			}
			catch(Exception e)
			{
				RunningLog.Instance.WriteLine($"{nameof(EncryptAppData)} -> Error: {e}");
				throw;
			}
			return true;
		}

		/// <summary>
		/// A missing key gives null; stored values are decoded by DecryptStringData.
		/// </summary>
		public static async Task<string> DecryptAppData(string key)
		{
			Windows.Storage.ApplicationDataContainer container = Windows.Storage.ApplicationData.Current.LocalSettings;
			return container.Values.TryGetValue(key, out object encrypted) ? await DecryptStringData(encrypted) : null;
		}

		/// <summary>
		/// Byte arrays are unprotected and decoded as UTF-8. If that fails, the byte array falls
		/// through to the string cast, which gives null. A value stored as a plain string is
		/// returned as is.
		/// </summary>
		private static async Task<string> DecryptStringData(object data)
		{
			if (data is byte[] bites)
			{
				try
				{
					Windows.Storage.Streams.IBuffer buffUnprotected =
						await DataProtectionMachine.UnprotectAsync(bites.AsBuffer());
					return CryptographicBuffer.ConvertBinaryToString(BinaryStringEncoding.Utf8, buffUnprotected);
				}
				catch (Exception e)
				{
					RunningLog.Instance.WriteLine($"{nameof(DecryptStringData)} -> Error: {e}");
				}
			}
			return data as string;
		}

		/// <summary>
		/// keyParam is put in front of the content before protection, so decryption can check it; a
		/// null keyParam adds nothing. Empty content comes back unchanged, and a failure gives an
		/// empty string.
		/// </summary>
		private static async Task<string> EncryptStringAsync(string content, string keyParam)
		{
			if (string.IsNullOrEmpty(content))
			{
				return content;
			}

			try
			{
				Windows.Storage.Streams.IBuffer plain = CryptographicBuffer.ConvertStringToBinary(keyParam + content, BinaryStringEncoding.Utf8);
				Windows.Storage.Streams.IBuffer protectedBuffer = await DataProtectionUser.ProtectAsync(plain);
				return CryptographicBuffer.EncodeToBase64String(protectedBuffer);
			}
			catch (Exception e)
			{
				RunningLog.Instance.LogException(e);
				return string.Empty;
			}
		}

		/// <summary>
		/// After base64 decoding and unprotecting, the text must start with keyParam (ordinal
		/// comparison), which is then stripped. With keyParam "k1", "k1{...}" gives "{...}", and a
		/// mismatch gives an empty string. keyParam must be non-null, because StartsWith(null)
		/// throws and the catch turns that into an empty result.
		/// </summary>
		private static async Task<string> DecryptStringAsync(string content, string keyParam)
		{
			if (string.IsNullOrEmpty(content))
			{
				return content;
			}

			try
			{
				Windows.Storage.Streams.IBuffer protectedBuffer = CryptographicBuffer.DecodeFromBase64String(content);
				Windows.Storage.Streams.IBuffer plain = await DataProtectionUser.UnprotectAsync(protectedBuffer);
				string text = CryptographicBuffer.ConvertBinaryToString(BinaryStringEncoding.Utf8, plain);
				return text.StartsWith(keyParam, StringComparison.Ordinal) ? text.Substring(keyParam.Length) : string.Empty;
			}
			catch (Exception e)
			{
				RunningLog.Instance.LogException(e);
				return string.Empty;
			}
		}

		/// <summary>
		/// Checks whether a file can fit at the given destination.
		/// It does not make sense to use this to detect if two files can fit together at the target.
		/// If the free space cannot be determined the value returned is true.
		/// </summary>
		public static async Task<bool> IsSpaceAvailableAsync(string path, long size)
		{
			// An unknown free space counts as available. The comparison is strict, so a file
			// exactly as large as the free space is rejected: free 100, size 100 gives false.
			long? left = await DataStorage.GetFreeSpaceAsync(path);
			return !left.HasValue || left.Value - size > 0;
		}

		/// <summary>
		/// Useful for small files with maybe even a couple of thousands of bytes to compute from.
		/// </summary>
		public static async Task<Tuple<string, string>> HashFileSha1Sha256Async(this LTSFile f)
		{
			// A null file gives two empty strings; otherwise the whole file is read once and both
			// digests are computed from the same bytes.
			if (f == null)
			{
				return Tuple.Create(string.Empty, string.Empty);
			}

			byte[] blob = await f.ReadBinaryFileAsync();
			return Tuple.Create(ExportFileDataBase.HashFileSha1(blob), ExportFileDataBase.HashFileSha256(blob));
		}

		/// <summary>
		/// Useful for small files with maybe even a couple of thousands of bytes to compute from.
		/// </summary>
		public static async Task<string> HashFileSha256Async(this LTSFile f)
		{
			// A null file gives an empty string; otherwise the whole file is read with the default
			// message and throw settings.
			if (f == null)
			{
				return string.Empty;
			}

			byte[] blob = await f.ReadBinaryFileAsync();
			return ExportFileDataBase.HashFileSha256(blob);
		}

		/// <summary>
		/// Useful for small files with maybe even a couple of thousand of bytes to compute from.
		/// </summary>
		public static async Task<string> HashFileSha1Async(this LTSFile f)
		{
			// Same pattern as the SHA-256 helper, returning the SHA-1 digest of the full file
			// contents.
			if (f == null)
			{
				return string.Empty;
			}

			byte[] blob = await f.ReadBinaryFileAsync();
			return ExportFileDataBase.HashFileSha1(blob);
		}
	}

}
