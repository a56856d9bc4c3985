/*
 * Managed collections are exposed here to native code through WinRT interfaces: an iterable of
 * object sequences, an enumerator over such sequences, and a mutable list of Vector3. Each stdcall
 * entry point takes the native object pointer, calls the ABI.System.Collections.Generic helper for
 * that interface and element type, records error info and returns an HRESULT on failure, and
 * returns 0 otherwise. Methods that return values clear their output slots first and convert
 * results to native form. The list's mutators have no output and only report success or failure,
 * and the enumerator that First produces is handed out as a native interface pointer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using WinRT;
namespace WinRT.Dental_VisLibGenericHelpers
{
    internal static partial class IEnumerable_System_Collections_Generic_IEnumerable_object_
    {
        /// <summary>
        /// The property reads the stored result of Init, so reading it guarantees that the static
        /// initializer has already run.
        /// </summary>
        internal static bool Initialized => _initialized;
        private static readonly bool _initialized = Init();
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(CallConvStdcall) })]
        private static unsafe int Do_Abi_First_0(IntPtr thisPtr, IntPtr* __return_value__)
        {
            *__return_value__ = default;

            // First and its conversion run as one expression inside the try, so an exception from
            // either the helper or MarshalInterface becomes an HRESULT, and the slot stays at its
            // cleared value.
            try
            {
                *__return_value__ = MarshalInterface<global::System.Collections.Generic.IEnumerator<global::System.Collections.Generic.IEnumerable<object>>>.FromManaged(ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IEnumerable<object>>.Abi_First_0(thisPtr));
            }
            catch (Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }
    }

    internal static partial class IEnumerator_System_Collections_Generic_IEnumerable_object_
    {
        internal static bool Initialized => _initialized;
        private static readonly bool _initialized = Init();
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(CallConvStdcall) })]
        private static unsafe int Do_Abi_get_Current_0(IntPtr thisPtr, IntPtr* __return_value__)
        {
            global::System.Collections.Generic.IEnumerable<object> __retval = default;
            *__return_value__ = default;

            try
            {
                // Current is an inner sequence of object and goes back as a native interface
                // pointer made by MarshalInterface.
                __retval = ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IEnumerable<object>>.Abi_get_Current_0(thisPtr);
                *__return_value__ = MarshalInterface<global::System.Collections.Generic.IEnumerable<object>>.FromManaged(__retval);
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
                // HasCurrent's result is written as byte 1 for true and 0 for false to match the
                // byte* parameter.
                __retval = ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IEnumerable<object>>.Abi_get_HasCurrent_1(thisPtr);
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
                // MoveNext uses the same byte encoding, and the slot keeps the 0 written before
                // the try if the helper throws.
                __retval = ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IEnumerable<object>>.Abi_MoveNext_2(thisPtr);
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
            // Each caller slot holds an interface pointer to an inner sequence; these become
            // managed IEnumerable<object> objects before the helper fills the array by reference.
            global::System.Collections.Generic.IEnumerable<object>[] __items = MarshalInterface<global::System.Collections.Generic.IEnumerable<object>>.FromAbiArray((__itemsSize, items));

            try
            {
                __retval = ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IEnumerable<object>>.Abi_GetMany_3(thisPtr, ref __items);
                // The managed array is written back into the caller's buffer as interface
                // pointers, because the caller reads the results from its own memory.
                MarshalInterface<global::System.Collections.Generic.IEnumerable<object>>.CopyManagedArray(__items, items);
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

    internal static partial class IList_System_Numerics_Vector3
    {
        internal static bool Initialized => _initialized;
        private static readonly bool _initialized = Init();
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(CallConvStdcall) })]
        private static unsafe int Do_Abi_GetView_2(IntPtr thisPtr, IntPtr* __return_value__)
        {
            global::System.Collections.Generic.IReadOnlyList<global::System.Numerics.Vector3> __retval = default;
            *__return_value__ = default;

            try
            {
                // GetView returns a read-only list over Vector3, which goes to the caller as a
                // native interface pointer rather than as copied elements.
                __retval = ABI.System.Collections.Generic.IListMethods<global::System.Numerics.Vector3>.Abi_GetView_2(thisPtr);
                *__return_value__ = MarshalInterface<global::System.Collections.Generic.IReadOnlyList<global::System.Numerics.Vector3>>.FromManaged(__retval);
            }
            catch (Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(CallConvStdcall) })]
        private static unsafe int Do_Abi_IndexOf_3(IntPtr thisPtr, global::System.Numerics.Vector3 value, uint* index, byte* __return_value__)
        {
            bool __retval = default;
            *index = default;
            *__return_value__ = default;
            uint __index = default;

            try
            {
                // Vector3 is blittable and comes by value, so the search needs no conversion; both
                // the index and the found flag are written after the helper returns, the index
                // even when the flag is 0.
                __retval = ABI.System.Collections.Generic.IListMethods<global::System.Numerics.Vector3>.Abi_IndexOf_3(thisPtr, value, out __index);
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
        private static int Do_Abi_SetAt_4(IntPtr thisPtr, uint index, global::System.Numerics.Vector3 value)
        {
            try
            {
                // SetAt has no output slot, so the returned HRESULT is its only result; index
                // handling, including any out-of-range value, is left to the helper, and any
                // exception becomes a failure code.
                ABI.System.Collections.Generic.IListMethods<global::System.Numerics.Vector3>.Abi_SetAt_4(thisPtr, index, value);
            }
            catch (Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(CallConvStdcall) })]
        private static int Do_Abi_InsertAt_5(IntPtr thisPtr, uint index, global::System.Numerics.Vector3 value)
        {
            try
            {
                // InsertAt passes the index and value through unchanged; as with SetAt, nothing is
                // written back to the caller.
                ABI.System.Collections.Generic.IListMethods<global::System.Numerics.Vector3>.Abi_InsertAt_5(thisPtr, index, value);
            }
            catch (Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(CallConvStdcall) })]
        private static int Do_Abi_RemoveAt_6(IntPtr thisPtr, uint index)
        {
            try
            {
                // RemoveAt takes only an index, and a failure in the helper reaches the caller
                // only as an HRESULT.
                ABI.System.Collections.Generic.IListMethods<global::System.Numerics.Vector3>.Abi_RemoveAt_6(thisPtr, index);
            }
            catch (Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(CallConvStdcall) })]
        private static int Do_Abi_Append_7(IntPtr thisPtr, global::System.Numerics.Vector3 value)
        {
            try
            {
                // The Vector3 to append arrives by value and is passed straight to the helper.
                ABI.System.Collections.Generic.IListMethods<global::System.Numerics.Vector3>.Abi_Append_7(thisPtr, value);
            }
            catch (Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(CallConvStdcall) })]
        private static int Do_Abi_RemoveAtEnd_8(IntPtr thisPtr)
        {
            try
            {
                // RemoveAtEnd takes no arguments besides the object pointer, and its result is
                // only success or failure.
                ABI.System.Collections.Generic.IListMethods<global::System.Numerics.Vector3>.Abi_RemoveAtEnd_8(thisPtr);
            }
            catch (Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(CallConvStdcall) })]
        private static int Do_Abi_Clear_9(IntPtr thisPtr)
        {
            try
            {
                // Clear forwards to the helper with no further arguments; a 0 return means the
                // helper finished without throwing.
                ABI.System.Collections.Generic.IListMethods<global::System.Numerics.Vector3>.Abi_Clear_9(thisPtr);
            }
            catch (Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(CallConvStdcall) })]
        private static unsafe int Do_Abi_GetMany_10(IntPtr thisPtr, uint startIndex, int __itemsSize, IntPtr items, uint* __return_value__)
        {
            uint __retval = default;
            *__return_value__ = default;
            // The caller's buffer of Vector3 values is mapped onto a managed array of the same
            // length; a buffer of 10 vectors gives a 10-slot array for the helper to fill from
            // startIndex.
            global::System.Numerics.Vector3[] __items = MarshalBlittable<global::System.Numerics.Vector3>.FromAbiArray((__itemsSize, items));

            try
            {
                __retval = ABI.System.Collections.Generic.IListMethods<global::System.Numerics.Vector3>.Abi_GetMany_10(thisPtr, startIndex, ref __items);
                // The filled array is copied back into the caller's buffer, and then the helper's
                // count is stored, so a count of 4 with a 10-slot buffer tells the caller 4
                // entries hold results.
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
        private static int Do_Abi_ReplaceAll_11(IntPtr thisPtr, int __itemsSize, IntPtr items)
        {
            try
            {
                // ReplaceAll builds the managed array from the caller's buffer inside the try, so
                // a failed conversion is also reported as an HRESULT instead of escaping the
                // method.
                ABI.System.Collections.Generic.IListMethods<global::System.Numerics.Vector3>.Abi_ReplaceAll_11(thisPtr, MarshalBlittable<global::System.Numerics.Vector3>.FromAbiArray((__itemsSize, items)));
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
                // Size returns the list length as an unsigned 32-bit count, the same type used for
                // the list's indices.
                __retval = ABI.System.Collections.Generic.IListMethods<global::System.Numerics.Vector3>.Abi_get_Size_1(thisPtr);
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
