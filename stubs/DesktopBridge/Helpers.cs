// Stand-in for DesktopBridge.Helpers, which is not served: tells whether the process runs inside an
// MSIX/AppX package (the desktop bridge), asking Windows for the current package's full name.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace DesktopBridge
{
    public class Helpers
    {
        private const int APPMODEL_ERROR_NO_PACKAGE = 15700;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetCurrentPackageFullName(ref int packageFullNameLength, StringBuilder packageFullName);

        public bool IsRunningAsUwp()
        {
            // Packages exist only from Windows 8 on; elsewhere no process is packaged.
            if (!OperatingSystem.IsWindowsVersionAtLeast(6, 2)) return false;
            int length = 0;
            GetCurrentPackageFullName(ref length, null);
            var name = new StringBuilder(length);
            return GetCurrentPackageFullName(ref length, name) != APPMODEL_ERROR_NO_PACKAGE;
        }
    }
}
