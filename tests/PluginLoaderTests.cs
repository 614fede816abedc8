/*
 * Exercises PluginLoader against a real Plugins folder under the test base directory. Each test
 * first rebuilds that folder through SetUpPlugins, which can copy this assembly in as
 * TestPlugins.dll so that the provider types declared here become the plugins the loader finds. A
 * loader is created only after setup, because the tests read the folder as it stands when they
 * call it.
 */
using System;
using System.IO;
using System.Linq;
using FieldCommon;
using Xunit;

namespace PluginManager.Tests
{
    public class AlphaProvider : IFieldProvider
    {
        public string Id() { return "alpha"; }
    }

    /// <summary>
    /// Abstract, so the listing test expects its subclass BetaProvider among the results but not
    /// this type.
    /// </summary>
    public abstract class ProviderBase : IFieldProvider
    {
        public abstract string Id();
    }

    public class BetaProvider : ProviderBase
    {
        public override string Id() { return "beta"; }
    }

    public interface ITestPlugin { }

    /// <summary>
    /// The only ITestPlugin here, and it has only an int constructor; GetPluginList_Errors expects
    /// listing that interface to yield nothing but set LastError.
    /// </summary>
    public class NoDefaultConstructorPlugin : ITestPlugin
    {
        public NoDefaultConstructorPlugin(int value) { }
    }

    /// <summary>
    /// Calls PluginLoader as a caller does, with the Plugins folder beside PluginManager.dll;
    /// this test assembly, copied there, is the plugin DLL.
    /// </summary>
    public class PluginLoaderTests
    {
        static readonly string BaseDir = AppDomain.CurrentDomain.BaseDirectory;
        static readonly string Plugins = Path.Combine(BaseDir, "Plugins");

        static void SetUpPlugins(bool create, bool withTests)
        {
            // Deleting recursively first means each test starts with no leftover DLLs or, when
            // create is false, with no folder at all.
            if (Directory.Exists(Plugins)) Directory.Delete(Plugins, true);
            if (create) Directory.CreateDirectory(Plugins);
            if (withTests) CopyTestsIntoPlugins();
        }

        static void CopyTestsIntoPlugins()
        {
            // File.Copy throws if the target already exists, so this must follow a SetUpPlugins
            // that cleared the folder.
            File.Copy(Path.Combine(BaseDir, "PluginManager.Tests.dll"), Path.Combine(Plugins, "TestPlugins.dll"));
        }

        [Fact]
        public void LoadProviderPlugin_ReturnsProviderWithMatchingIdOrNull()
        {
            SetUpPlugins(true, true);
            PluginLoader loader = new PluginLoader();
            Assert.IsType<AlphaProvider>(loader.LoadProviderPlugin("alpha"));
            Assert.Null(loader.LoadProviderPlugin("nope"));
        }

        [Fact]
        public void LoadProviderPlugin_ScansAgainWhileNoneFound()
        {
            SetUpPlugins(true, false);
            PluginLoader loader = new PluginLoader();
            // The folder exists but is empty here; the later call succeeding shows the loader
            // scans again instead of keeping this empty result.
            Assert.Null(loader.LoadProviderPlugin("beta"));
            CopyTestsIntoPlugins();
            Assert.IsType<BetaProvider>(loader.LoadProviderPlugin("beta"));
        }

        [Fact]
        public void GetPluginList_ReturnsEachConcreteImplementationAndSkipsNonAssemblies()
        {
            SetUpPlugins(true, true);
            // A text file with a .dll name; the loader is expected to skip it without recording
            // anything in LastError.
            File.WriteAllText(Path.Combine(Plugins, "native.dll"), "not an assembly");
            PluginLoader loader = new PluginLoader();
            var ids = loader.GetPluginList<IFieldProvider>(typeof(IFieldProvider)).Select(p => p.Id()).OrderBy(id => id);
            Assert.Equal(new[] { "alpha", "beta" }, ids);
            Assert.Equal("", loader.LastError);
        }

        [Fact]
        public void GetPluginList_Errors()
        {
            SetUpPlugins(false, false);
            // With no Plugins folder, the exception is expected to escape GetPluginList rather
            // than land in LastError.
            Assert.Throws<DirectoryNotFoundException>(() => new PluginLoader().GetPluginList<IFieldProvider>(typeof(IFieldProvider)));

            SetUpPlugins(true, true);
            PluginLoader loader = new PluginLoader();
            Assert.Empty(loader.GetPluginList<ITestPlugin>(typeof(ITestPlugin)));
            Assert.NotEqual("", loader.LastError);
        }
    }
}
