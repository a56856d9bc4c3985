/*
 * Managed enumerators over int, string, Matrix4x4 and nested char sequences, read-only lists of
 * Vector3 and IDisposable, and a string/Vector3 key-value pair are exposed here to native callers
 * through stdcall entry points. Each entry point takes the native object pointer, forwards it to
 * the matching ABI.System.Collections.Generic helper for its element type, converts the managed
 * result to its native form and writes it through a caller-supplied pointer. Output slots are
 * cleared before the call. Exceptions are caught, recorded as error info and returned as an
 * HRESULT; success returns 0. Each class also keeps a static flag holding the result of Init.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using WinRT;
namespace WinRT.Dental_VisLibGenericHelpers
{
    internal static partial class IEnumerator_int
    {
        /// <summary>
        /// Reading this property reads _initialized, so the static initializer, and with it Init,
        /// has run before any caller sees the value; the property only reports that stored result
        /// and never reruns Init.
        /// </summary>
        internal static bool Initialized => _initialized;
        /// <summary>
        /// Init is evaluated once, during type initialization; if it threw, the type would fail to
        /// initialize and every later access to it would throw TypeInitializationException.
        /// </summary>
        private static readonly bool _initialized = Init();
        /// <summary>
        /// UnmanagedCallersOnly with stdcall lets native code call this method through a function
        /// pointer; managed code cannot call it directly, and an exception escaping it would end
        /// the process, which is why the whole body sits inside a catch-all.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(CallConvStdcall) })]
        private static unsafe int Do_Abi_get_Current_0(IntPtr thisPtr, int* __return_value__)
        {
            // The caller's slot is cleared before the try so that, if the helper throws, a caller
            // that ignores the failure HRESULT still reads 0 rather than leftover memory.
            int __retval = default;
            *__return_value__ = default;

            // For int the value is blittable, so the helper's result is stored straight into the
            // caller's slot with no conversion step.
            try
            {
                __retval = ABI.System.Collections.Generic.IEnumeratorMethods<int>.Abi_get_Current_0(thisPtr);
                *__return_value__ = __retval;
            }
            catch (Exception __exception__)
            {
                // The exception is recorded as error info before it is turned into an HRESULT, so
                // the native caller can look up details alongside the failing code it receives.
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            // 0 is S_OK; only the catch path above returns a nonzero HRESULT.
            return 0;
        }

        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(CallConvStdcall) })]
        private static unsafe int Do_Abi_get_HasCurrent_1(IntPtr thisPtr, byte* __return_value__)
        {
            bool __retval = default;
            *__return_value__ = default;

            try
            {
                // Booleans cross the boundary as one byte to match the byte* parameter, so true is
                // written as 1 and false as 0 rather than relying on the managed bool layout.
                __retval = ABI.System.Collections.Generic.IEnumeratorMethods<int>.Abi_get_HasCurrent_1(thisPtr);
                *__return_value__ = __retval ? (byte)1 : (byte)0;
            }
            catch (Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(CallConvStdcall) })]
        private static unsafe int Do_Abi_MoveNext_2(IntPtr thisPtr, byte* __return_value__)
        {
            bool __retval = default;
            *__return_value__ = default;

            try
            {
                // MoveNext's result uses the same byte encoding as HasCurrent, 1 for true and 0
                // for false, and the slot stays 0 if the helper throws.
                __retval = ABI.System.Collections.Generic.IEnumeratorMethods<int>.Abi_MoveNext_2(thisPtr);
                *__return_value__ = __retval ? (byte)1 : (byte)0;
            }
            catch (Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(CallConvStdcall) })]
        private static unsafe int Do_Abi_GetMany_3(IntPtr thisPtr, int __itemsSize, IntPtr items, uint* __return_value__)
        {
            uint __retval = default;
            *__return_value__ = default;
            // The caller's buffer, given as an element count and a pointer, becomes a managed int
            // array of that length so the helper can fill it by reference; a buffer of 8 ints
            // gives __itemsSize 8 and an 8-slot array.
            int[] __items = MarshalBlittable<int>.FromAbiArray((__itemsSize, items));

            try
            {
                // The count the helper returns is passed to the caller unchanged, so a result of 3
                // means the caller reads 3 from its return slot after the copy below.
                __retval = ABI.System.Collections.Generic.IEnumeratorMethods<int>.Abi_GetMany_3(thisPtr, ref __items);
                // The caller reads results from its own native buffer, not from the managed array,
                // so the array is copied back after the helper has run; without this step the
                // native buffer would never receive the items.
                MarshalBlittable<int>.CopyManagedArray(__items, items);
                *__return_value__ = __retval;
            }
            catch (Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }
    }

    internal static partial class KeyValuePair_string_System_Numerics_Vector3
    {
        internal static bool Initialized => _initialized;
        private static readonly bool _initialized = Init();
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(CallConvStdcall) })]
        private static unsafe int Do_Abi_get_Key_0(IntPtr thisPtr, IntPtr* __return_value__)
        {
            string __retval = default;
            *__return_value__ = default;

            try
            {
                // The managed key string is turned into a native string with
                // MarshalString.FromManaged, and that native value, not the managed reference, is
                // what lands in the caller's slot.
                __retval = ABI.System.Collections.Generic.KeyValuePairMethods<string, System.Numerics.Vector3>.Abi_get_Key_0(thisPtr);
                *__return_value__ = MarshalString.FromManaged(__retval);
            }
            catch (Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }
    }

    internal static partial class IReadOnlyList_System_IDisposable
    {
        internal static bool Initialized => _initialized;
        private static readonly bool _initialized = Init();
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(CallConvStdcall) })]
        private static unsafe int Do_Abi_GetAt_0(IntPtr thisPtr, uint index, IntPtr* __return_value__)
        {
            global::System.IDisposable __retval = default;
            *__return_value__ = default;

            try
            {
                // This method does no bounds check of its own; the unsigned index goes to the
                // helper unchanged, and the IDisposable it returns is wrapped by MarshalInterface
                // into a native interface pointer for the caller.
                __retval = ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.IDisposable>.Abi_GetAt_0(thisPtr, index);
                *__return_value__ = MarshalInterface<global::System.IDisposable>.FromManaged(__retval);
            }
            catch (Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(CallConvStdcall) })]
        private static unsafe int Do_Abi_IndexOf_2(IntPtr thisPtr, IntPtr value, uint* index, byte* __return_value__)
        {
            // IndexOf has two outputs, the position and a found flag; both are cleared before the
            // try so a failure leaves 0 in each.
            bool __retval = default;
            *index = default;
            *__return_value__ = default;
            uint __index = default;

            try
            {
                // The searched value arrives as a native interface pointer and is turned into a
                // managed IDisposable inside the try, so a failed conversion is reported as an
                // HRESULT like any other error. The index is written even when the flag is 0,
                // carrying whatever the helper left in __index.
                __retval = ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.IDisposable>.Abi_IndexOf_2(thisPtr, MarshalInterface<global::System.IDisposable>.FromAbi(value), out __index);
                *index = __index;
                *__return_value__ = __retval ? (byte)1 : (byte)0;
            }
            catch (Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(CallConvStdcall) })]
        private static unsafe int Do_Abi_GetMany_3(IntPtr thisPtr, uint startIndex, int __itemsSize, IntPtr items, uint* __return_value__)
        {
            uint __retval = default;
            *__return_value__ = default;
            // Each slot of this buffer holds an interface pointer, so MarshalInterface rather than
            // MarshalBlittable builds the managed IDisposable array from the caller's memory.
            global::System.IDisposable[] __items = MarshalInterface<global::System.IDisposable>.FromAbiArray((__itemsSize, items));

            try
            {
                __retval = ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.IDisposable>.Abi_GetMany_3(thisPtr, startIndex, ref __items);
                // Writing back also goes through MarshalInterface, so each managed element is
                // stored in the caller's buffer as a native interface pointer.
                MarshalInterface<global::System.IDisposable>.CopyManagedArray(__items, items);
                *__return_value__ = __retval;
            }
            catch (Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(CallConvStdcall) })]
        private static unsafe int Do_Abi_get_Size_1(IntPtr thisPtr, uint* __return_value__)
        {
            uint __retval = default;
            *__return_value__ = default;

            try
            {
                // The list length comes back as an unsigned 32-bit count, matching the uint index
                // and startIndex parameters of the other methods in this class.
                __retval = ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.IDisposable>.Abi_get_Size_1(thisPtr);
                *__return_value__ = __retval;
            }
            catch (Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }
    }

    internal static partial class IReadOnlyList_System_Numerics_Vector3
    {
        internal static bool Initialized => _initialized;
        private static readonly bool _initialized = Init();
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(CallConvStdcall) })]
        private static unsafe int Do_Abi_IndexOf_2(IntPtr thisPtr, global::System.Numerics.Vector3 value, uint* index, byte* __return_value__)
        {
            bool __retval = default;
            *index = default;
            *__return_value__ = default;
            uint __index = default;

            try
            {
                // Vector3 is blittable and arrives by value, so the search value goes to the
                // helper with no conversion, unlike the IDisposable list, where it arrives as a
                // pointer.
                __retval = ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Numerics.Vector3>.Abi_IndexOf_2(thisPtr, value, out __index);
                *index = __index;
                *__return_value__ = __retval ? (byte)1 : (byte)0;
            }
            catch (Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(CallConvStdcall) })]
        private static unsafe int Do_Abi_GetMany_3(IntPtr thisPtr, uint startIndex, int __itemsSize, IntPtr items, uint* __return_value__)
        {
            uint __retval = default;
            *__return_value__ = default;
            // Vector3 buffers use MarshalBlittable because the caller's element layout matches the
            // managed struct; a caller buffer of 5 vectors yields a 5-element array starting at
            // startIndex's results.
            global::System.Numerics.Vector3[] __items = MarshalBlittable<global::System.Numerics.Vector3>.FromAbiArray((__itemsSize, items));

            try
            {
                __retval = ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Numerics.Vector3>.Abi_GetMany_3(thisPtr, startIndex, ref __items);
                // The filled Vector3 array is copied back into the caller's buffer before the
                // count is stored, so the count is only written once the items are in place.
                MarshalBlittable<global::System.Numerics.Vector3>.CopyManagedArray(__items, items);
                *__return_value__ = __retval;
            }
            catch (Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(CallConvStdcall) })]
        private static unsafe int Do_Abi_get_Size_1(IntPtr thisPtr, uint* __return_value__)
        {
            uint __retval = default;
            *__return_value__ = default;

            try
            {
                __retval = ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Numerics.Vector3>.Abi_get_Size_1(thisPtr);
                *__return_value__ = __retval;
            }
            catch (Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }
    }

    internal static partial class IEnumerator_System_Collections_Generic_IEnumerable_char_
    {
        internal static bool Initialized => _initialized;
        private static readonly bool _initialized = Init();
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(CallConvStdcall) })]
        private static unsafe int Do_Abi_get_Current_0(IntPtr thisPtr, IntPtr* __return_value__)
        {
            global::System.Collections.Generic.IEnumerable<char> __retval = default;
            *__return_value__ = default;

            try
            {
                // Current here is itself a sequence of char; it goes back to the caller as a
                // native interface pointer to that sequence, not as its characters.
                __retval = ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IEnumerable<char>>.Abi_get_Current_0(thisPtr);
                *__return_value__ = MarshalInterface<global::System.Collections.Generic.IEnumerable<char>>.FromManaged(__retval);
            }
            catch (Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(CallConvStdcall) })]
        private static unsafe int Do_Abi_get_HasCurrent_1(IntPtr thisPtr, byte* __return_value__)
        {
            bool __retval = default;
            *__return_value__ = default;

            try
            {
                __retval = ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IEnumerable<char>>.Abi_get_HasCurrent_1(thisPtr);
                *__return_value__ = __retval ? (byte)1 : (byte)0;
            }
            catch (Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(CallConvStdcall) })]
        private static unsafe int Do_Abi_MoveNext_2(IntPtr thisPtr, byte* __return_value__)
        {
            bool __retval = default;
            *__return_value__ = default;

            try
            {
                __retval = ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IEnumerable<char>>.Abi_MoveNext_2(thisPtr);
                *__return_value__ = __retval ? (byte)1 : (byte)0;
            }
            catch (Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(CallConvStdcall) })]
        private static unsafe int Do_Abi_GetMany_3(IntPtr thisPtr, int __itemsSize, IntPtr items, uint* __return_value__)
        {
            uint __retval = default;
            *__return_value__ = default;
            // Each buffer slot holds an interface pointer to an inner sequence, and these are
            // turned into managed IEnumerable<char> objects before the helper runs.
            global::System.Collections.Generic.IEnumerable<char>[] __items = MarshalInterface<global::System.Collections.Generic.IEnumerable<char>>.FromAbiArray((__itemsSize, items));

            try
            {
                // The helper works on the managed array by reference, and its return value is the
                // count reported to the caller once the array has been copied back.
                __retval = ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IEnumerable<char>>.Abi_GetMany_3(thisPtr, ref __items);
                MarshalInterface<global::System.Collections.Generic.IEnumerable<char>>.CopyManagedArray(__items, items);
                *__return_value__ = __retval;
            }
            catch (Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }
    }

    internal static partial class IEnumerator_string
    {
        internal static bool Initialized => _initialized;
        private static readonly bool _initialized = Init();
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(CallConvStdcall) })]
        private static unsafe int Do_Abi_get_Current_0(IntPtr thisPtr, IntPtr* __return_value__)
        {
            string __retval = default;
            *__return_value__ = default;

            try
            {
                // A string element goes back as a native string made by MarshalString.FromManaged,
                // as the key-value pair's key does.
                __retval = ABI.System.Collections.Generic.IEnumeratorMethods<string>.Abi_get_Current_0(thisPtr);
                *__return_value__ = MarshalString.FromManaged(__retval);
            }
            catch (Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(CallConvStdcall) })]
        private static unsafe int Do_Abi_get_HasCurrent_1(IntPtr thisPtr, byte* __return_value__)
        {
            bool __retval = default;
            *__return_value__ = default;

            try
            {
                __retval = ABI.System.Collections.Generic.IEnumeratorMethods<string>.Abi_get_HasCurrent_1(thisPtr);
                *__return_value__ = __retval ? (byte)1 : (byte)0;
            }
            catch (Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(CallConvStdcall) })]
        private static unsafe int Do_Abi_MoveNext_2(IntPtr thisPtr, byte* __return_value__)
        {
            bool __retval = default;
            *__return_value__ = default;

            try
            {
                __retval = ABI.System.Collections.Generic.IEnumeratorMethods<string>.Abi_MoveNext_2(thisPtr);
                *__return_value__ = __retval ? (byte)1 : (byte)0;
            }
            catch (Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(CallConvStdcall) })]
        private static unsafe int Do_Abi_GetMany_3(IntPtr thisPtr, int __itemsSize, IntPtr items, uint* __return_value__)
        {
            uint __retval = default;
            *__return_value__ = default;
            // The caller's string buffer is read with MarshalString.FromAbiArray, while the
            // results are written back below with Marshaler<string>.CopyManagedArray.
            string[] __items = MarshalString.FromAbiArray((__itemsSize, items));

            try
            {
                __retval = ABI.System.Collections.Generic.IEnumeratorMethods<string>.Abi_GetMany_3(thisPtr, ref __items);
                Marshaler<string>.CopyManagedArray(__items, items);
                *__return_value__ = __retval;
            }
            catch (Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }
    }

    internal static partial class IEnumerator_System_Numerics_Matrix4x4
    {
        internal static bool Initialized => _initialized;
        private static readonly bool _initialized = Init();
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(CallConvStdcall) })]
        private static unsafe int Do_Abi_get_HasCurrent_1(IntPtr thisPtr, byte* __return_value__)
        {
            bool __retval = default;
            *__return_value__ = default;

            try
            {
                // The Matrix4x4 enumerator reports HasCurrent with the same one-byte encoding as
                // the other enumerators here.
                __retval = ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Numerics.Matrix4x4>.Abi_get_HasCurrent_1(thisPtr);
                *__return_value__ = __retval ? (byte)1 : (byte)0;
            }
            catch (Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(CallConvStdcall) })]
        private static unsafe int Do_Abi_MoveNext_2(IntPtr thisPtr, byte* __return_value__)
        {
            bool __retval = default;
            *__return_value__ = default;

            try
            {
                __retval = ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Numerics.Matrix4x4>.Abi_MoveNext_2(thisPtr);
                *__return_value__ = __retval ? (byte)1 : (byte)0;
            }
            catch (Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(CallConvStdcall) })]
        private static unsafe int Do_Abi_GetMany_3(IntPtr thisPtr, int __itemsSize, IntPtr items, uint* __return_value__)
        {
            uint __retval = default;
            *__return_value__ = default;
            // Matrix4x4 is blittable, 16 floats per element, so the caller's buffer maps straight
            // onto a managed array; a buffer of 2 matrices gives a 2-element array.
            global::System.Numerics.Matrix4x4[] __items = MarshalBlittable<global::System.Numerics.Matrix4x4>.FromAbiArray((__itemsSize, items));

            try
            {
                __retval = ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Numerics.Matrix4x4>.Abi_GetMany_3(thisPtr, ref __items);
                // The matrices are copied back into the caller's buffer before the count is
                // written, so the native side sees the items and their count together on success.
                MarshalBlittable<global::System.Numerics.Matrix4x4>.CopyManagedArray(__items, items);
                *__return_value__ = __retval;
            }
            catch (Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }
    }
}
