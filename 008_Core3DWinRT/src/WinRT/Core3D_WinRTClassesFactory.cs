/*
 * Two module initializers run when the assembly loads. One registers the assembly with
 * ComWrappersSupport, and the other registers a table of type names paired with base type names,
 * so no caller has to invoke either.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using WinRT;

namespace WinRT
{
    // Module that is run on startup, https://docs.microsoft.com/en-us/dotnet/csharp/language-reference/proposals/csharp-9.0/module-initializers
    static class ProjectionInitializer
    {
        [ModuleInitializerAttribute]
        public static void InitalizeProjection()
        {
            ComWrappersSupport.RegisterProjectionAssembly(typeof(ProjectionInitializer).Assembly);
        }
    }

    static class ProjectionTypesInitializer
    {
        /// <summary>
        /// Keys are compared ordinally, so a name must match exactly, case included; the initial
        /// capacity of 1 matches the single entry.
        /// </summary>
        internal static readonly Dictionary<string, string> TypeNameToBaseTypeNameMapping = new Dictionary<string, string>(1, StringComparer.Ordinal)
        {
            { "Core3D_WinRT.TexMeshData", "Core3D_WinRT.MeshData" } 
        };

        [System.Runtime.CompilerServices.ModuleInitializerAttribute]
        internal static void InitalizeProjectionTypes()
        {
            // Passes the whole table in one call.
            ComWrappersSupport.RegisterProjectionTypeBaseTypeMapping(TypeNameToBaseTypeNameMapping);
        }
    }
}
