/*
 * Holds the immutable per-command settings: the unique ID and the lock-screen, reentrancy and
 * automation flags. RelayCommandBase reads these when it evaluates CanExecute.
 */
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.RelayCommands
{
    public class RCCA
    {
        public readonly UniqueID UniqueID;
        public readonly bool BypassFullLockScreen;
        public readonly bool BypassSoftLockScreen;
        public readonly bool Reentrant;
        public readonly bool SkipTAFAction;

        public RCCA(IPropertyChanged owner, string name, bool bypassFullLockScreen = false, bool bypassSoftLockScreen = false, bool reentrant = false, bool skipTAFAction = false)
            : this(new UniqueID(owner, name), bypassFullLockScreen, bypassSoftLockScreen, reentrant, skipTAFAction)
        {
        }

        public RCCA(UniqueID uniqueID, bool bypassFullLockScreen = false, bool bypassSoftLockScreen = false, bool reentrant = false, bool skipTAFAction = false)
        {
            UniqueID = uniqueID;
            // Setting skipTAFAction forces both lock-screen bypasses on. For example,
            // (skipTAFAction: true, bypassFullLockScreen: false) still gives BypassFullLockScreen
            // = true.
            BypassFullLockScreen = skipTAFAction || bypassFullLockScreen;
            BypassSoftLockScreen = skipTAFAction || bypassSoftLockScreen;
            Reentrant = reentrant;
            SkipTAFAction = skipTAFAction;
        }

    }
}
