/*
 * Wraps one DVCS as an install choice on the onboarding screen. InitAsync, which has to run after
 * construction, detects an existing installation and either reports it in Status, or defaults
 * ShouldInstall to whether downloads are allowed and then fetches the download size. Setting
 * ShouldInstall enables or disables the wrapped DVCS directly, so the checkbox and the DVCS state
 * move together. Every displayed property raises change notifications through ReactiveUI.
 */
using System;
using System.Threading.Tasks;
using ReactiveUI;
using SourceTree.Dvcss;
using SourceTree.Localisation;
using SourceTree.Repositories;
using SourceTree.ViewModel.Utils;
using SourceTree.Model.Dvcss;
using System.Net;

namespace SourceTree.UI.Model
{
    public class DVCSInstallItem : ReactiveObject, IInitAsync
    {
        private bool _isInstalled;

        public bool IsInstalled
        {
            get => _isInstalled;
            private set => this.RaiseAndSetIfChanged(ref _isInstalled, value);
        }

        private bool _shouldInstall = false;

        public bool ShouldInstall
        {
            get => _shouldInstall;
            // Enable or Disable runs on every assignment, even when the value is unchanged and no
            // change notification is raised.
            set
            {
                this.RaiseAndSetIfChanged(ref _shouldInstall, value);

                if (ShouldInstall)
                {
                    Dvcs.Enable();
                }
                else
                {
                    Dvcs.Disable();
                }
            }
        }

        private string _status = "Checking ...";

        public string Status
        {
            get => _status;
            private set => this.RaiseAndSetIfChanged(ref _status, value);
        }

        private string _downloadSize = "";

        public string DownloadSize
        {
            get => _downloadSize;
            private set => this.RaiseAndSetIfChanged(ref _downloadSize, value);
        }

        public IDvcs Dvcs { get; }

        private bool _downloadIsEnabled = false;
        public bool DownloadIsEnabled
        {
            get => _downloadIsEnabled;
            private set => this.RaiseAndSetIfChanged(ref _downloadIsEnabled, value);
        }

        public DVCSInstallItem(IDvcs dvcs)
        {
            Dvcs = dvcs;
        }

        /// <summary>
        /// Sends a GET to the DVCS download URL and reads only the Content-Length header. For
        /// example, 5242880 bytes divided by 1024 squared gives "5.00 MB". A missing or non-integer
        /// header leaves DownloadSize empty, and request failures propagate to InitAsync.
        /// </summary>
        private async Task FetchDownloadSize()
        {
            var req = WebRequest.Create(Dvcs.GetDownloadUrl());
            req.Method = "GET";

            using (var response = await req.GetResponseAsync().ConfigureAwait(true))
            {
                if (int.TryParse(response.Headers.Get("Content-Length"), out var ContentLength))
                {
                    DownloadSize = (ContentLength / Math.Pow(1024, 2)).ToString ("0.00") + " MB"; ;
                }
            }
        }

        public async Task InitAsync()
        {
            /// Browse for existing installations
            IsInstalled = Dvcs.EnableExistingInstallation(false);
            DownloadIsEnabled = Dvcs.DownloadIsEnabled;
            if (IsInstalled)
            {
                Status = string.Format(Messages.OnboardingToolDiscovered,
                  Dvcs.Name,
                  Dvcs.CurrentInstallationConfiguration.ActualVersion,
                  Dvcs.CurrentInstallationConfiguration.ExePath);
            }
            else
            {
                // With no installation found, installing is preselected only when downloading is
                // enabled, and this assignment also calls Enable or Disable on the DVCS.
                ShouldInstall = DownloadIsEnabled;

                try
                {
                    Status = "Gathering instalation info...";
                    await FetchDownloadSize();
                    Status = string.Empty;
                }
                catch (Exception)
                {
                    Status = "Error during getting installation info.";
                }
            }
        }
    }
}
