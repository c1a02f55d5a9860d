/*
 * Builds paths to folders and files shipped with the application, relative to the application
 * domain's base directory. It also finds the user's home folder from the environment and checks
 * the current user's registry for a URL handler that points at this assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;

namespace SourceTree.Utils
{
    public static class InstallationHelper
    {
        public static string ToolsDirectory
        {
            get { return FileHelper.CombinePath(AppDomain.CurrentDomain.BaseDirectory, "tools"); }
        }

        public static string ExtrasDirectory
        {
            get { return FileHelper.CombinePath(AppDomain.CurrentDomain.BaseDirectory, "extras"); }
        }

        public static string PuttyDirectory
        {
            get { return FileHelper.CombinePath(InstallationHelper.ToolsDirectory, "putty"); }
        }

        public static string AskpassPath
        {
            get { return FileHelper.CombinePath(InstallationHelper.ToolsDirectory, "Askpass.exe"); }
        }

        /// <summary>
        /// Tries HOME first, then HOMEDRIVE plus HOMEPATH when both are non-empty ("C:" and
        /// "\Users\me" give "C:\Users\me"), then the user profile folder. An empty value at any
        /// step falls through to the next.
        /// </summary>
        public static string GetHomeDirectory()
        {
            string folder = String.Empty;
            System.Collections.IDictionary environment = Environment.GetEnvironmentVariables();

            try
            {
                folder = (string)environment["HOME"];
            }
            catch (Exception)
            {
            }

            if (String.IsNullOrEmpty(folder))
            {
                try
                {
                    string drive = (string)environment["HOMEDRIVE"];
                    string path = (string)environment["HOMEPATH"];

                    if ((drive != null) && (path != null) && (drive.Length != 0) && (path.Length != 0))
                    {
                        folder = drive + path;
                    }
                }
                catch (Exception)
                {
                }
            }

            if (String.IsNullOrEmpty(folder))
            {
                folder = Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
            }

            return folder;
        }

        /// <summary>
        /// Checks the 32-bit view of the current user hive, then the 64-bit view. The handler
        /// counts as this one when the command key's default value contains this assembly's
        /// location; a missing key or a non-string value gives false. An exception in one view
        /// moves on to the next view.
        /// </summary>
        public static bool CheckForExistingURLHandler()
        {
            string line = Assembly.GetExecutingAssembly().Location;
            RegistryView[] registryViews = new RegistryView[] { Microsoft.Win32.RegistryView.Registry32, Microsoft.Win32.RegistryView.Registry64 };

            foreach (RegistryView registryView in registryViews)
            {
                try
                {
                    RegistryKey userKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, registryView);
                    object value;

                    using (var key = userKey.OpenSubKey(@"Software\Classes\sourcetree\shell\open\command"))
                    {
                        value = key?.GetValue(string.Empty);
                    }

                    var normalized = value as string;
                    bool contains = normalized != null && normalized.Contains(line);
                    return contains;
                }
                catch (Exception)
                {
                }
            }

            return false;
        }
    }
}
