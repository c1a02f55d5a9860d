using SourceTree.Api.Utils;

namespace SourceTree.Licence
{
    /// <summary>
    /// EULA, privacy policy and license file checks.
    /// </summary>
    [ExperimentalApi]
    public interface ILicenceManager
    {
        /// <summary>
        ///     Gets the EULAPath for EULA embed html path
        /// </summary>
        string EulaPath { get; }

        /// <summary>
        ///     Gets the privacy policy path for embed html path
        /// </summary>
        string PrivacyPolicyPath { get; }

        /// <summary>
        ///     Gets the EULA verion number
        /// </summary>
        int EulaVersion { get; }

        /// <summary>
        ///     Checks a given license against our data for validity
        /// </summary>
        bool CheckLicense(string filename, out string name, out string email);

        bool CheckCurrentLicense();

        bool CheckCurrentLicense(out string name, out string email);
    }
}
