// Stand-in for System.Deployment.Application (ClickOnce), which .NET does not have: the ClickOnce
// launcher of .NET passes the deployment to the program in ClickOnce_* environment variables; the
// update check reads the deployment manifest at ClickOnce_UpdateLocation (URL or path) and the
// application manifest it names. Files are fetched and put in place by the launcher on the next start.
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace System.Deployment.Application
{
    public class InvalidDeploymentException : SystemException
    {
        public InvalidDeploymentException(string message) : base(message) { }
    }

    public class UpdateCheckInfo
    {
        internal UpdateCheckInfo(bool updateAvailable, Version availableVersion, long updateSizeBytes)
        {
            UpdateAvailable = updateAvailable;
            AvailableVersion = availableVersion;
            UpdateSizeBytes = updateSizeBytes;
        }

        public bool UpdateAvailable { get; }
        public Version AvailableVersion { get; }
        public long UpdateSizeBytes { get; }
    }

    public class DeploymentProgressChangedEventArgs : ProgressChangedEventArgs
    {
        internal DeploymentProgressChangedEventArgs(long bytesCompleted, long bytesTotal)
            : base(bytesTotal > 0 ? (int)(bytesCompleted * 100 / bytesTotal) : 0, null)
        {
            BytesCompleted = bytesCompleted;
            BytesTotal = bytesTotal;
        }

        public long BytesCompleted { get; }
        public long BytesTotal { get; }
    }

    public delegate void DeploymentProgressChangedEventHandler(object sender, DeploymentProgressChangedEventArgs e);

    public sealed class ApplicationDeployment
    {
        private static readonly XNamespace Asmv2 = "urn:schemas-microsoft-com:asm.v2";
        private static ApplicationDeployment _current;
        private CancellationTokenSource _updateCancel;

        private ApplicationDeployment(Version currentVersion, string updateLocation)
        {
            CurrentVersion = currentVersion;
            UpdateLocation = updateLocation;
        }

        public static bool IsNetworkDeployed =>
            string.Equals(Environment.GetEnvironmentVariable("ClickOnce_IsNetworkDeployed"), "true", StringComparison.OrdinalIgnoreCase);

        public static ApplicationDeployment CurrentDeployment
        {
            get
            {
                if (!IsNetworkDeployed) throw new InvalidDeploymentException("Application is not network deployed.");
                return _current ??= new ApplicationDeployment(
                    Version.Parse(Environment.GetEnvironmentVariable("ClickOnce_CurrentVersion") ?? "0.0.0.0"),
                    Environment.GetEnvironmentVariable("ClickOnce_UpdateLocation"));
            }
        }

        public Version CurrentVersion { get; }

        public string UpdateLocation { get; }

        public event AsyncCompletedEventHandler UpdateCompleted;

        public event DeploymentProgressChangedEventHandler UpdateProgressChanged;

        public UpdateCheckInfo CheckForDetailedUpdate(bool persistUpdateCheckResult)
        {
            if (string.IsNullOrEmpty(UpdateLocation)) throw new InvalidDeploymentException("The deployment has no update location.");
            var deployment = Load(Locate(UpdateLocation));
            var version = Version.Parse((string)deployment.Root.Elements().First(e => e.Name.LocalName == "assemblyIdentity").Attribute("version"));
            if (version <= CurrentVersion) return new UpdateCheckInfo(false, version, 0);
            // The download is the application manifest and every file and assembly it lists.
            var manifestRef = deployment.Descendants(Asmv2 + "dependentAssembly").First(e => (string)e.Attribute("dependencyType") == "install");
            var manifest = Load(new Uri(Locate(UpdateLocation), ((string)manifestRef.Attribute("codebase")).Replace('\\', '/')));
            long size = (long?)manifestRef.Attribute("size") ?? 0;
            size += manifest.Descendants().Where(e => e.Name.LocalName == "file" || e.Name.LocalName == "dependentAssembly")
                .Sum(e => (long?)e.Attribute("size") ?? 0);
            return new UpdateCheckInfo(true, version, size);
        }

        public void UpdateAsync()
        {
            var operation = AsyncOperationManager.CreateOperation(null);
            var cancel = _updateCancel = new CancellationTokenSource();
            Task.Run(() =>
            {
                Exception error = null;
                UpdateCheckInfo info = null;
                try
                {
                    info = CheckForDetailedUpdate(false);
                    cancel.Token.ThrowIfCancellationRequested();
                }
                catch (OperationCanceledException) { }
                catch (Exception e) { error = e; }
                operation.PostOperationCompleted(_ =>
                {
                    if (info != null && error == null && !cancel.IsCancellationRequested)
                        UpdateProgressChanged?.Invoke(this, new DeploymentProgressChangedEventArgs(info.UpdateSizeBytes, info.UpdateSizeBytes));
                    UpdateCompleted?.Invoke(this, new AsyncCompletedEventArgs(error, cancel.IsCancellationRequested, null));
                }, null);
            });
        }

        public void UpdateAsyncCancel() => _updateCancel?.Cancel();

        private static Uri Locate(string location) =>
            Uri.TryCreate(location, UriKind.Absolute, out var uri) ? uri : new Uri(Path.GetFullPath(location));

        private static XDocument Load(Uri uri)
        {
            if (uri.IsFile) return XDocument.Load(uri.LocalPath);
            using var client = new HttpClient();
            return XDocument.Parse(client.GetStringAsync(uri).GetAwaiter().GetResult());
        }
    }
}
