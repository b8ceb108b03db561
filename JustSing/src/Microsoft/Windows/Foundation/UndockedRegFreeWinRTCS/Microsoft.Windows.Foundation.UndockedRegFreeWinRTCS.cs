/*
 * Declares a P/Invoke binding to the WindowsAppRuntime_EnsureIsLoaded export of the Windows App
 * Runtime library, which returns an Int32 result.
 */
namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS
{
    using System;
    using System.Runtime.InteropServices;

    internal static class NativeMethods
    {
        [System.Runtime.InteropServices.DllImport("Microsoft.WindowsAppRuntime.dll", EntryPoint = "WindowsAppRuntime_EnsureIsLoaded", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern global::System.Int32 WindowsAppRuntime_EnsureIsLoaded();
    }
}
