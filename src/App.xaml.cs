/*
 * At startup the app picks one of three paths. If the executable sits in a folder named "updates",
 * it ends other ashita processes, copies itself over the parent folder's Ashita.exe, relaunches
 * that copy and exits. Otherwise, any --config= arguments are loaded and injected, and the app
 * exits without showing the launcher. With no configurations it hooks an embedded-assembly
 * resolver, creates missing folders, unpacks missing default files and continues to the main
 * window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Ashita
{
    public partial class App
    {
        public App()
        {
            var directory = new DirectoryInfo(Assembly.GetExecutingAssembly().Location).Parent;
            if (directory != null && directory.Parent != null && directory.Name.ToLower() == "updates")
            {
                try
                {
                    // Every process whose name contains "ashita" is killed, except this one, so
                    // that it cannot hold the target file open. Any failure here is ignored and
                    // the copy is still attempted.
                    var processes = Process.GetProcesses().Where(p => p.ProcessName.ToLower().Contains("ashita") && p.Id != Process.GetCurrentProcess().Id);
                    foreach (var process in processes) process.Kill();
                }
                catch
                { }

                try
                {
                    // The file is deleted first because File.Copy without overwrite throws when
                    // the target already exists. If either step fails, an error is shown and
                    // startup stops.
                    File.Delete(Path.Combine(directory.Parent.FullName, "Ashita.exe"));
                    File.Copy(Assembly.GetExecutingAssembly().Location, Path.Combine(directory.Parent.FullName, "Ashita.exe"));
                }
                catch
                {
                    MessageBox.Show("Failed to update Ashita.exe. Could not delete original launcher or could not move updated version!", "Error!", MessageBoxButton.OK, MessageBoxImage.Hand);
                    Current.Shutdown();
                    return;
                }

                // Environment.CommandLine holds the executable path as well as the original
                // arguments, and all of it is passed on.
                var psi = new ProcessStartInfo
                {
                    FileName = Path.Combine(directory.Parent.FullName, "Ashita.exe"),
                    Arguments = Environment.CommandLine,
                    WorkingDirectory = directory.Parent.FullName,
                    UseShellExecute = false,
                    ErrorDialog = true
                };

                Process.Start(psi);
                Current.Shutdown();
            }
            else
            {
                var configs = new List<Model.Configuration>();
                foreach (var arg in Environment.GetCommandLineArgs())
                {
                    // The flag is matched as a whole word, ignoring case. It is added once for
                    // each time it appears.
                    if (String.Compare(arg, "--noupdate", StringComparison.InvariantCultureIgnoreCase) == 0) CommandArguments.Add("noupdate");
                    if (arg.ToLower().Contains("--config="))
                    {
                        // The part after '=' is used as the path, so --config=Retail.xml loads
                        // Retail.xml. A null result from a failed load is skipped.
                        var config = Model.Configuration.LoadConfiguration(arg.Split('=')[1]);
                        if (config != null) configs.Add(config);
                    }
                }

                // Each configuration is injected in argument order, then the app shuts down.
                if (configs.Count > 0)
                {
                    foreach (var config in configs)
                        Classes.AshitaInjection.Inject(config);

                    Current.Shutdown();
                }
                else
                {
                    // The resolver is only registered on the interactive path, so bundled
                    // libraries can be loaded from resources.
                    AppDomain.CurrentDomain.AssemblyResolve += CurrentDomainOnAssemblyResolve;

                    // Verify The File System
                    var runningDirectory = AppDomain.CurrentDomain.BaseDirectory;

                    // CreateDirectory also creates missing parent folders such as Config.
                    if (!Directory.Exists(Path.Combine(runningDirectory, "Config", "Boot")))
                        Directory.CreateDirectory(Path.Combine(runningDirectory, "Config", "Boot"));

                    if (!Directory.Exists(Path.Combine(runningDirectory, "Logs")))
                        Directory.CreateDirectory(Path.Combine(runningDirectory, "Logs"));

                    if (!Directory.Exists(Path.Combine(runningDirectory, "Plugins")))
                        Directory.CreateDirectory(Path.Combine(runningDirectory, "Plugins"));

                    if (!Directory.Exists(Path.Combine(runningDirectory, "Scripts", "Addons")))
                        Directory.CreateDirectory(Path.Combine(runningDirectory, "Scripts", "Addons"));

                    // Defaults are unpacked only when absent, so files the user has edited are not
                    // overwritten.
                    if (!File.Exists(Path.Combine(runningDirectory, "Config", "Boot", "Private Server.xml")))
                        ExtractEmbeddedResource(Path.Combine(runningDirectory, "Config", "Boot", "Private Server.xml"), "Private Server.xml");

                    if (!File.Exists(Path.Combine(runningDirectory, "Config", "Boot", "Retail (Fullscreen).xml")))
                        ExtractEmbeddedResource(Path.Combine(runningDirectory, "Config", "Boot", "Retail (Fullscreen).xml"), "Retail (Fullscreen).xml");

                    if (!File.Exists(Path.Combine(runningDirectory, "Config", "Boot", "Retail (Windowed).xml")))
                        ExtractEmbeddedResource(Path.Combine(runningDirectory, "Config", "Boot", "Retail (Windowed).xml"), "Retail (Windowed).xml");

                    if (!File.Exists(Path.Combine(runningDirectory, "Scripts", "Default.txt")))
                        ExtractEmbeddedResource(Path.Combine(runningDirectory, "Scripts", "Default.txt"), "Default.txt");
                }
            }
        }

        #region Member Functions

        /// <summary>
        /// Writes the one manifest resource whose name contains resourceName (ignoring case) to
        /// path, replacing any existing file there. If nothing matches, it returns quietly. If
        /// several resources match, SingleOrDefault throws; that exception, like IO errors, is
        /// swallowed.
        /// </summary>
        private static void ExtractEmbeddedResource(string path, string resourceName)
        {
            try
            {
                var fileToLoad = Assembly.GetExecutingAssembly().GetManifestResourceNames().SingleOrDefault(x => x.ToLower().Contains(resourceName.ToLower()));
                if (fileToLoad == null) return;

                using (var resource = Assembly.GetExecutingAssembly().GetManifestResourceStream(fileToLoad))
                using(var file = new FileStream(path, FileMode.Create))
                    if (resource != null) resource.CopyTo(file);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Loads a missing assembly from a resource named {AppName}.Embedded.{Name}.dll. For
        /// example, for an assembly named Ashita, a request for "Foo, Culture=neutral" looks for
        /// Ashita.Embedded.Foo.dll. Returning null leaves the load to fail normally.
        /// </summary>
        private static Assembly CurrentDomainOnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            var executingAssembly = Assembly.GetExecutingAssembly();

            // Make sure we don't die at a comma
            var strDllName = args.Name.Contains(",") ? args.Name.Substring(0, args.Name.IndexOf(",", StringComparison.InvariantCultureIgnoreCase)) : args.Name.Replace(".dll", "");
            // Requests for satellite ".resources" assemblies are declined.
            if (strDllName.ToLower().EndsWith(".resources")) return null;

            // Get the namespace
            var thisApp = executingAssembly.GetName().Name;
            var strResources = string.Format("{0}.Embedded.{1}.dll", thisApp, new AssemblyName(args.Name).Name);

            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(strResources))
            {
                if (stream == null) return null;

                var bytes = new byte[stream.Length];
                stream.Read(bytes, 0, (int)stream.Length);

                return Assembly.Load(bytes);
            }
        }

        #endregion

        #region Public Static Members

        /// <summary>
        /// A shared list of the flags seen on the command line; the constructor adds "noupdate" to
        /// it.
        /// </summary>
        public static List<string> CommandArguments = new List<string>(); 

        #endregion
    }
}
