using System;

namespace SourceTree.CustomActions
{
    /// <summary>
    /// A user-defined command: a menu caption and shortcut, the program to run and its arguments, and how its output is shown.
    /// Kept in the custom actions file by XmlSerializer.
    /// </summary>
    public class CustomAction : ICloneable
    {
        public string Caption { get; set; }

        public string ShortcutKey { get; set; }

        public string Target { get; set; }

        public string Parameters { get; set; }

        public bool OpenInSeparateWindow { get; set; }

        public bool ShowFullOutput { get; set; }

        public bool IsSilent { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
