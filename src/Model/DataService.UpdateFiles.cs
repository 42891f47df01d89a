using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.ComponentModel;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Net;

namespace Ashita.Model
{
    public partial class DataService : IDataService
    {
        /// <summary>
        /// Updated json string to be downloaded from github.
        /// </summary>
        private string m_UpdateJson = string.Empty;

        /// <summary>
        /// Determines if the given path resolves to a location within the given folder.
        /// </summary>
        /// <param name="baseFolder"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            try
            {
                var root = Path.GetFullPath(baseFolder);
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                    root += Path.DirectorySeparatorChar;
                return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
        
        /// <summary>
        /// Gets a list of files for a plugin to be updated.
        /// </summary>
        /// <param name="plugin"></param>
        /// <param name="callback"></param>
        public void GetPluginFiles(Plugin plugin, Action<List<UpdateFile>, Exception> callback)
        {
            try
            {
                if (string.IsNullOrEmpty(m_UpdateJson))
                {
                    callback(null, new Exception("Missing update data!"));
                    return;
                }

                // Get the file name for the plugin.
                var fileName = Path.GetFileName(plugin.UpdateFile);
                if (fileName == null)
                {
                    callback(null, new Exception("Invalid path for plugin installation."));
                    return;
                }

                var files = new List<UpdateFile>();

                // Create updates directory if it doesn't exist..
                if (!Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updates")))
                    Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updates"));

                // Check if this update file needs to be downloaded..
                if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updates", fileName)))
                {
                    dynamic compareJson = JsonConvert.DeserializeObject(m_UpdateJson);
                    foreach (var compareFile in compareJson.projects.ashita.plugin)
                    {
                        // Get the file..
                        var name = Path.GetFileName((string)compareFile.Value.json);
                        if (name == null || name != fileName)
                            continue;

                        // Get the file time..
                        var fileTime = File.GetLastWriteTime(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updates", fileName));
                        if (fileTime == UnixTimeStampToDateTime((long)compareFile.Value.time))
                        {
                            // The updated times match.. Check if the plugin file is present.
                            // If the plugin file is present, no update is required.. Else we.. Re-download the plugin.
                            if (File.Exists(plugin.File))
                            {
                                callback(new List<UpdateFile>(), null);
                                return;
                            }
                        }
                    }
                }

                // Download the update filelist..
                using var downloader = new WebClient();
                downloader.DownloadFile(plugin.UpdateFile, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updates", fileName));
                dynamic json = JsonConvert.DeserializeObject(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updates", fileName)));

                // Start looking up the needed files for the full update..
                foreach (var file in json.files)
                {
                    // Make sure valid files are gathered only..
                    if (((string)file.name).ToLower() == ".gitignore")
                        continue;
                    if (!((string)file.path).ToLower().StartsWith("/release/"))
                        continue;

                    // Get the file information..
                    var f = new UpdateFile
                    {
                        FileName = file.name,
                        LocalFile = AppDomain.CurrentDomain.BaseDirectory + ((string)file.path).Remove(0, 8),
                        LocalChecksum = "",
                        RemoteFile = string.Format("{0}/{1}", json.project_path, file.path),
                        RemoteChecksum = file.hash
                    };

                    // Only files within the install folder are gathered..
                    if (!IsInsideFolder(AppDomain.CurrentDomain.BaseDirectory, f.LocalFile))
                        continue;

                    // Compute the local file checksum..
                    if (File.Exists(f.LocalFile))
                    {
                        using (var stream = new BufferedStream(File.OpenRead(f.LocalFile), 1024 * 1024 * 50))
                        {
                            var md5 = MD5.Create();
                            var checksum = md5.ComputeHash(stream);
                            f.LocalChecksum = string.Join("", checksum.Select(x => x.ToString("x2")));
                        }
                    }

                    // Check for file update..
                    if (string.Equals(f.LocalChecksum, f.RemoteChecksum))
                        continue;

                    // Add the file..
                    files.Add(f);
                }

                // Set cache file time..
                File.SetLastWriteTime(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updates", fileName), UnixTimeStampToDateTime(plugin.Time));
                callback(files, null);
            }
            catch (Exception ex)
            {
                callback(null, ex);
            }
        }

        /// <summary>
        /// Gets a list of files that need updated for the Ashita System.
        /// </summary>
        /// <param name="callback"></param>
        public void GetUpdateFiles(Action<List<UpdateFile>, Exception> callback)
        {
            try
            {
                var bw = new BackgroundWorker();
                bw.DoWork += delegate
                {
                    // Load the file list..
                    dynamic json = JsonConvert.DeserializeObject(m_UpdateJson);

                    // Get a list of all files needing updated..
                    var updateFiles = new List<UpdateFile>();
                    foreach (dynamic f in json.files)
                    {
                        // Make sure valid files are gathered only..
                        if (((string)f.name).ToLower() == ".gitignore")
                            continue;
                        if (!((string)f.path).ToLower().StartsWith("/system/") && !((string)f.path).ToLower().StartsWith("/init"))
                            continue;

                        var uf = new UpdateFile
                            {
                                FileName = f.name,
                                LocalFile = AppDomain.CurrentDomain.BaseDirectory + ((string)f.path).Remove(0, 1),
                                LocalChecksum = "",
                                RemoteFile = string.Format("{0}/{1}", json.path, (string)f.path),
                                RemoteChecksum = f.hash
                            };

                        // Only files within the install folder are gathered..
                        if (!IsInsideFolder(AppDomain.CurrentDomain.BaseDirectory, uf.LocalFile))
                            continue;

                        // Compute the local file checksum..
                        if (File.Exists(uf.LocalFile))
                        {
                            using (var stream = new BufferedStream(File.OpenRead(uf.LocalFile), 1024 * 1024 * 50))
                            {
                                var md5 = new MD5CryptoServiceProvider();
                                var checksum = md5.ComputeHash(stream);
                                uf.LocalChecksum = string.Join("", checksum.Select(x => x.ToString("x2")));
                            }

                            // Check for a pending replacement if this file is a .exe or .dll file..
                            if (uf.LocalFile.EndsWith(".exe") || uf.LocalFile.EndsWith(".dll"))
                            {
                                var path = uf.LocalFile;
                                foreach (var s in f.alt_path.ToObject<string[]>())
                                {
                                    path = path.Replace((string)s.Split(';')[1], (string)s.Split(';')[0]);
                                }
                                path = string.Format("{0}.new", path);

                                if (File.Exists(path) &&
                                    IsInsideFolder(AppDomain.CurrentDomain.BaseDirectory, path) &&
                                    IsInsideFolder(AppDomain.CurrentDomain.BaseDirectory, path.Replace(".new", "")))
                                {
                                    var split = ((string)json.alt_download[(string)f.path]).Replace('/', '\\').Split(new string[] { "\\Ashita\\" }, StringSplitOptions.RemoveEmptyEntries)[1];
                                    using (var stream = new BufferedStream(File.OpenRead(path), 1024 * 1024 * 50))
                                    {
                                        var md5 = new MD5CryptoServiceProvider();
                                        var checksum = md5.ComputeHash(stream);
                                        if (string.Equals(string.Join("", checksum.Select(x => x.ToString("x2"))), uf.RemoteChecksum))
                                        {
                                            stream.Close();
                                            File.Delete(path.Replace(".new", ""));
                                            File.Move(path, path.Replace(".new", ""));
                                            uf.LocalChecksum = uf.RemoteChecksum;
                                            uf.Updated = true;
                                        }
                                    }
                                }
                            }
                        }

                        // Check for file update..
                        if (string.Equals(uf.LocalChecksum, uf.RemoteChecksum))
                            continue;

                        // Add the file..
                        updateFiles.Add(uf);
                    }

                    // Callback execution..
                    callback(updateFiles, null);
                };
                bw.RunWorkerCompleted += (sender, e) => { if (e.Error != null) callback(null, e.Error); };
                bw.RunWorkerAsync();
            }
            catch (Exception exception)
            {
                callback(null, exception);
            }
        }

        /// <summary>
        /// Gets a list of files that need updated for the Ashita Launcher.
        /// </summary>
        /// <param name="callback"></param>
        public void GetLauncherUpdate(Action<List<UpdateFile>, Exception> callback)
        {
            try
            {
                var bw = new BackgroundWorker();
                bw.DoWork += delegate
                {
                    // Load the file list..
                    dynamic json = JsonConvert.DeserializeObject(m_UpdateJson);

                    // Build a list of update files..
                    var updateFiles = new List<UpdateFile>();
                    foreach (var f in json.launcher)
                    {
                        // Make sure valid files are gathered only..
                        if (((string)f.name).ToLower() == ".gitignore")
                            continue;

                        var uf = new UpdateFile
                        {
                            FileName = f.name,
                            LocalFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../Deploy/") + (string)f.path,
                            LocalChecksum = "",
                            RemoteFile = string.Format("{0}/{1}", json.path, (string)f.path),
                            RemoteChecksum = f.hash
                        };

                        // Only files within the deploy folder are gathered..
                        if (!IsInsideFolder(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../Deploy/"), uf.LocalFile))
                            continue;

                        // Compute the local file checksum..
                        if (File.Exists(uf.LocalFile))
                        {
                            using (var stream = new BufferedStream(File.OpenRead(uf.LocalFile), 1024 * 1024 * 50))
                            {
                                var md5 = new MD5CryptoServiceProvider();
                                var checksum = md5.ComputeHash(stream);
                                uf.LocalChecksum = string.Join("", checksum.Select(x => x.ToString("x2")));
                            }
                        }

                        // Check for file update..
                        if (string.Equals(uf.LocalChecksum, uf.RemoteChecksum))
                            continue;
                        
                        // Add the file..
                        updateFiles.Add(uf);
                    }

                    // Callback execution..
                    callback(updateFiles, null);
                };
                bw.RunWorkerCompleted += (sender, e) => { if (e.Error != null) callback(null, e.Error); };
                bw.RunWorkerAsync();
            }
            catch (Exception exception)
            {
                callback(null, exception);
            }
        }
    }
}
