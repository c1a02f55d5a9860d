/*
 * Tests composition of the whole program. Composing writes a cache file, a later composition
 * reuses it unchanged, and a damaged cache is replaced. The second test emits an assembly at run
 * time whose exported part imports an interface nothing exports, then checks that composition
 * fails and names both types on the console.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading.Tasks;
using Sourcetree.Composition.VSMef.Net471;
using Xunit;

namespace SourceTree.Tests.Composition
{
    [Collection("User config")]
    public class CompositionTests
    {
        [Fact]
        public async Task ProgramAssembliesCompose_CacheIsWrittenThenReused()
        {
            var cache = Path.Combine(ProgramRoot.CacheFolder, "Composition.cache");
            // Deleted so that the first composition has to write it.
            File.Delete(cache);

            var first = await ProgramRoot.Compose();
            Assert.NotNull(first.ConfigurationManager);
            Assert.NotNull(first.ApplicationUpdater);
            Assert.NotNull(first.ApiTokenAuthentication);
            Assert.True(File.Exists(cache));
            var written = File.GetLastWriteTimeUtc(cache);

            var second = await ProgramRoot.Compose();
            Assert.NotNull(second.ApplicationUpdater);
            // An unchanged write time shows the second composition read the cache instead of
            // writing it again.
            Assert.Equal(written, File.GetLastWriteTimeUtc(cache));

            // With the contents made invalid, composition still succeeds and the cache is
            // rewritten.
            File.WriteAllText(cache, "broken");
            Assert.NotNull((await ProgramRoot.Compose()).ApplicationUpdater);
            Assert.NotEqual("broken", File.ReadAllText(cache));
        }
    
        [Fact]
        public async Task PartWhoseImportHasNoExport_FailsCompositionWithTheReason()
        {
            // Emits three public types: the interface, an exported part whose importing
            // constructor takes that interface, and an empty Root with a default constructor.
            var path = PartAssembly.Save(Directory.CreateTempSubdirectory().FullName, "SourceTree.Tests.BrokenPart", module =>
            {
                var missing = module.DefineType("IMissingService", TypeAttributes.Public | TypeAttributes.Interface | TypeAttributes.Abstract);
                var part = module.DefineType("BrokenPart", TypeAttributes.Public);
                part.SetCustomAttribute(PartAssembly.Attribute<ExportAttribute>());
                var ctor = part.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, new Type[] { missing });
                ctor.SetCustomAttribute(PartAssembly.Attribute<ImportingConstructorAttribute>());
                var il = ctor.GetILGenerator();
                // The constructor only calls object's constructor and ignores its argument.
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Call, typeof(object).GetConstructor(Type.EmptyTypes));
                il.Emit(OpCodes.Ret);
                var root = module.DefineType("Root", TypeAttributes.Public);
                root.DefineDefaultConstructor(MethodAttributes.Public);
                return new[] { missing, part, root };
            });

            var output = new StringWriter();
            var console = Console.Out;
            // The failure reason is written to the console, so output is captured here and
            // restored in the finally block.
            Console.SetOut(output);
            try
            {
                // A Root instance from the loaded assembly is passed to Compose, which returns
                // false because the part's import has no export.
                Assert.False(await new VSMefCompositionManager().Compose(Activator.CreateInstance(Assembly.LoadFrom(path).GetType("Root"))));
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("BrokenPart", output.ToString());
            Assert.Contains("IMissingService", output.ToString());
        }
    }
}
