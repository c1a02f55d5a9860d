/*
 * Passes when the hg DVCS has no extension named with the passthrough askpass CanonicalName, or
 * when that extension is installed or downloads successfully.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using SourceTree.Configuration;
using SourceTree.Model.Dvcss;

namespace SourceTree.Dvcss.Extensions
{
    [Export(typeof(IPreFlightCheck))]
    public class GcmPassthroughAskpassPreflightCheck : IPreFlightCheck
    {
        [ImportingConstructor]
        public GcmPassthroughAskpassPreflightCheck([Import("hg", typeof(IDvcs))] IDvcs hg)
        {
            Require.ArgumentNotNull(() => hg);

            Hg = hg;
        }

        private IDvcs Hg { get; }

        public bool Run()
        {
            var dvcsExtension = Hg.DvcsExtensions.FirstOrDefault(e => e.Name.Equals(GcmPassthroughAskpassExtension.CanonicalName));
            if (dvcsExtension == null)
            {
                return true;
            }

            // The || short-circuit means DownloadAndInstall runs only when IsInstalled returns
            // false, and its result becomes the check's result.
            return dvcsExtension.IsInstalled(Hg) || dvcsExtension.DownloadAndInstall(Hg);
        }
    }
}
