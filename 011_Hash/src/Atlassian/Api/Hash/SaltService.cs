using System.ComponentModel.Composition;

namespace Atlassian.Api.Hash
{
    /// <summary>One salt for every installation, so the same address hashes alike on every machine.</summary>
    [Export(typeof(ISaltService))]
    public class SaltService : ISaltService
    {
        private const string CurrentSalt = "sourcetree-analytics-email-salt-1";

        public string GetCurrentSalt()
        {
            return CurrentSalt;
        }
    }
}
