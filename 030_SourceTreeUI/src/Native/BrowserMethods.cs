using System;
using System.Runtime.InteropServices;

namespace SourceTree.UI.Native
{
    /// <summary>
    /// Native calls used to tune the embedded browser environment.
    /// </summary>
    public static class BrowserMethods
    {
        private const int INTERNET_OPTION_SUPPRESS_BEHAVIOR = 81;
        private const int INTERNET_SUPPRESS_COOKIE_PERSIST = 3;

        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool InternetSetOption(nint hInternet, int dwOption, nint lpBuffer, int dwBufferLength);

        /// <summary>
        /// Applies to the whole process, since a null internet handle is passed, and should run
        /// before the browser opens.
        /// </summary>
        public static void SuppressCookiePersistence()
        {
            // Allocate memory and get a pointer
            nint value = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(Int32)));
            // Set the unmanaged memory to the prepped value
            Marshal.StructureToPtr(INTERNET_SUPPRESS_COOKIE_PERSIST, value, true);
            // Execute InternetSetOption, which will change the environment of the browser we are about to open
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SUPPRESS_BEHAVIOR, value, sizeof(Int32));
            // Free the unmanaged memory we allocated.  We will no longer need it.
            Marshal.FreeCoTaskMem(value);
        }
    }
}
