/*
 * A file record with a path, times and availability, plus the kind of change in Change, fixed at
 * construction.
 */
namespace Dental.Utils.Core.IO;

public class LTSFileChange : LTSFile {
    public readonly EFileChange Change;

    public LTSFileChange(string o, DateTimeOffset creationTime, DateTimeOffset modificationTime, bool isAvailable, EFileChange change) : base(o, creationTime, modificationTime, isAvailable) {
        Change = change;
    }
}
