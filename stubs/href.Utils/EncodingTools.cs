// Stand-in for href.Utils.EncodingTools, which is not served: opens a text stream in the encoding
// its byte-order mark names, else UTF-8 when the bytes are valid UTF-8, else DefaultEncoding.
using System.IO;
using System.Text;

namespace href.Utils
{
    public static class EncodingTools
    {
        public static Encoding DefaultEncoding { get; set; } = Encoding.Default;

        public static StreamReader OpenTextStream(Stream stream)
        {
            var buffered = new MemoryStream();
            using (stream) stream.CopyTo(buffered);
            return new StreamReader(new MemoryStream(buffered.GetBuffer(), 0, (int)buffered.Length), Detect(buffered.GetBuffer(), (int)buffered.Length), true);
        }

        private static Encoding Detect(byte[] bytes, int length)
        {
            // A byte-order mark found by the reader (detectEncodingFromByteOrderMarks) overrides this guess.
            try
            {
                new UTF8Encoding(false, true).GetCharCount(bytes, 0, length);
                return new UTF8Encoding(false);
            }
            catch (DecoderFallbackException)
            {
                return DefaultEncoding ?? Encoding.Default;
            }
        }
    }
}
