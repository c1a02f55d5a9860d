/*
 * Converts a programming-language name into the pack URI of its icon, and falls back to a default
 * avatar. Several names share one icon, for example "csharp" and "c#". The converter works in one
 * direction only. There is no markup extension, so the converter has to be declared as a resource.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SourceTree.View.Converters
{
    public class LanguageToImagePathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value leaves the name empty, and an empty name falls through to the default
            // avatar.
            string language = "";
            
            if(value != null)
                language = value.ToString().ToLower();

            switch (language)
            {
                case "c":
                    return "pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/Languages/C@1x.png";
                case "csharp":
                case "c#":
                    return "pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/Languages/C_sharp@1x.png";
                // Only the symbol form "c++" is recognised, so a spelled-out name falls to the
                // default.
                case "c++":
                    return "pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/Languages/C_plus_plus@1x.png";
                case "dart":
                    return "pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/Languages/dart@1x.png";
                case "html":
                case "html5":
                    return "pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/Languages/html5@1x.png";
                case "javascript":
                case "js":
                    return "pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/Languages/JS@1x.png";
                case "java":
                    return "pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/Languages/java@1x.png";
                case "haskell":
                    return "pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/Languages/Haskell@1x.png";
                case "node":
                case "nodejs":
                    return "pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/Languages/nodejs@1x.png";
                case "php":
                    return "pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/Languages/php@1x.png";
                case "python":
                    return "pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/Languages/python@1x.png";
                case "objective-c":
                    return "pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/Languages/obj-c@1x.png";
                case "ruby":
                    return "pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/Languages/ruby@1x.png";
                case "scala":
                    return "pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/Languages/scala@1x.png";
                default:
                    // Any name not listed, including the empty string, gets this generic avatar.
                    return "pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/Languages/default-avatar@1x.png";
            }
        }

        /// <summary>
        /// The binding source is never written back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
}
