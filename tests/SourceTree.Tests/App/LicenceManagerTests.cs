/*
 * Composes the core parts and checks the licence manager: a file holding a name, an email and a
 * key is refused, no current licence is reported, and the EULA version and the EULA and privacy
 * policy paths are given.
 */
using System.IO;
using SourceTree.Licence;
using Xunit;

namespace SourceTree.Tests.App
{
    public class LicenceManagerTests
    {
        [Fact]
        public void ComposedLicenceManager_RefusesEveryLicenceAndGivesTheWizardItsEula()
        {
            var licences = AppParts.Compose(out _).GetExportedValue<ILicenceManager>();
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "Name: Alice\nEmail: alice@example.com\nKey: 0123456789ABCDEF\n");

            // On refusal, both out values are null rather than the name and email written in the
            // file.
            Assert.False(licences.CheckLicense(file, out var name, out var email));
            Assert.Null(name);
            Assert.Null(email);
            Assert.False(licences.CheckCurrentLicense());
            Assert.Equal(20151231, licences.EulaVersion);
            Assert.EndsWith("EULA.html", licences.EulaPath);
            Assert.EndsWith("PrivacyPolicy.html", licences.PrivacyPolicyPath);
        }
    }
}
