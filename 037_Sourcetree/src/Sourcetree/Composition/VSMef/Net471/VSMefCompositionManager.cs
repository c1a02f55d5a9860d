/*
 * Composes MEF parts into a host object, reusing a cached composition when the part assemblies are
 * unchanged. Compose gathers the host assembly and matching DLLs beside it and builds a text
 * fingerprint of their names and write times. It then compares that fingerprint with the one
 * stored on disk. On a mismatch or a missing cache file it discovers parts, validates the
 * composition and saves both the composition and the fingerprint; otherwise it loads the saved
 * composition. Either way the export provider's composition service fills the host's imports. The
 * three path fields are set at the start of each Compose call and read by the other methods.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using ExportProvider = Microsoft.VisualStudio.Composition.ExportProvider;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio.Composition;
using SourceTree.Logging;
using SourceTree.Utils;

namespace Sourcetree.Composition.VSMef.Net471
{
    public class VSMefCompositionManager : SourceTree.Composition.ICompositionManager
    {
        /// <summary>
        /// Assembly names, without extension, that are left out of composition when the app runs as
        /// a packaged desktop app.
        /// </summary>
        private readonly HashSet<string> _appxMEFExcludeList = new HashSet<string>
        {
            "Sourcetree.Installer.Squirrel",
            "Sourcetree.Installer.Squirrel.UI"
        };
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(VSMefCompositionManager));
        private string _cachePath = "";
        private string _compositionCachePath = "";
        private string _assembliesCachePath = "";

        public async Task<bool> Compose(object parentInstance)
        {
            // The cache files sit in the folder of the per-user configuration file.
            var path = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
            _cachePath = Path.GetDirectoryName(path);
            _compositionCachePath = Path.Combine(_cachePath, "Composition.cache");
            _assembliesCachePath = Path.Combine(_cachePath, "Assemblies.cache");
            try
            {
                var assemblies = GetAssemblies(parentInstance);

                var assemblyHash = "";
                // See if we can use a cached version of the composition
                bool haveAssembliesChanged = HaveAnyAssembliesChanged(assemblies, out assemblyHash);
                ExportProvider exportProvider;
                // The composition is also rebuilt when either cache file is missing, because the
                // composition and the fingerprint are only used together.
                if (haveAssembliesChanged || !FileHelper.FileExists(_compositionCachePath) || !FileHelper.FileExists(_assembliesCachePath))
                {
                    // Parts are found with both the newer attribute model and the V1 attribute
                    // model, so either kind of export attribute is picked up; non-public types are
                    // not discovered.
                    PartDiscovery discovery = PartDiscovery.Combine(
                        new AttributedPartDiscovery(Resolver.DefaultInstance,
                            isNonPublicSupported: false),
                        new AttributedPartDiscoveryV1(Resolver.DefaultInstance));

                    DiscoveredParts discoveredParts =
                        await discovery.CreatePartsAsync(assemblies);

                    // Errors in discovery or configuration throw here, before anything is written
                    // to the cache, and reach the outer catch.
                    discoveredParts.ThrowOnErrors();

                    // WithCompositionService adds the ICompositionService export that is requested
                    // after the provider is built.
                    var catalog = ComposableCatalog.Create(Resolver.DefaultInstance)
                        .AddParts(discoveredParts).WithCompositionService();

                    var config = CompositionConfiguration.Create(catalog);
                    config.ThrowOnErrors();

                    await SaveCompositionCache(config, assemblyHash);
                    
                    var epf = config.CreateExportProviderFactory();
                    exportProvider = epf.CreateExportProvider();
                }
                else
                {
                    try
                    {
                        using (FileStream cacheStream = File.OpenRead(_compositionCachePath))
                        {
                            var providerFactory = await new CachedComposition().LoadExportProviderFactoryAsync(cacheStream, Resolver.DefaultInstance);
                            exportProvider = providerFactory.CreateExportProvider();
                        }
                    }
                    catch
                    {
                        // A composition cache that can't be loaded is removed and discovery runs
                        // again.
                        File.Delete(_compositionCachePath);
                        // The retry finds the composition cache missing and takes the rebuild
                        // branch, so it does not come back here; a failed delete goes to the outer
                        // catch instead.
                        return await Compose(parentInstance);
                    }
                }

                var service = exportProvider.GetExportedValue<ICompositionService>();
                // SatisfyImportsOnce sets the host's imports without registering it for
                // recomposition.
                service.SatisfyImportsOnce(parentInstance);
            }
            catch (Exception e)
            {
                // Failures return false instead of throwing; the helper writes out recognized
                // ones, and anything else is logged here.
                if (!CompositionExceptionHelper.HandleException(e))
                {
                    Console.WriteLine(e.Message);
                    Logger.LogError(e, "Unable to load MEF components");
                }
                return false;
            }

            return true;
        }

        private async Task SaveCompositionCache(CompositionConfiguration config, string assemblyHash)
        {
            if (!Directory.Exists(_cachePath))
            {
                Directory.CreateDirectory(_cachePath);
            }
            // FileMode.Create overwrites an older cache. The composition is written before the
            // fingerprint, so if the fingerprint write fails, the next run finds that file missing
            // and rebuilds.
            using (FileStream cacheStream = File.Open(_compositionCachePath, FileMode.Create))
            {
                var runtimeComposition = RuntimeComposition.CreateRuntimeComposition(config);
                await new CachedComposition().SaveAsync(runtimeComposition, cacheStream);
            }
            // Save the write times of the assemblies so we can quickly check if our cached composition is in sync.
            // There's no good IO exception message - totally deadpan "Access Denied!!!"
            try
            {
                File.WriteAllText(_assembliesCachePath, assemblyHash);
            }
            catch (IOException)
            {
            }
        }

        private List<Assembly> GetAssemblies(object parentInstance)
        {
            // The host object's own assembly is always first in the list.
            var thisAssembly = parentInstance.GetType().Assembly;
            var assemblyPath = thisAssembly.Location;
            List<Assembly> assemblies = new List<Assembly> { thisAssembly };

            string dirname = assemblyPath;
            // The part folder is the folder that holds the host assembly. The path is cut at the
            // last directory separator.
            dirname = dirname.Substring(0, dirname.LastIndexOf(Path.DirectorySeparatorChar));

            DesktopBridge.Helpers helpers = new DesktopBridge.Helpers();
            // Only DLLs directly in that folder are scanned, not subfolders.
            foreach (string file in Directory.EnumerateFiles(dirname, "*.dll", SearchOption.TopDirectoryOnly))
            {
                if (helpers.IsRunningAsUwp() && _appxMEFExcludeList.Contains(Path.GetFileNameWithoutExtension(file)))
                    continue;
                string filename = Path.GetFileName(file);
                // On .NET the host is itself a .dll in this folder; it is already in the list.
                if (file == assemblyPath)
                    continue;
                // A DLL is kept only when its file name contains one of the listed fragments;
                // Contains is case-sensitive, so the first fragment is checked in two spellings.
                if (!(filename.Contains("Sourcetree") || filename.Contains("SourceTree")) && !filename.Contains("Atlassian"))
                    continue;

                Logger.LogDebug("Compose add assembly " + file);
                assemblies.Add(Assembly.LoadFrom(file));
            }
            return assemblies;
        }
        /// <summary>
        /// The fingerprint has one line per assembly: its simple name and its UTC last write time
        /// in invariant-culture form. Lines are ordered by full name, so the order of the input
        /// list does not change the text, while any added, removed or rewritten assembly does.
        /// </summary>
        private bool HaveAnyAssembliesChanged(IEnumerable<Assembly> assemblies, out string newHash)
        {
            StringBuilder sb = new StringBuilder();
            foreach (Assembly assembly in assemblies.OrderBy(x => x.FullName)) {
                sb.AppendLine(assembly.GetName().Name + " " + File.GetLastWriteTimeUtc(assembly.Location).ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            newHash = sb.ToString();
            // Without a stored fingerprint the assemblies count as changed.
            if (!FileHelper.FileExists(_assembliesCachePath))
            {
                return true;
            }
            try{
                // A stored fingerprint that can't be read counts as unchanged; Compose still
                // requires both cache files to exist before it reuses the cache.
                return !File.ReadAllText(_assembliesCachePath).Equals(newHash);
            }
            catch (IOException)
            {
                // There's no good IO exception message - totally deadpan "Access Denied!!!"
                return false;
            }
        }
    }
}
