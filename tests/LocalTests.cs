/*
 * Checks DataService, Configuration and AshitaInjection against real files written under the test
 * output folder. The checks cover the installed plugin scan, listing, loading and saving of boot
 * configurations, the embedded default configurations, injection refusal, and the error messages
 * handed to callbacks. Each test writes its inputs through Write, and TestFolders deletes those
 * folders afterwards. Assertions run right after each service call, so the tests expect every
 * callback to have run before the call returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ashita.Classes;
using Ashita.Model;
using Xunit;

namespace Launcher.Tests
{
    /// <summary>
    /// The jobs that work on local files: installed plugins, boot configurations and injection.
    /// </summary>
    public class LocalTests : TestFolders
    {
        /// <summary>
        /// Boot file template. Its {0} receives the boot file path through string.Format. The other
        /// values are fixed, so a test can check -x, Default.txt, English, windowed and 640 by 480.
        /// </summary>
        private const string Config = @"<?xml version=""1.0"" encoding=""utf-8""?>
<Configuration><BootFile>{0}</BootFile><BootCommand>-x</BootCommand><Script>Default.txt</Script><Language>English</Language><Windowed>true</Windowed><Width>640</Width><Height>480</Height></Configuration>";

        [Fact]
        public void InstalledPluginsLeaveOutWhatIsNoPlugin()
        {
            // The file has a .dll name but text content. It must be left out of the list without
            // producing an error.
            Write("Plugins/NotAPlugin.dll", "not a library");
            List<Plugin> plugins = null;
            Exception error = null;

            new DataService().GetInstalledPlugins((list, e) => { plugins = list; error = e; });

            Assert.Null(error);
            Assert.Empty(plugins);
        }

        [Fact]
        public void ConfigurationsAreListedLoadedAndSaved()
        {
            // Zeta is written before Alpha, and Broken has a root other than Configuration. The
            // expected list is Alpha then Zeta, so the listing must sort by name and drop files
            // that fail to load.
            Write("Config/Boot/Zeta.xml", string.Format(Config, "game.exe"));
            Write("Config/Boot/Alpha.xml", string.Format(Config, "other.exe"));
            Write("Config/Boot/Broken.xml", "<NotAConfiguration />");
            List<Configuration> configs = null;

            new DataService().GetConfigurations((list, e) => configs = list);

            Assert.Equal(new[] { "Alpha", "Zeta" }, configs.Select(c => c.Name));
            // Index 1 is Zeta, the configuration whose boot file is game.exe.
            var config = configs[1];
            Assert.Equal("game.exe", config.BootFile);
            Assert.Equal(Languages.English, config.Language);
            Assert.True(config.Windowed);
            Assert.Equal(640, config.Width);

            config.Width = 1024;
            config.Language = Languages.Japanese;
            config.Save();

            // The reload comes from the file Save wrote. It shows that the edited Width and
            // Language persist and that the untouched BootCommand survives the round trip.
            var again = Configuration.LoadConfiguration(config.File);
            Assert.Equal(1024, again.Width);
            Assert.Equal(Languages.Japanese, again.Language);
            Assert.Equal("-x", again.BootCommand);
        }

        [Fact]
        public void EachEmbeddedBootConfigurationLoads()
        {
            var assembly = typeof(DataService).Assembly;
            // Only Config is created, not Config/Boot, so the resources are copied directly into
            // Config.
            Directory.CreateDirectory(Path.Combine(Base, "Config"));
            foreach (var name in new[] { "Private Server", "Retail (Fullscreen)", "Retail (Windowed)" })
            {
                // The resource name is the assembly name, then .Resources., then the file name. A
                // missing name makes GetManifestResourceStream return null, and the test then
                // fails at CopyTo.
                using (var resource = assembly.GetManifestResourceStream(assembly.GetName().Name + ".Resources." + name + ".xml"))
                using (var file = new FileStream(Path.Combine(Base, "Config", name + ".xml"), FileMode.Create))
                    resource.CopyTo(file);

                var config = Configuration.LoadConfiguration(Path.Combine(Base, "Config", name + ".xml"));
                Assert.Equal("Default.txt", config.Script);
                // Of the three embedded configurations, only Retail (Windowed) is expected to be
                // windowed.
                Assert.Equal(name == "Retail (Windowed)", config.Windowed);
            }
            Assert.NotNull(assembly.GetManifestResourceStream(assembly.GetName().Name + ".Resources.Default.txt"));
        }

        [Fact]
        public void InjectRefusesMissingBootFile()
        {
            // The boot file points to a path that does not exist, while Ashita.dll is written
            // beside it. The refusal must therefore come from the missing boot file.
            var config = Configuration.LoadConfiguration(Write("Config/Boot/Game.xml", string.Format(Config, Path.Combine(Base, "missing.exe"))));

            var core = Write("Ashita.dll", "core");
            try
            {
                Assert.False(AshitaInjection.Inject(config));
                // A null configuration is refused as well.
                Assert.False(AshitaInjection.Inject(null));
                // Refused before anything is prepared for the game.
                Assert.Null(Environment.GetEnvironmentVariable("BOOT_CONFIGURATION"));
            }
            finally
            {
                // Ashita.dll sits directly in the base folder, which TestFolders does not clear,
                // so it is deleted here.
                File.Delete(core);
            }
        }

        [Fact]
        public void ErrorPathsReportThroughTheCallback()
        {
            var service = new DataService();
            var errors = new List<string>();
            // Records the message when no list comes back, and "no error" otherwise. The expected
            // array thus checks both the call order and that every call failed.
            Action<object, Exception> collect = (list, e) => errors.Add(list == null ? e.Message : "no error");

            // Missing folders.
            service.GetInstalledPlugins((list, e) => collect(list, e));
            // No folders are written in this test, so both the plugins and configurations folders
            // are missing.
            service.GetConfigurations((list, e) => collect(list, e));
            // No update data loaded.
            service.GetPluginsList((list, e) => collect(list, e));
            service.GetAddonsList((list, e) => collect(list, e));
            // A fresh DataService has no update data loaded. Both list lookups and both file
            // lookups therefore report the same message, even for an empty plugin or addon.
            service.GetPluginFiles(new Plugin(""), (list, e) => collect(list, e));
            service.GetAddonFiles(new Addon(), (list, e) => collect(list, e));

            Assert.Equal(new[] { "Missing plugins folder!", "Missing configurations folder!", "Missing update data!", "Missing update data!", "Missing update data!", "Missing update data!" }, errors);
            // A configuration file that is missing.
            Assert.Null(Configuration.LoadConfiguration(Path.Combine(Base, "Config", "Boot", "Missing.xml")));
        }
    }
}
