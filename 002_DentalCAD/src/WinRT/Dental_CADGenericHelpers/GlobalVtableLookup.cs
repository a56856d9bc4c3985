/*
 * Registers this class's vtable-entry and runtime-class-name lookups with WinRT's ComWrappers
 * support as soon as the module loads.
 */
namespace WinRT.Dental_CADGenericHelpers
{
    internal static partial class GlobalVtableLookup
    {
        /// <summary>
        /// The runtime runs this once, before other code in the module, so both lookups exist
        /// before any wrapper is created.
        /// </summary>
        [global::System.Runtime.CompilerServices.ModuleInitializer]
        internal static void InitializeGlobalVtableLookup()
        {
            global::WinRT.ComWrappersSupport.RegisterTypeComInterfaceEntriesLookup(LookupVtableEntries);
            global::WinRT.ComWrappersSupport.RegisterTypeRuntimeClassNameLookup(LookupRuntimeClassName);
        }
    }
}
