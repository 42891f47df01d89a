/*
 * Decides which files of an add-on must be fetched. First it consults the update list text already
 * loaded into m_UpdateJson. If the cached manifest in the updates folder carries the list's
 * timestamp and the add-on folder exists, nothing is needed. Otherwise it downloads the manifest
 * and checks that the repository name and every file path stay inside Scripts/addons. It then
 * compares each installed file's MD5 with the manifest hash. Results and errors go back through
 * the callback rather than a return value.
 */
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;

namespace Ashita.Model
{
    public partial class DataService : IDataService
    {
        /// <summary>
        /// The callback receives either a list and null, where an empty list means the add-on is
        /// current, or null and the error.
        /// </summary>
        public void GetAddonFiles(Addon addon, Action<List<UpdateFile>, Exception> callback)
        {
            try
            {
                if (string.IsNullOrEmpty(m_UpdateJson))
                {
                    callback(null, new Exception("Missing update data!"));
                    return;
                }

                // Grab the installation file name..
                string installationFile = Path.GetFileName(addon.UpdateFile);
                if (installationFile == null)
                {
                    callback(null, new Exception("Invalid path for addon installation."));
                    return;
                }

                // Cache updated files..
                var cachedUpdates = new List<UpdateFile>();

                // Create the updates folder if it doesnt exist..
                if (!Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updates")))
                    Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updates"));

                // Grab quick time stamp check if file already exists..
                if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updates", installationFile)))
                {
                    dynamic addonUpdate = Newtonsoft.Json.JsonConvert.DeserializeObject(m_UpdateJson);
                    // Entries are matched only by the file name at the end of their json URL, not
                    // by the full URL.
                    foreach (var file in addonUpdate.projects.ashita.addon)
                    {
                        string name = Path.GetFileName((string)file.Value.json);
                        if (name != null && name == installationFile)
                        {
                            var lastWriteTime = File.GetLastWriteTime(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updates", installationFile));
                            // Exact equality with the list's Unix time can hold because the
                            // successful path at the end stamps the cached manifest with
                            // addon.Time. If the add-on folder was deleted, the manifest is
                            // fetched again even when current.
                            if (lastWriteTime == UnixTimeStampToDateTime((long)file.Value.time) && Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scripts", "addons", addon.Name)))
                            {
                                callback(new List<UpdateFile>(), null);
                                return;
                            }
                        }
                    }
                }

                // Download addon file..
                using var client = new WebClient();
                client.DownloadFile(addon.UpdateFile, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updates", installationFile));

                // Parse the downloaded addon manifest..
                dynamic json = Newtonsoft.Json.JsonConvert.DeserializeObject(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updates", installationFile)));

                // Resolve the addon folder and ensure it lies within the addons folder..
                string addonsRoot = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scripts", "addons"));
                // Path.GetFullPath collapses segments such as "..", so a name like "../x" resolves
                // outside addonsRoot and is rejected below.
                string repositoryRoot = Path.GetFullPath(Path.Combine(addonsRoot, (string)json.repository.name));
                if (!IsPathInside(repositoryRoot, addonsRoot))
                {
                    callback(null, new Exception("Invalid repository name in addon manifest."));
                    return;
                }

                foreach (var file in json.files)
                {
                    // Ignore certain repository-specific files..
                    if (((string)file.name).ToLower() == ".gitignore")
                        continue;

                    // Store the current file entry..
                    var addonFile = new UpdateFile();
                    addonFile.FileName = file.name;
                    // This uses plain concatenation rather than Path.Combine, so file.path is
                    // appended exactly as written. The joined path is normalised only for the
                    // containment check below; LocalFile keeps the raw form.
                    addonFile.LocalFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scripts", "addons", (string)json.repository.name) + file.path;
                    addonFile.LocalChecksum = "";
                    // The remote location is project_path, a slash, then the manifest path.
                    addonFile.RemoteFile = String.Format("{0}/{1}", json.project_path, file.path);
                    addonFile.RemoteChecksum = file.hash;

                    // Ensure the local file lies within the addon folder..
                    if (!IsPathInside(Path.GetFullPath(addonFile.LocalFile), repositoryRoot))
                    {
                        callback(null, new Exception("Invalid file path in addon manifest."));
                        return;
                    }

                    if (File.Exists(addonFile.LocalFile))
                    {
                        using (var md5 = MD5.Create())
                        {
                            // The file is read through a buffer of 50 * 1024 * 1024 bytes, which
                            // is 50 MB.
                            using (var stream = new BufferedStream(File.OpenRead(addonFile.LocalFile), 50 * 1024 * 1024))
                            {
                                var checksum = md5.ComputeHash(stream);
                                // Two lowercase hex digits per byte give a 32-character string.
                                // The String.Equals test below is ordinal and case-sensitive, so a
                                // manifest hash counts as a match only when written in the same
                                // lowercase form.
                                addonFile.LocalChecksum = String.Join("", checksum.Select(x => x.ToString("x2")));
                            }
                        }
                    }

                    // Skip if our checksum matches already..
                    if (String.Equals(addonFile.LocalChecksum, addonFile.RemoteChecksum))
                        continue;

                    // Cache the update..
                    cachedUpdates.Add(addonFile);
                }

                // Set manifest file date wrt to the installer..
                File.SetLastWriteTime(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updates", installationFile), UnixTimeStampToDateTime(addon.Time));
                // The timestamp written just above is what lets a later call take the early exit.
                // Error returns skip it, so the next call downloads the manifest again.
                callback(cachedUpdates, null);
            }
            catch (Exception ex)
            {
                // Download, JSON and file errors all end here and are reported as null plus the
                // exception.
                callback(null, ex);
            }
        }

        /// <summary>
        /// One separator is appended to the trimmed root before the prefix test,
        /// case-insensitively. For example, root "…\addons" becomes "…\addons\", which rejects a
        /// sibling "…\addonsOld\f". It also rejects the root itself, such as a repository name that
        /// resolves back to addonsRoot.
        /// </summary>
        private static bool IsPathInside(string fullPath, string root)
        {
            string rootWithSeparator = root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(rootWithSeparator, StringComparison.OrdinalIgnoreCase);
        }
    }
}
