using System.Drawing;
using TaskDialogInterop;

namespace SourceTree.View.Utils
{
    /// <summary>
    /// The system's icon for a task dialog kind, as a bitmap the caller releases with CleanupIcon.
    /// </summary>
    public static class DialogIconUtil
    {
        public static Bitmap GetDialogIcon(VistaTaskDialogIcon icon)
        {
            switch (icon)
            {
                case VistaTaskDialogIcon.Error: return SystemIcons.Error.ToBitmap();
                case VistaTaskDialogIcon.Warning: return SystemIcons.Warning.ToBitmap();
                case VistaTaskDialogIcon.Information: return SystemIcons.Information.ToBitmap();
                default: return null;
            }
        }

        public static void CleanupIcon(Bitmap icon)
        {
            icon?.Dispose();
        }
    }
}
