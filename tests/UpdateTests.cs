/*
 * Exercises the update-server jobs against an in-process server whose Files map serves a string
 * body for each request path. Callback-style checks are turned into blocking calls by Await, and
 * the JSON the jobs read is written by ServeUpdateList and Manifest. Most tests run a core check
 * first on a fresh DataService, and then call the catalogue or file methods on that same instance,
 * which read the update list the check fetched. Local files are written under Base before the
 * checks run, so the results show which files count as outdated, where each file lands, and which
 * paths are rejected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ashita.Model;
using Newtonsoft.Json;
using Xunit;

namespace Launcher.Tests
{
    /// <summary>
    /// The jobs that talk to the update server: the update checks, downloads and catalogues.
    /// </summary>
    public class UpdateTests : TestFolders
    {
        private const string Host = "http://updates.example";

        /// <summary>
        /// Runs a callback-style check and blocks until it answers, failing the test after 30
        /// seconds of silence. An error passed to the callback faults the task, so Task.Result
        /// throws it wrapped in an AggregateException, which is why the failure tests expect that
        /// type and read InnerException.
        /// </summary>
        private static List<UpdateFile> Await(Action<Action<List<UpdateFile>, Exception>> check)
        {
            var done = new TaskCompletionSource<List<UpdateFile>>();
            check((files, e) => { if (e != null) done.SetException(e); else done.SetResult(files); });
            Assert.True(((IAsyncResult)done.Task).AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(30)), "the check did not answer");
            return done.Task.Result;
        }

        /// <summary>
        /// Serves the top-level update list, pointing the core and launcher entries at their own
        /// JSON URLs, and serves the core manifest itself. When plugin or addon is omitted, its
        /// catalogue is an empty object rather than missing.
        /// </summary>
        private static void ServeUpdateList(UpdateServer server, object core, object plugin = null, object addon = null)
        {
            server.Files["/update.json"] = JsonConvert.SerializeObject(new
            {
                projects = new
                {
                    ashita = new
                    {
                        core = new { ashitav2 = new { json = Host + "/core.json" } },
                        launcher = new { launcher = new { json = Host + "/launcher.json" } },
                        plugin = plugin ?? new { },
                        addon = addon ?? new { }
                    }
                }
            });
            server.Files["/core.json"] = JsonConvert.SerializeObject(core);
        }

        private static object Manifest(params object[] files)
        {
            // RemoteFile is project_path joined to each file's path, so a path starting with "/"
            // gives a double slash, as the assertions below expect.
            return new { project_path = Host + "/files", files };
        }

        [Fact]
        public void CoreCheckListsOnlyOutdatedFiles()
        {
            using (var server = new UpdateServer())
            {
                Write("core/current.dll", "same");
                Write("core/stale.dll", "old");
                // Four cases: current.dll matches its hash and stays out, stale.dll differs,
                // missing.dll has no local copy, and .gitignore, with an empty hash, is expected
                // to be skipped.
                ServeUpdateList(server, Manifest(
                    new { name = "current.dll", path = "/core/current.dll", hash = Md5("same") },
                    new { name = "stale.dll", path = "/core/stale.dll", hash = Md5("new") },
                    new { name = "missing.dll", path = "/core/missing.dll", hash = Md5("x") },
                    new { name = ".gitignore", path = "/.gitignore", hash = "" }));

                var files = Await(new DataService().CheckCoreUpdates);

                // Sorted before comparing, so the test does not depend on the order the check
                // returns.
                Assert.Equal(new[] { "missing.dll", "stale.dll" }, files.Select(f => f.FileName).OrderBy(n => n));
                var stale = files.Single(f => f.FileName == "stale.dll");
                // Both sides go through GetFullPath because the local path may mix separators.
                Assert.Equal(Path.GetFullPath(Path.Combine(Base, "core", "stale.dll")), Path.GetFullPath(stale.LocalFile));
                Assert.Equal(Host + "/files//core/stale.dll", stale.RemoteFile);
            }
        }

        [Fact]
        public void CoreCheckRejectsPathOutsideItsFolder()
        {
            using (var server = new UpdateServer())
            {
                // The "/../" segment would put the file above the core folder.
                ServeUpdateList(server, Manifest(new { name = "evil.dll", path = "/../evil.dll", hash = "x" }));

                // InvalidDataException is what the check raises through its callback, and
                // Task.Result wraps it.
                var error = Assert.Throws<AggregateException>(() => Await(new DataService().CheckCoreUpdates));
                Assert.IsType<InvalidDataException>(error.InnerException);
            }
        }

        [Fact]
        public void LauncherCheckListsChangedFilesIntoUpdates()
        {
            using (var server = new UpdateServer())
            {
                ServeUpdateList(server, Manifest());
                server.Files["/launcher.json"] = JsonConvert.SerializeObject(Manifest(
                    new { name = "Launcher.exe", path = "/Launcher.exe", hash = Md5("new") }));

                var service = new DataService();
                var files = Await(service.CheckLauncherUpdate);

                var file = Assert.Single(files);
                // Launcher files are staged under updates rather than written over the running
                // launcher, and this path is compared as an exact string.
                Assert.Equal(Path.Combine(Base, "updates", "Launcher.exe"), file.LocalFile);
                Assert.Equal(Host + "/files//Launcher.exe", file.RemoteFile);
                // The update list it fetched is the one the catalogues read.
                Exception error = new Exception("no answer");
                service.GetAddonsList((list, e) => error = e);
                Assert.Null(error);
            }
        }

        [Fact]
        public void SystemFileListAppliesPendingReplacement()
        {
            // This list's paths rely on the base folder ending with a separator, as the program's does.
            var domain = AppDomain.CreateDomain("program", null, new AppDomainSetup { ApplicationBase = Base + Path.DirectorySeparatorChar });
            try { domain.DoCallBack(ApplyPendingReplacement); }
            finally { AppDomain.Unload(domain); }
        }

        private static void ApplyPendingReplacement()
        {
            using (var server = new UpdateServer())
            {
                // This list carries its own path, files and alt_download at top level. The
                // "system;system" alt_path and the alt_download entry cover core.dll in the system
                // folder.
                server.Files["/update.json"] = JsonConvert.SerializeObject(new
                {
                    projects = new { ashita = new { core = new { ashitav2 = new { json = Host + "/core.json" } } } },
                    path = Host + "/files",
                    files = new[] { new { name = "core.dll", path = "/system/core.dll", hash = Md5("new"), alt_path = new[] { "system;system" } } },
                    alt_download = new Dictionary<string, string> { { "/system/core.dll", Host + "/Ashita/system/core.dll" } }
                });
                server.Files["/core.json"] = JsonConvert.SerializeObject(Manifest());
                // A core.dll.new next to core.dll is the pending replacement the file list is
                // expected to apply.
                var local = Write("system/core.dll", "old");
                Write("system/core.dll.new", "new");
                var service = new DataService();
                Await(service.CheckCoreUpdates);

                // After the replacement, the local file holds the new contents whose hash is
                // listed, so nothing is left to update and the .new file is gone.
                Assert.Empty(Await(service.GetUpdateFiles));
                Assert.Equal("new", File.ReadAllText(local));
                Assert.False(File.Exists(local + ".new"));
                // An error inside the worker reaches the callback: this list has no launcher entry.
                Assert.Throws<AggregateException>(() => Await(service.GetLauncherUpdate));
            }
        }

        [Fact]
        public void DownloadTaskWritesTheFileAndItsProgress()
        {
            using (var server = new UpdateServer())
            {
                // 3000 ASCII characters give 3000 bytes, so the expected Progress is 3000 / 1024 ≈
                // 2.93, a count in kilobytes.
                var content = new string('a', 3000);
                server.Files["/files/big.dat"] = content;
                var file = new UpdateFile { FileName = "big.dat", LocalFile = Path.Combine(Base, "updates", "big.dat"), RemoteFile = Host + "/files/big.dat" };

                // DoTask runs the download on this thread, so the file and its progress are final
                // when it returns.
                var task = new DownloadTask(null, file);
                task.DoTask();

                Assert.Equal(content, File.ReadAllText(file.LocalFile));
                Assert.Equal(3000 / 1024f, task.Progress);
                // A finished download leaves Progress equal to ProgressTotal.
                Assert.Equal(task.ProgressTotal, task.Progress);
            }
        }

        [Fact]
        public void PluginCatalogueAndFiles()
        {
            using (var server = new UpdateServer())
            {
                ServeUpdateList(server, Manifest(), plugin: new
                {
                    b = new { name = "Zeta", user_name = "someone", description = "z", homepage = "http://home", time = 1500000000L, json = Host + "/plugins/zeta.json" },
                    a = new { name = "Alpha", user_name = "other", description = "a", homepage = "http://home", time = 1500000000L, json = Host + "/plugins/alpha.json" }
                });
                // README.md is at the repository root and is expected to be filtered out; only the
                // release/plugins file maps to Base/plugins.
                server.Files["/plugins/alpha.json"] = JsonConvert.SerializeObject(Manifest(
                    new { name = "Alpha.dll", path = "/release/plugins/Alpha.dll", hash = Md5("x") },
                    new { name = "README.md", path = "/README.md", hash = Md5("y") }));
                var service = new DataService();
                Await(service.CheckCoreUpdates);

                List<Plugin> plugins = null;
                // The list is read straight after the call, so the catalogue must answer on this
                // thread.
                service.GetPluginsList((list, e) => plugins = list);
                Assert.Equal(new[] { "Alpha", "Zeta" }, plugins.Select(p => p.Name));
                Assert.False(plugins[0].Installed);

                var files = Await(callback => service.GetPluginFiles(plugins[0], callback));
                var file = Assert.Single(files);
                Assert.Equal(Path.GetFullPath(Path.Combine(Base, "plugins", "Alpha.dll")), Path.GetFullPath(file.LocalFile));
                // The fetched plugin manifest is saved under updates, stamped with the catalogue
                // time converted from Unix seconds.
                Assert.Equal(DataService.UnixTimeStampToDateTime(1500000000L), File.GetLastWriteTime(Path.Combine(Base, "updates", "alpha.json")));
            }
        }

        [Fact]
        public void AddonCatalogueAndFiles()
        {
            using (var server = new UpdateServer())
            {
                ServeUpdateList(server, Manifest(), addon: new
                {
                    b = new { name = "timers", user_name = "someone", description = "t", time = 1500000000L, json = Host + "/addons/timers.json" },
                    a = new { name = "clock", user_name = "other", description = "c", time = 1500000000L, json = Host + "/addons/clock.json" }
                });
                server.Files["/addons/clock.json"] = JsonConvert.SerializeObject(new
                {
                    repository = new { name = "clock" },
                    project_path = Host + "/files",
                    files = new[] { new { name = "clock.lua", path = "/clock.lua", hash = Md5("x") } }
                });
                // An existing Scripts/addons folder named after an add-on is what marks it
                // installed.
                Directory.CreateDirectory(Path.Combine(Base, "Scripts", "addons", "timers"));
                var service = new DataService();
                Await(service.CheckCoreUpdates);

                List<Addon> addons = null;
                service.GetAddonsList((list, e) => addons = list);
                Assert.Equal(new[] { "clock", "timers" }, addons.Select(a => a.Name));
                Assert.Equal(new[] { false, true }, addons.Select(a => a.Installed));

                var file = Assert.Single(Await(callback => service.GetAddonFiles(addons[0], callback)));
                // The add-on folder comes from the manifest's repository name, and the file path
                // is appended with "/" rather than Path.Combine.
                Assert.Equal(Path.Combine(Base, "Scripts", "addons", "clock") + "/clock.lua", file.LocalFile);

                // Once the manifest is stamped and the add-on folder exists, nothing is fetched.
                Directory.CreateDirectory(Path.Combine(Base, "Scripts", "addons", "clock"));
                // With the manifest gone from the server, an empty result shows the call relied on
                // the saved manifest and existing folder instead of fetching.
                server.Files.Remove("/addons/clock.json");
                Assert.Empty(Await(callback => service.GetAddonFiles(addons[0], callback)));
            }
        }

        [Fact]
        public void AddonFilesRejectRepositoryOutsideAddons()
        {
            using (var server = new UpdateServer())
            {
                ServeUpdateList(server, Manifest(), addon: new
                {
                    a = new { name = "evil", user_name = "x", description = "x", time = 1L, json = Host + "/addons/evil.json" }
                });
                server.Files["/addons/evil.json"] = JsonConvert.SerializeObject(new
                {
                    repository = new { name = "../.." },
                    project_path = Host + "/files",
                    files = new[] { new { name = "a.lua", path = "/a.lua", hash = "x" } }
                });
                var service = new DataService();
                Await(service.CheckCoreUpdates);
                List<Addon> addons = null;
                service.GetAddonsList((list, e) => addons = list);

                var error = Assert.Throws<AggregateException>(() => Await(callback => service.GetAddonFiles(addons[0], callback)));
                Assert.Equal("Invalid repository name in addon manifest.", error.InnerException.Message);
            }
        }
    }
}
