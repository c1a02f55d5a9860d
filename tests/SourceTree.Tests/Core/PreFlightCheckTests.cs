using System.Linq;
using SourceTree.Configuration;
using Xunit;

namespace SourceTree.Tests.Core
{
    public class PreFlightCheckTests
    {
        /// <summary>
        /// Both checks read the Windows registry; with nothing to report they show nothing and let
        /// start-up go on.
        /// </summary>
        [Fact]
        public void BothChecksRunAndLetStartUpContinue()
        {
            var checks = CoreParts.Compose(out var notifications).GetExportedValues<IPreFlightCheck>().ToList();

            Assert.Equal(new[] { nameof(UninstallerPreFlightCheck), nameof(WpfSpellCheckerPreFlightCheck) },
                checks.Select(c => c.GetType().Name).OrderBy(n => n));
            Assert.All(checks, c => Assert.True(c.Run()));
            Assert.Empty(notifications);
        }
    }
}
