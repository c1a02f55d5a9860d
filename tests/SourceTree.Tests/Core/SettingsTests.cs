using System.Configuration;
using System.IO;
using SourceTree.Configuration;
using Xunit;

namespace SourceTree.Tests.Core
{
    [Collection("User config")]
    public class SettingsTests
    {
        [Fact]
        public void SavedSettingIsInTheFileAndReadBack_MissingSettingGivesDefault()
        {
            var settings = CoreParts.Compose(out _).GetExportedValue<IConfigurationManager>();
            var before = settings.GetSettingValue("DefaultFullName", string.Empty);
            var changed = new System.Collections.Generic.List<string>();
            settings.OnSettingChanged += (s, e) => changed.Add(e.PropertyName);
            try
            {
                settings.SetSettingValue("DefaultFullName", "Ada Lovelace");
                settings.SaveSettings();
                settings.SetSettingValue("DefaultFullName", "not saved");
                settings.ReloadSettings();

                Assert.Equal("Ada Lovelace", settings.GetSettingValue("DefaultFullName", string.Empty));
                Assert.Contains("DefaultFullName", changed);
                var file = System.Configuration.ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
                Assert.Contains("Ada Lovelace", File.ReadAllText(file));

                Assert.Equal(42, settings.GetSettingValue("NoSuchSetting", 42));
                Assert.Equal(-1, settings.GetSettingValue("NPSCancelCount", -1));
                Assert.Equal("fallback", settings.GetSettingValue<string>("ProxyServer", "fallback", string.IsNullOrEmpty));
            }
            finally
            {
                settings.SetSettingValue("DefaultFullName", before);
                settings.SaveSettings();
            }
        }
    }
}
