using System.Globalization;
using System.Threading;
using SourceTree.Configuration;

namespace SourceTree.Utils
{
    /// <summary>
    /// Applies the language chosen in the preferences ("Language", a culture name; empty keeps the system's).
    /// </summary>
    public static class I18nHelper
    {
        public static void LoadI18n(IConfigurationManager configurationManager)
        {
            var language = configurationManager.GetSettingValue("Language", string.Empty);
            if (string.IsNullOrEmpty(language))
            {
                return;
            }

            var culture = CultureInfo.GetCultureInfo(language);
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = culture;
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = culture;
        }
    }
}
