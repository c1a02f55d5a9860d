/*
 * Registers a MEF pre-flight check that makes sure the Git extension named by
 * CustomGcmExtension.CanonicalName is installed. When it is missing, the check downloads and
 * installs it. The check passes when no such extension is registered.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using SourceTree.Configuration;
using SourceTree.Download;
using SourceTree.Model;
using SourceTree.Model.Dvcss;
using SourceTree.Utils;
using WeeGems;

namespace SourceTree.Dvcss.Extensions
{
    [Export(typeof(IPreFlightCheck))]
    public class CustomGcmPreflightCheck : IPreFlightCheck
    {

        [ImportingConstructor]
        public CustomGcmPreflightCheck([Import("git", typeof(IDvcs))] IDvcs git)
        {
            Require.ArgumentNotNull(() => git);
            Git = git;
        }

        private IDvcs Git { get; }

        /// <inheritdoc />
        public bool Run()
        {
            // Each extension is cast to IInstallable to read its Name. The comparison is exact and
            // case-sensitive.
            var cmgExt =
                Git.DvcsExtensions.FirstOrDefault(e => ((IInstallable)e).Name.Equals(CustomGcmExtension.CanonicalName));


            if (cmgExt == null)
            {
                return true;
            }


            if (cmgExt.IsInstalled(Git))
            {
                return true;
            }


            // The check's result is the download-and-install outcome.
            return cmgExt.DownloadAndInstall(Git);
        }
    }
}
