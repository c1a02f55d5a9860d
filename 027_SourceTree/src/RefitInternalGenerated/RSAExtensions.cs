/*
 * Provides helpers that build signed request tokens: a SHA-256 hex digest of text, a reader that
 * rebuilds a secret string from the red channel of image pixels, a decoder that turns a
 * DER-encoded RSA private key into an RSACryptoServiceProvider, and a Unix-time conversion. The
 * feedback service uses ReadKeyData and DecodeRsaPrivateKey in sequence, Base64-decoding the
 * pixel-derived string into key bytes in between. DecodeRsaPrivateKey drives DecodeIntegerSize and
 * AlignBytes over one BinaryReader, so every read advances a shared stream position in the order
 * the ASN.1 fields appear. A malformed header or any exception while decoding yields null rather
 * than throwing.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security;
using System.Text;
using System.Drawing;
using SourceTree.Analytics.NPS.Transport;

namespace RefitInternalGenerated {
    /// <summary>
    /// Marker attribute with no behavior of its own; its two public fields are plain flags set
    /// where it is applied.
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Class | global::System.AttributeTargets.Struct | global::System.AttributeTargets.Enum | global::System.AttributeTargets.Constructor | global::System.AttributeTargets.Method | global::System.AttributeTargets.Property | global::System.AttributeTargets.Field | global::System.AttributeTargets.Event | global::System.AttributeTargets.Interface | global::System.AttributeTargets.Delegate)]
    internal sealed class PreserveAttribute : global::System.Attribute {
        public bool AllMembers;
        public bool Conditional;
    }
}

namespace SourceTree.Analytics.NPS
{
    public sealed class RSAExtensions
    {
        /// <summary>
        /// Encodes the text with the system default encoding, hashes it, and appends each byte as
        /// two lowercase hex digits, so the result is always 64 characters long; for example a byte
        /// 0x0A becomes "0a". Empty text still yields a 64-character digest.
        /// </summary>
        public static string HashSha256(string text)
        {
            var encoding = System.Text.Encoding.Default;

            var bytes = encoding.GetBytes(text);
            var sha256 = new System.Security.Cryptography.SHA256Managed();
            var hashBytes = sha256.ComputeHash(bytes);

            var hash = String.Empty;

            foreach (var x in hashBytes)
            {
                hash += String.Format("{0:x2}", x);
            }

            return hash;
        }

        /// <summary>
        /// Base64-decodes secret into a relative image path, turns forward slashes into backslashes
        /// and resolves it under the application base directory. It then reads keyLength pixels in
        /// row-major order, starting at the top-left and wrapping to the next row when the column
        /// reaches the image width. Each pixel yields one character, its red value minus 42. For
        /// example, with a width of 100, the 150th read (index 150) comes from column 50, row 1.
        /// The caller owns the returned SecureString and must dispose it.
        /// </summary>
        public static SecureString ReadKeyData(int keyLength, string secret)
        {
            string imagePath = Encoding.UTF8.GetString(System.Convert.FromBase64String(secret));

            var retAccountKey = new System.Security.SecureString();

            Bitmap keyFile = (Bitmap)Bitmap.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, imagePath.Replace('/', '\\')));

            int pixelCountWidthWise = 0;
            int pixelCountHeightWise = 0;

            for (int blockIndex = 0; blockIndex < keyLength; blockIndex++)
            {
                // Get the pixel value. (just the red value, cause you this will be the same for all R, G, B values.)
                Color aPixel = keyFile.GetPixel(pixelCountWidthWise, pixelCountHeightWise);
                var keyValue = (char)(aPixel.R - 42);
                retAccountKey.AppendChar(keyValue);

                // Increment offsets.
                pixelCountWidthWise++;
                // Check the offset value and make decisions
                if (pixelCountWidthWise == keyFile.Width)
                {
                    pixelCountWidthWise = 0;
                    pixelCountHeightWise++;
                }
            }
            return retAccountKey;
        }

        /// <summary>
        /// Parses a PKCS#1 RSAPrivateKey DER blob: an outer SEQUENCE header and an INTEGER version
        /// of 0, then the modulus, public exponent, private exponent, both primes, both CRT
        /// exponents and the coefficient, in that fixed order. The reader is closed on every path,
        /// including early returns of null.
        /// </summary>
        public static RSACryptoServiceProvider DecodeRsaPrivateKey(byte[] privateKeyBytes)
        {

            // --------- Set up stream to read the asn.1 encoded RSA private key blob ------
            MemoryStream mem = new MemoryStream(privateKeyBytes);
            BinaryReader binr = new BinaryReader(mem);    //wrap Memory Stream with BinaryReader for easy reading
            byte bt = 0;
            ushort twobytes = 0;

            try
            {
                // The SEQUENCE tag 0x30 followed by a long-form length marker reads as 0x8130 or
                // 0x8230 in little-endian order. The one or two length bytes that follow are
                // skipped because the length is not used. A short-form length, used for content
                // under 128 bytes, is rejected here.
                twobytes = binr.ReadUInt16();
                if (twobytes == 0x8130) //data read as little endian order (actual data order for Sequence is 30 81)
                {
                    binr.ReadByte();    //advance 1 byte
                }
                else if (twobytes == 0x8230)
                {
                    binr.ReadInt16();   //advance 2 bytes
                }
                else
                {
                    return null;
                }


                // 0x0102 is the INTEGER tag with a length of 1, read little-endian; the single
                // content byte that follows must be the version value 0.
                twobytes = binr.ReadUInt16();

                if (twobytes != 0x0102) //version number
                {
                    return null;
                }

                bt = binr.ReadByte();
                if (bt != 0x00)
                {
                    return null;
                }


                // ------  all private key components are Integer sequences ----
                var cspParameters = new CspParameters
                {
                    Flags = CspProviderFlags.NoFlags,
                    KeyContainerName = Guid.NewGuid().ToString().ToUpperInvariant(),
                    ProviderType = Environment.OSVersion.Version.Major > 5 || (Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor >= 1)
                     ? 24 /*PROV_RSA_AES*/ : 1 /*PROV_RSA_FULL*/,
                };

                // The container name is a fresh uppercase GUID, so each call gets its own key
                // container. The provider type depends on the OS version: 24 from Windows version
                // 5.1 onward, otherwise 1.
                RSACryptoServiceProvider Key = new RSACryptoServiceProvider(cspParameters);
                RSAParameters RSAparams = new RSAParameters();

                // The modulus length, after leading zero bytes are dropped, sets the key size
                // passed to RSAParameterTraits; for example a 256-byte modulus gives 2048. The
                // sizes from that object are then used to left-pad each later component.
                RSAparams.Modulus = binr.ReadBytes(DecodeIntegerSize(binr));

                //ASN RSAParameters traits:
                var ASNparam = new RSAParameterTraits(RSAparams.Modulus.Length * 8);

                //Align if required!
                RSAparams.Modulus = AlignBytes(RSAparams.Modulus, ASNparam.size_Mod); //size of Modulus in bytes

                // Each component is read as an INTEGER header followed by that many bytes. The
                // order must match the DER layout because the reader only moves forward.
                RSAparams.Exponent = AlignBytes(binr.ReadBytes(DecodeIntegerSize(binr)), ASNparam.size_Exp);
                RSAparams.D = AlignBytes(binr.ReadBytes(DecodeIntegerSize(binr)), ASNparam.size_D);
                RSAparams.P = AlignBytes(binr.ReadBytes(DecodeIntegerSize(binr)), ASNparam.size_P);
                RSAparams.Q = AlignBytes(binr.ReadBytes(DecodeIntegerSize(binr)), ASNparam.size_Q);
                RSAparams.DP = AlignBytes(binr.ReadBytes(DecodeIntegerSize(binr)), ASNparam.size_DP);
                RSAparams.DQ = AlignBytes(binr.ReadBytes(DecodeIntegerSize(binr)), ASNparam.size_DQ);
                RSAparams.InverseQ = AlignBytes(binr.ReadBytes(DecodeIntegerSize(binr)), ASNparam.size_InvQ);

                // Any exception thrown while importing also lands in the catch below and yields
                // null.
                Key.ImportParameters(RSAparams);

                return Key;

            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                binr.Close();
            }
        }

        /// <summary>
        /// Left-pads inputBytes with zeros up to alignSize, so a big-endian number keeps its value;
        /// for example 127 bytes aligned to 128 gain one leading zero byte. If alignSize is -1, or
        /// the input is already that long or longer, the same array is returned unchanged and not
        /// truncated.
        /// </summary>
        private static byte[] AlignBytes(byte[] inputBytes, int alignSize)
        {
            var inputBytesSize = inputBytes.Length;

            if ((alignSize != -1) && (inputBytesSize < alignSize))
            {
                byte[] buf = new byte[alignSize];

                for (int i = 0; i < inputBytesSize; ++i)
                {
                    buf[i + (alignSize - inputBytesSize)] = inputBytes[i];
                }

                return buf;
            }
            else
            {
                return inputBytes;  // Already aligned, or doesn't need alignment
            }
        }

        /// <summary>
        /// Reads one DER INTEGER header and returns the number of content bytes left after leading
        /// zero bytes are dropped, leaving the reader on the first non-zero content byte. The
        /// length is short form (the byte itself), 0x81 (one following byte) or 0x82 (two following
        /// big-endian bytes). If the tag is not 0x02, only the tag byte is consumed and 0 is
        /// returned, so the caller reads an empty array.
        /// </summary>
        private static int DecodeIntegerSize(BinaryReader rd)
        {
            byte bt = 0;

            bt = rd.ReadByte();

            if (bt != 0x02)
            {
                return 0;
            }

            bt = rd.ReadByte();

            int count;

            if (bt == 0x81)
            {
                count = rd.ReadByte();    // data size in next byte

            } else
           if (bt == 0x82)
            {
                byte highbyte = rd.ReadByte();
                byte lowbyte = rd.ReadByte();
                // Reorders the two big-endian length bytes into a little-endian Int32; for example
                // 0x01 0x01 gives 257.
                byte[] modint = { lowbyte, highbyte, 0x00, 0x00 };
                count = BitConverter.ToInt32(modint, 0);
            }
            else
            {
                count = bt;     // we already have the data size
            }

            // In DER, a positive integer whose top bit is set carries a leading 0x00 byte. For
            // example, a 129-byte modulus field that starts with 0x00 yields a count of 128. The
            // count drops by one for each zero consumed.
            while (rd.ReadByte() == 0x00)
            {   //remove high order zeros in data
                count -= 1;
            }
            // Steps back over the non-zero byte that ended the loop, so the caller's ReadBytes
            // starts with it.
            rd.BaseStream.Seek(-1, SeekOrigin.Current);//last ReadByte wasn't a removed zero, so back up a byte

            return count;
        }

        /// <summary>
        /// Converts the time to UTC using local time-zone rules for Local or Unspecified kinds,
        /// then returns the seconds since the Unix epoch, fractions included; a time 90 seconds
        /// after the epoch gives 90.0.
        /// </summary>
        public static double DateTimeToUnixTimestamp(DateTime dateTime)
        {
            return (TimeZoneInfo.ConvertTimeToUtc(dateTime) -
                   new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }
    }
}
