namespace SourceTree.Analytics.NPS
{
    /// <summary>
    /// Byte lengths RSACryptoServiceProvider expects for each private key component of a key with the
    /// given modulus size; -1 where the length varies (the public exponent).
    /// </summary>
    internal sealed class RSAParameterTraits
    {
        public readonly int size_Mod;
        public readonly int size_Exp = -1;
        public readonly int size_D;
        public readonly int size_P;
        public readonly int size_Q;
        public readonly int size_DP;
        public readonly int size_DQ;
        public readonly int size_InvQ;

        public RSAParameterTraits(int modulusBits)
        {
            // A modulus read with a leading zero dropped may be a few bits short: round up to whole 8 bytes.
            int modulusBytes = (modulusBits + 63) / 64 * 8;
            size_Mod = size_D = modulusBytes;
            size_P = size_Q = size_DP = size_DQ = size_InvQ = modulusBytes / 2;
        }
    }
}
