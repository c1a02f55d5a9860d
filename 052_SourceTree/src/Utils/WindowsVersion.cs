/*
 * Names the Windows releases the code tells apart, plus an Unsupported value.
 */
using System.Runtime.InteropServices.ComTypes;

namespace SourceTree.Utils {
    public enum WindowsVersion {
        Unsupported,
        Win7,
        Win8,
        Win81,
        Win10,
        Win10_RS1,
        Win11
    }
}
