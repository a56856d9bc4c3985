/*
 * Provides a data set built from a signed server response and keeps a local copy in a file with
 * extension .sds, so data can still be shown without internet. The first refresh reads that file
 * and verifies it against the server signature. After that, when the internet is available, the
 * server is called and the result is verified and saved, and OnlineMode reports whether server
 * data was used. Subclasses supply the server call, the conversion to TData and, optionally, a key
 * parameter for the protected storage. File reads and writes are serialized by an async
 * reader/writer lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dental.Utils.Core.IO;
using Dental.Utils.JSONUtils;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Secrets;
using Dental.Utils.SuiteAPI.Models;
using Newtonsoft.Json;
using Nito.AsyncEx;

namespace Dental.Utils.Core.DataServices;

public abstract class SignedOfflineDataService<TServer, TData, TKey>: ManagedDataService<TData,TKey> where TData: class, IPropertyChanged where TKey: System.IEquatable<TKey>     {
    public readonly Property<bool> OnlineMode;
    public const string Ext = ".sds";
    protected bool Encrypt;
    private readonly string _fileName;
    private readonly AsyncReaderWriterLock _fileLock = new AsyncReaderWriterLock();
    protected abstract Task<APISignedResults<TServer>> OnlineRefreshImplAsync();
    protected abstract IReadOnlyCollection<TData> Convert(APISignedResults<TServer> data);

    /// <summary>
    /// Null or empty data is never written, so an empty answer leaves the previous file in place.
    /// </summary>
    private async Task OfflineSaveAsync(string f, APISignedResults<TServer> c) {
        if (c?.Data == null) return;
        if (!c.Data.Any()) return;
        using (await _fileLock.WriterLockAsync()) {
            await DataStorage.SerializeProtectedJsonDataAsync(f, c, null, Encrypt, await GetKeyParamAsync());
        }
    }

    private async Task<APISignedResults<TServer>> OfflineLoadAsync(string f) {
        using (await _fileLock.ReaderLockAsync()) {
            return VerifySignature(await DataStorage.DeserializeProtectedJsonData<APISignedResults<TServer>>(f, showMessage: true, decrypt: Encrypt, await GetKeyParamAsync()));
        }
    }

    /// <summary>
    /// The signature covers the data as serialized with VersionConverter. Unsuccessful
    /// results pass through unchecked, and a signature mismatch turns the whole result into null.
    /// </summary>
    protected static APISignedResults<TServer> VerifySignature(APISignedResults<TServer> data) {
        if (data is null) return data;
        if (!data.IsSuccess) return data;
        var s2v = JsonConvert.SerializeObject(data.Data, new VersionConverter());
        var s = data.Signature;
        if (!ServerSignature.Instance.Verify(s, s2v)) data = null;
        return data;
    }

    private bool _justStarted = true;
    protected SignedOfflineDataService(System.Func<TData,TKey> key, System.Action onChange, string fileName)
        : base(key, onChange) {
        OnlineMode = new Property<bool>(new PropertyCA<bool>(null, false));
        // The name passed in gets Ext appended, for example "orders" becomes "orders.sds".
        _fileName = fileName+Ext;
        IntSensitive = false;
    }

    /// <summary>
    /// The timestamp is taken before any file or network access. Convert receives whatever was
    /// loaded from the file when no server result arrives, and that is null on every call after the
    /// first.
    /// </summary>
    protected override async Task<(IReadOnlyCollection<TData>, DateTime)> RefreshImplAsync() {
        var TimeStamp = DateTime.UtcNow;
        APISignedResults<TServer> result = null;
        APISignedResults<TServer> callresult;
        if (_justStarted) {
            _justStarted = false;
            result = callresult = await OfflineLoadAsync(_fileName);
        }
        if (!InternetAvailability.Instance.IsAvailable.Value && result != null) {
            OnlineMode.Set(false, false, true, true);
            return (Convert(result), TimeStamp);
        }
        if (InternetAvailability.Instance.IsAvailable.Value) {
            callresult = await OnlineRefreshImplAsync();
        } else {
            callresult = null;
        }
        if (callresult == null) {
            OnlineMode.Set(false, false, true, true);
            return (Convert(result), TimeStamp);
        }
        // If verification fails, result becomes null. OnlineMode is still set true,
        // OfflineSaveAsync skips the null, and Convert receives null.
        result = VerifySignature(callresult);
        OnlineMode.Set(true, false, true, true);
        await OfflineSaveAsync(_fileName, result);
        return (Convert(result), TimeStamp);
    }
    /// <summary>
    /// Nothing is written when verification fails or the data is empty.
    /// </summary>
    protected async Task UpdateFromCallsAsync(APISignedResults<TServer> result) {
        if (result != null) result = VerifySignature(result);
        await OfflineSaveAsync(_fileName, result);
    }

    /// <summary>
    /// Default key parameter passed to both serialization and deserialization. Overrides must
    /// return the same value for both, or the saved file cannot be read back.
    /// </summary>
    protected virtual Task<string> GetKeyParamAsync() => Task.FromResult(string.Empty);

    /// <summary>
    /// Clearing resets OnlineMode to false before the base cleanup runs.
    /// </summary>
    protected override void CleanAdditionalAttributes() {
        OnlineMode.Set(false, false, true, true);
        base.CleanAdditionalAttributes();
    }
}
