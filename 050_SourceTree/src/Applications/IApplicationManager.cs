using SourceTree.Api.Utils;

namespace SourceTree.Applications
{
    /// <summary>
    /// Finds where external tools are installed, by registry key or by searching program folders.
    /// </summary>
    [ExperimentalApi]
    public interface IApplicationManager : IUserPickedAppsManager
    {
        /// <summary>
        ///     This is like FindApplicationByName
        ///     Look in the Win Registry for the location of the application
        /// </summary>
        /// <param name="key">e.g. for p4v.key (p4v.exe) and .p4v (p4v.exe)</param>
        /// <param name="name">the app name e.g. p4v.exe</param>
        string FindApplicationByRegKey(string key, string name);

        /// <summary>
        ///     Search for the application by going through all sub folders of the source Likely_Program_Files_Folder
        ///     (ie Program Files, Program Files (x86) etc) and look for the App (filename) of interest
        /// </summary>
        string FindApplicationSearchProgramFiles(
            string appFileName,
            string likelyProgramFilesFolder);

        /// <summary>
        ///     Search for the application by going through all sub folders of the source Likely_Program_Files_Folder
        ///     (ie Program Files, Program Files (x86) etc) and look for the App (filename) of interest
        /// </summary>
        string FindApplicationSearchProgramFiles(
            string appFileName,
            string likelyProgramFilesFolder,
            bool promptUserIfNotFound);

        /// <summary>
        ///     Search for the application by going through all sub folders of the source Likely_Program_Files_Folder
        ///     (ie Program Files, Program Files (x86) etc) and look for the App (filename) of interest
        /// </summary>
        string FindApplicationSearchProgramFiles(
            string appFileName,
            string likelyProgramFilesFolder,
            bool promptUserIfNotFound,
            bool promptUserAlways);

        /// <summary>
        /// Reads version information from the file at the given path.
        /// </summary>
        string GetVersionFromFile(string filePath);
    }
}
