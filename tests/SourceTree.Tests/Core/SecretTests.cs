using System;
using System.IO;
using System.Linq;
using SourceTree.Security;
using SourceTree.Utils;
using Xunit;

namespace SourceTree.Tests.Core
{
    public class SecretTests
    {
        /// <summary>
        /// The store file holds a key line ("user@host", lowercased) and a value line per secret.
        /// The value is DPAPI ciphertext, which exists only on Windows: elsewhere saving throws and
        /// the round trip is checked on Windows alone.
        /// </summary>
        [Fact]
        public void SecretsAreListedReadAndDeletedByKey()
        {
            var secrets = CoreParts.Compose(out _).GetExportedValue<ISecretManager>(DefaultSecretManager.ContractName);
            var file = Path.Combine(UserDataHelper.ApplicationDataFolder, "passwd");
            var user = "tester" + Guid.NewGuid().ToString("N");
            var key = user + "@Example.com:7999";
            File.AppendAllLines(file, new[] { key.ToLower(), "AQIDBA==" });

            Assert.Contains(secrets.ReadAllEntriesByCategory("any"), e => e.Item1 == "example.com:7999" && e.Item2 == user && e.Item3 == null);

            secrets.DeleteSecretByCategory("any", key.ToUpper());
            Assert.DoesNotContain(key.ToLower(), File.ReadAllLines(file));
            Assert.Null(secrets.ReadSecretByCategory("any", key));

            if (OperatingSystem.IsWindows())
            {
                secrets.SaveSecretByCategory("any", key, "s3cret");
                Assert.Equal("s3cret", secrets.ReadSecretByCategory("any", key).ToUnsecureString());
                Assert.DoesNotContain("s3cret", File.ReadAllText(file));
                secrets.DeleteSecretByCategory("any", key);
            }
            else
            {
                Assert.Throws<PlatformNotSupportedException>(() => secrets.SaveSecretByCategory("any", key, "s3cret"));
                Assert.DoesNotContain(key.ToLower(), File.ReadAllLines(file));
            }
        }
    }
}
