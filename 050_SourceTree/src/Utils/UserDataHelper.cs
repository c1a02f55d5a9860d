using SourceTree.Configuration;

namespace SourceTree.Utils
{
    /// <summary>
    /// The user's data folder for code that has no configuration manager at hand.
    /// </summary>
    public static class UserDataHelper
    {
        private static readonly IConfigurationManager ConfigurationManager = new DefaultConfigurationManager();

        public static string ApplicationDataFolder => ConfigurationManager.ApplicationDataFolder;
    }
}
