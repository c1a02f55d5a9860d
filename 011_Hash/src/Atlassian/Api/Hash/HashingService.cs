/*
 * Hash is the only place the digest is computed, and HashEmail normalises the address before
 * calling it. The salt is requested from ISaltService on every call rather than cached.
 */
using System;
using System.ComponentModel.Composition;
using System.Security.Cryptography;
using System.Text;

namespace Atlassian.Api.Hash
{
    /// <summary>SHA-256 of the UTF-8 text as lowercase hex; e-mail addresses are trimmed, lowercased and salted first.</summary>
    [Export(typeof(IHashingService))]
    public class HashingService : IHashingService
    {
        private readonly ISaltService _saltService;

        [ImportingConstructor]
        public HashingService(ISaltService saltService)
        {
            _saltService = saltService ?? throw new ArgumentNullException(nameof(saltService));
        }

        public string Hash(string source)
        {
            using (var sha = SHA256.Create())
            {
                // A null source hashes the same as the empty string.
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(source ?? string.Empty));
                // BitConverter yields "AB-CD-…"; dropping the dashes and lowercasing leaves 64 hex
                // characters.
                return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        public string HashEmail(string email)
        {
            return Hash(_saltService.GetCurrentSalt() + (email ?? string.Empty).Trim().ToLowerInvariant());
        }
    }
}
