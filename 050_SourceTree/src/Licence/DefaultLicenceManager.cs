using System;
using System.ComponentModel.Composition;
using System.IO;
using SourceTree.Configuration;

namespace SourceTree.Licence
{
    /// <summary>
    /// The EULA and privacy policy shipped beside the program, and the licence file in the user's data folder.
    /// No verification key ships with this build, so no licence file is accepted.
    /// </summary>
    [Export(typeof(ILicenceManager))]
    public class DefaultLicenceManager : ILicenceManager
    {
        [ImportingConstructor]
        public DefaultLicenceManager(IConfigurationManager configurationManager)
        {
            LicencePath = Path.Combine(configurationManager.ApplicationDataFolder, "sourcetree.license");
        }

        public string EulaPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "EULA.html");

        public string PrivacyPolicyPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "PrivacyPolicy.html");

        /// <summary>
        /// The version AppRoot writes when it resets a corrupt configuration, so that reset does not ask again.
        /// </summary>
        public int EulaVersion => 20151231;

        public string LicencePath { get; }

        public bool CheckLicense(string filename, out string name, out string email)
        {
            name = null;
            email = null;
            return false;
        }

        public bool CheckCurrentLicense() => CheckCurrentLicense(out _, out _);

        public bool CheckCurrentLicense(out string name, out string email) => CheckLicense(LicencePath, out name, out email);
    }
}
