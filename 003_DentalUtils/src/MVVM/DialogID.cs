/*
 * Identifies a dialog by a numeric ID plus the caller's file and member, which the compiler fills
 * in. UniqueID joins them as "{FilePath}_{MemberName}_{ID}".
 */
using System.Runtime.CompilerServices;

namespace Dental.Utils.MVVM
{
    public class DialogID
    {
        public readonly Int32 ID;
        public readonly String? FilePath;
        public readonly String? MemberName;
        public DialogID(
            Int32 id = 0,
            [CallerFilePath] String? filePath = null,
            [CallerMemberName] String? memberName = null)
        {
            ID = id;
            FilePath = filePath is null ? null : Core.IO.Legacy.GetFileName(filePath);
            MemberName = memberName;
        }

        public string UniqueID
            => $"{FilePath}_{MemberName}_{ID}";
    }
}
