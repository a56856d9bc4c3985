using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Dental.Tests;

/// <summary>
/// Off Windows the WinRT runtime's module object fails in its constructor (there is no COM), and
/// its finalizer then throws on the GC thread and crashes the test host. A module object without
/// a finalizer takes its place before any test runs, so a WinRT activation still fails as before.
/// </summary>
internal static class WinRTModuleOffWindows
{
    [ModuleInitializer]
    internal static void Install()
    {
        if (OperatingSystem.IsWindows()) return;
        var type = typeof(WinRT.IObjectReference).Assembly.GetType("WinRT.WinRTModule", throwOnError: true)!;
        var module = RuntimeHelpers.GetUninitializedObject(type);
        GC.SuppressFinalize(module);
        type.GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, module);
    }
}
