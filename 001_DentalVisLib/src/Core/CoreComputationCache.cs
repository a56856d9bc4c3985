/*
 * Caches a computed dental object for each input object. A result is built in three steps: create
 * a new object from a masked copy of the input's value, copy the input into it, then run the
 * subclass's ComputeResultAsync. Teardown runs DestroyResultAsync before the core destroy.
 */
using Dental.VisLibPP;
using Dental.VisLibPP.Core;

namespace Dental.VisLib.Core;

public abstract class CoreComputationCache<T> : ComputationCache<eDentalObject, T, ulong, eDentalObject> {
    protected override async Task<ulong>
        GetHashAsync(eDentalObject o) {
        // When the hash task yields no value, ulong.MaxValue is used as the hash.
        return (await Tools.ComputeHash(o).WaitUntilFinishedAndGetResultEx()).GetValueOrDefault(ulong.MaxValue);
    }

    protected override async Task<eDentalObject>
        CreateCacheAsync(eDentalObject o, T param) {
        if (o.IsNull()) {
            return o;
        }

        var result = await Tools.CreateObjectAsync(o & unchecked((eDentalObject)~0xFF_FFFF_FFFFL), true, true, true);
        if (result.IsNull()) {
            return result;
        }

        // If the copy fails, the half-built object is destroyed and the literal 0, converted to
        // eDentalObject, is returned.
        if (!await Tools.Copy([o], [result]).WaitUntilFinishedAndReportStatusEx()) {
            await Tools.Destroy([result]).WaitUntilFinishedAndReportStatusEx();
            return 0;
        }

        // A computation that reports false also yields 0 instead of the new object.
        return await ComputeResultAsync(result, param) ? result : 0;
    }

    protected override async Task<bool>
        DeleteCacheAsync(eDentalObject o, eDentalObject result) {
        // The core object is destroyed only after the subclass cleanup reports success. Otherwise
        // false is returned and that destroy is skipped.
        var b = await DestroyResultAsync(result);
        if (b) {
            b = await Tools.Destroy([result]).WaitUntilFinishedAndReportStatusEx();
        }

        return b;
    }

    protected override int MaxThreads() {
        return 4;
    }

    protected override int Capacity() {
        return 30;
    }

    protected abstract Task<bool> ComputeResultAsync(eDentalObject input, T param);
    protected abstract Task<bool> DestroyResultAsync(eDentalObject result);
}
