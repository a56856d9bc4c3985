/*
 * Publishes the PATD busy state as a bool event that fires only when the state actually changes.
 * Interlocked.Exchange makes each 0/1 transition observed exactly once, even when several threads
 * call it.
 */
namespace Dental.Utils.MVVM.RelayCommands
{
    public static class PATD2RelayCommand
    {
        static int _value = 0;

        public static void Update(bool state)
        {
            int n = state ? 1 : 0;
            int l = Interlocked.Exchange(ref _value, n);
            if (n != l)
                PATDStateChanged?.Invoke(null, state);
        }

        public static event EventHandler<bool>? PATDStateChanged;
    }
}
