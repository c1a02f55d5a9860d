using System.Text;

namespace SourceTree.Utils
{
    public static class EncodingHelper
    {
        /// <summary>
        /// The encoding text files are read with when they carry no byte-order mark.
        /// </summary>
        public static Encoding GetDefaultEncoding() => Encoding.Default;
    }
}
