/*
 * Tests the plug-in loader and factory composition against the classes declared here. Each test
 * copies this test assembly's own DLL into a fresh temporary folder as Plugins.dll, so these types
 * become the plug-ins found there. Each plug-in group uses its own interface or factory type, so a
 * test picks out just the types it means. FirstPlugin counts its constructions in a static field,
 * which a test reads before and after composing.
 */
using System;
using System.IO;
using System.Reflection;
using BytewiseSetting;
using PluginUtil;
using Xunit;

namespace PluginUtil.Tests
{
    // Plug-ins of the tests: classes of this assembly, loaded from a copy of its DLL.
    public interface ITestPlugin { }
    /// <summary>
    /// Being abstract, AbstractPlugin is expected to be skipped, leaving ConcretePlugin as the
    /// single ITestPlugin found.
    /// </summary>
    public abstract class AbstractPlugin : ITestPlugin { }
    public class ConcretePlugin : AbstractPlugin { }

    public interface IFailingPlugin { }
    /// <summary>
    /// Its constructor always throws, and it also implements the Func&lt;string, string&gt; factory
    /// plug-in, so composing that type is expected to fall back to the default.
    /// </summary>
    public class FailingPlugin : IFailingPlugin, IGeo360FactoryPlugin<Func<string, string>>
    {
        public FailingPlugin() { throw new InvalidOperationException("broken plug-in"); }
        public Func<string, string> GetFactory(Func<string, string> fac, BytewiseSettingsTemplateImp settings) { return fac; }
        public int GetOrder() { return Util.DEFAULT; }
    }

    public delegate string Composed(string text);

    /// <summary>
    /// Together with FirstPlugin, this order makes the expected result show FIRST innermost and
    /// LAST outermost.
    /// </summary>
    public class LastPlugin : IGeo360FactoryPlugin<Composed>
    {
        public Composed GetFactory(Composed fac, BytewiseSettingsTemplateImp settings) { return s => "L(" + fac(s) + ")"; }
        public int GetOrder() { return Util.LAST; }
    }

    public class FirstPlugin : IGeo360FactoryPlugin<Composed>
    {
        /// <summary>
        /// Static, so it counts across all tests; the compose test compares before and after
        /// instead of expecting an absolute count.
        /// </summary>
        public static int Built;
        public FirstPlugin() { Built++; }
        public Composed GetFactory(Composed fac, BytewiseSettingsTemplateImp settings)
        {
            string tag = Util.GetSettingOrDefault(settings, "tag", "F");
            return s => tag + "(" + fac(s) + ")";
        }
        public int GetOrder() { return Util.FIRST; }
    }

    public delegate string Listed();

    public abstract class Creator : IGeo360FactoryPluginCreator<Listed>
    {
        /// <summary>
        /// GetType() yields the concrete subclass, so CreatorA with tag "x" gives "CreatorAx".
        /// </summary>
        public Listed CreatePlugin(BytewiseSettingsTemplateImp settings) { return () => GetType().Name + Util.GetSettingOrDefault(settings, "tag"); }
    }
    public class CreatorA : Creator { }
    public class CreatorB : Creator { }

    public class PluginTests
    {
        // A fresh folder, holding a copy of this assembly's DLL when withPlugins is set.
        private static string Folder(bool withPlugins)
        {
            // A random name keeps the folders of separate tests apart; they are not deleted
            // afterwards.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            // The copy's name is what the loader test expects as Item2.
            if(withPlugins){ File.Copy(typeof(PluginTests).Assembly.Location, Path.Combine(dir, "Plugins.dll")); }
            return dir;
        }

        private static BytewiseSettingsTemplateImp Settings(string tag)
        {
            var settings = new BytewiseSettingsTemplateImp();
            settings.SetString("tag", tag);
            return settings;
        }

        [Fact]
        public void LoadPlugins_finds_concrete_types_with_file_name_and_constructor()
        {
            var plugin = Assert.Single(GenericPluginLoader.LoadPlugins<ITestPlugin>(Folder(true)));
            Assert.Equal(typeof(ConcretePlugin), plugin.Item1);
            Assert.Equal("Plugins.dll", plugin.Item2);
            Assert.IsType<ConcretePlugin>(plugin.Item3());
            // Item3 is expected to build a new instance on every call.
            Assert.NotSame(plugin.Item3(), plugin.Item3());
        }

        [Fact]
        public void LoadPlugins_skips_a_dll_that_is_not_an_assembly()
        {
            string dir = Folder(false);
            File.WriteAllText(Path.Combine(dir, "junk.dll"), "not an assembly");
            Assert.Empty(GenericPluginLoader.LoadPlugins<ITestPlugin>(dir));
        }

        [Fact]
        public void LoadPlugins_creates_a_missing_folder_and_finds_nothing()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Assert.Empty(GenericPluginLoader.LoadPlugins<ITestPlugin>(dir));
            Assert.True(Directory.Exists(dir));
        }

        [Fact]
        public void LoadPlugins_constructor_throws_when_the_plugin_constructor_throws()
        {
            var plugin = Assert.Single(GenericPluginLoader.LoadPlugins<IFailingPlugin>(Folder(true)));
            // The constructor's exception arrives wrapped in TargetInvocationException, with the
            // original as InnerException.
            var ex = Assert.Throws<TargetInvocationException>(() => plugin.Item3());
            Assert.IsType<InvalidOperationException>(ex.InnerException);
            // The rethrow keeps the trace of the construction itself.
            Assert.Contains("CreateInstance", ex.StackTrace);
        }

        [Fact]
        public void ComposeFactory_wraps_the_default_lowest_order_innermost_building_each_plugin_once()
        {
            int built = FirstPlugin.Built;
            // Trace with tag T: FirstPlugin wraps s => s into "T(text)", then LastPlugin wraps
            // that into "L(T(text))".
            Composed fac = Geo360LoadFactoryPlugin.ComposeFactory<Composed>(s => s, Settings("T"), Folder(true));
            Assert.Equal("L(T(text))", fac("text"));
            Assert.Equal(built + 1, FirstPlugin.Built);
        }

        [Fact]
        public void ComposeFactory_returns_the_default_without_plugins_or_when_one_fails()
        {
            Composed fac = s => s;
            Assert.Same(fac, Geo360LoadFactoryPlugin.ComposeFactory(fac, Settings("T"), Folder(false)));
            Func<string, string> fallback = s => s;
            // FailingPlugin's constructor throws for this factory type, so the very same fallback
            // delegate is expected back.
            Assert.Same(fallback, Geo360LoadFactoryPlugin.ComposeFactory(fallback, Settings("T"), Folder(true)));
        }

        [Fact]
        public void FactoryList_makes_one_factory_per_creator_in_the_sorters_order()
        {
            // The sorter negates the ordinal name comparison, giving descending order, so CreatorB
            // comes before CreatorA.
            Listed[] facs = Geo360LoadFactoryPlugin.FactoryList<Listed>(Settings("x"), Folder(true), (a, b) => -string.CompareOrdinal(a.Item1.Name, b.Item1.Name));
            Assert.Equal(new[] { "CreatorBx", "CreatorAx" }, Array.ConvertAll(facs, f => f()));
        }

        [Fact]
        public void FactoryList_is_null_without_creators()
        {
            // The sorter is null here; with no creators the result is expected to be null, not an
            // empty array.
            Assert.Null(Geo360LoadFactoryPlugin.FactoryList<Listed>(Settings("x"), Folder(false), null));
        }

        [Fact]
        public void GetSettingOrDefault_reads_a_stored_value_or_the_default()
        {
            var settings = Settings("stored");
            Assert.Equal("stored", Util.GetSettingOrDefault(settings, "tag", "default"));
            Assert.Equal("default", Util.GetSettingOrDefault(settings, "missing", "default"));
        }
    }
}
