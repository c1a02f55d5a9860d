using System;
using System.IO;
using System.Threading.Tasks;
using Sourcetree.Installer.Squirrel;
using SourceTree.Tests.Composition;
using Xunit;

namespace SourceTree.Tests.Updater
{
    [Collection("User config")]
    public class UpdaterTests
    {
        [Fact]
        public async Task UpdateUserConfig_CopiesUserConfigOfThePreviousVersionForward()
        {
            var root = await ProgramRoot.Compose();
            var settings = root.ConfigurationManager;
            var before = (settings.GetSettingValue("DefaultFullName", string.Empty), settings.GetSettingValue("ApplicationVersion", string.Empty));
            var userConfig = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
            var previous = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(userConfig)), "3.4.32.0");
            try
            {
                settings.SetSettingValue("DefaultFullName", "Set in 3.4.32");
                settings.SetSettingValue("ApplicationVersion", "3.4.32.0");
                settings.SaveSettings();
                Directory.CreateDirectory(previous);
                File.Copy(userConfig, Path.Combine(previous, "user.config"), true);
                settings.SetSettingValue("DefaultFullName", "Fresh install");
                settings.SaveSettings();

                root.ApplicationUpdater.UpdateUserConfig();

                Assert.Equal("Set in 3.4.32", settings.GetSettingValue("DefaultFullName", string.Empty));
                Assert.Equal("3.4.33.0", settings.GetSettingValue("ApplicationVersion", string.Empty));
            }
            finally
            {
                Directory.Delete(previous, true);
                settings.SetSettingValue("DefaultFullName", before.Item1);
                settings.SetSettingValue("ApplicationVersion", before.Item2);
                settings.SaveSettings();
            }
        }

        [Fact]
        public async Task UpdateCheckAgainstReleaseFolder_FindsNewerRelease_NoneWhenCurrent()
        {
            var root = await ProgramRoot.Compose();
            var settings = root.ConfigurationManager;
            var temp = Directory.CreateTempSubdirectory().FullName;
            var feed = Directory.CreateDirectory(Path.Combine(temp, "releases")).FullName;
            var installed = Directory.CreateDirectory(Path.Combine(temp, "install", "Sourcetree", "packages")).FullName;
            File.WriteAllText(Path.Combine(feed, "RELEASES"), Release("3.4.33"));
            File.WriteAllText(Path.Combine(installed, "RELEASES"), Release("3.4.32"));
            try
            {
                settings.SetSettingValue("UpdateURL", feed);
                settings.SetSettingValue("UpdateSquirrelOverrideInstallationFolder", Path.Combine(temp, "install"));
                var helper = ((SquirrelApplicationUpdater)root.ApplicationUpdater).UpdateHelper;

                var update = await helper.HasAvailableUpdates();
                Assert.True(update.IsSome);
                Assert.Equal(new Version(3, 4, 33), update.Value.FutureReleaseEntry.Version);

                File.WriteAllText(Path.Combine(installed, "RELEASES"), Release("3.4.33"));
                Assert.True((await helper.HasAvailableUpdates()).IsNone);
            }
            finally
            {
                settings.ReloadSettings();
                Directory.Delete(temp, true);
            }
        }

        private static string Release(string version) => new string('0', 40) + " Sourcetree-" + version + "-full.nupkg 1024";
    }
}
