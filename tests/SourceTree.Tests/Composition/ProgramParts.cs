using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading.Tasks;
using Sourcetree.Composition.VSMef.Net471;
using SourceTree.Accounts;
using SourceTree.Bookmarks;
using SourceTree.Configuration;
using SourceTree.CustomActions;
using SourceTree.Download;
using SourceTree.Notifications;
using SourceTree.Onboarding;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.Security;
using SourceTree.Tests.Git;
using SourceTree.Web;
using Xunit;

namespace SourceTree.Tests.Composition
{
    /// <summary>
    /// Tests that read or write the user's settings folder (user.config, the composition cache) run alone.
    /// </summary>
    [CollectionDefinition("User config", DisableParallelization = true)]
    public class UserConfigCollection
    {
    }

    /// <summary>
    /// Imports as AppRoot does. Composed by 037 from a folder as the program's: the program assemblies of the test
    /// folder (not the test assembly, whose parts are other tests' doubles) and a part assembly made here holding the
    /// root and stand-ins for those of the desktop program's services that only its WPF folders implement.
    /// </summary>
    public class ProgramRoot
    {
        private static readonly Type[] DesktopServices =
        {
            typeof(INotificationsManager), typeof(IDispatcher), typeof(IInteractionsManager), typeof(IWebManager),
            typeof(IDownloadManager), typeof(IAccountManager), typeof(IRepositoryManager), typeof(IBookmarkManager), typeof(ICustomActionsManager),
            typeof(IOnboardingManager)
        };

        private static readonly Lazy<Type> RootType = new Lazy<Type>(MakeRootAssembly);

        [Import]
        public IConfigurationManager ConfigurationManager { get; private set; }

        [Import(AllowDefault = true)]
        public Sourcetree.Installation.IApplicationUpdater ApplicationUpdater { get; private set; }

        /// <summary>
        /// Exported in the System.Composition style (the two imports above: System.ComponentModel.Composition).
        /// </summary>
        [Import("apitoken")]
        public IRemoteHostAuthenticationManager ApiTokenAuthentication { get; private set; }

        public static string CacheFolder => Path.GetDirectoryName(System.Configuration.ConfigurationManager
            .OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath);

        public static async Task<ProgramRoot> Compose()
        {
            var root = (ProgramRoot)Activator.CreateInstance(RootType.Value);
            Assert.True(await new VSMefCompositionManager().Compose(root));
            return root;
        }

        private static Type MakeRootAssembly()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            var programTypes = new List<Type>();
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                var name = Path.GetFileName(file);
                if (name == "SourceTree.Tests.dll") continue;
                File.Copy(file, Path.Combine(folder, name));
                if (name.Contains("SourceTree") || name.Contains("Sourcetree") || name.Contains("Atlassian"))
                    programTypes.AddRange(Assembly.LoadFrom(file).GetTypes());
            }
            var path = PartAssembly.Save(folder, "SourceTree.Tests.ProgramRoot", module =>
            {
                var root = module.DefineType("ProgramRoot", TypeAttributes.Public, typeof(ProgramRoot));
                root.DefineDefaultConstructor(MethodAttributes.Public);
                var standIns = module.DefineType("DesktopServiceStandIns", TypeAttributes.Public);
                standIns.DefineDefaultConstructor(MethodAttributes.Public);
                foreach (var service in DesktopServices.Where(s => !programTypes.Any(t => !t.IsAbstract && s.IsAssignableFrom(t))))
                {
                    var get = standIns.DefineMethod("get_" + service.Name, MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig, service, Type.EmptyTypes);
                    var il = get.GetILGenerator();
                    il.Emit(OpCodes.Call, typeof(Empty).GetMethod(nameof(Empty.Of)).MakeGenericMethod(service));
                    il.Emit(OpCodes.Ret);
                    var property = standIns.DefineProperty(service.Name, PropertyAttributes.None, service, null);
                    property.SetGetMethod(get);
                    property.SetCustomAttribute(PartAssembly.Attribute<ExportAttribute>());
                }
                return new[] { root, standIns };
            });
            return Assembly.LoadFrom(path).GetType("ProgramRoot");
        }
    }

    internal static class PartAssembly
    {
        public static CustomAttributeBuilder Attribute<T>() where T : Attribute => new CustomAttributeBuilder(typeof(T).GetConstructor(Type.EmptyTypes), Array.Empty<object>());

        /// <summary>
        /// Saves an assembly of the types define adds and returns (each is completed here) to folder and returns its path.
        /// </summary>
        public static string Save(string folder, string name, Func<ModuleBuilder, TypeBuilder[]> define)
        {
            var builder = new PersistedAssemblyBuilder(new AssemblyName(name), typeof(object).Assembly);
            foreach (var type in define(builder.DefineDynamicModule(name)))
                type.CreateType();
            var path = Path.Combine(folder, name + ".dll");
            builder.Save(path);
            return path;
        }
    }
}
