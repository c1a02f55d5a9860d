/*
 * Holds application user model ID constants and a shcore.dll import that sets the process DPI
 * awareness level from the DpiAwareness values.
 */
using System.Runtime.InteropServices;

namespace SourceTree.UI.Native
{
    internal static class NativeMethods
    {
        public const string APPUSERMODEL_FORMAT_ID = "9F4C2855-9F79-4B39-A8D0-E1D42DE1D5F3";
        public const int APPUSERMODEL_PROP_ID = 5;
        public const string APPUSERMODEL_NAME_ID_SETTINGNAME = "AppUserModelID";
        public const string DEFAULT_APPUSERMODELID = "SourceTree.App";

        public enum DpiAwareness
        {
            Unaware = 0,
            SystemAware = 1,
            PerMonitorAware = 2
        }

        /// <summary>
        /// Returns the native result code as an int; it is not turned into an exception.
        /// </summary>
        [DllImport("shcore.dll")]
        public static extern int SetProcessDpiAwareness(DpiAwareness value);
    }
}
