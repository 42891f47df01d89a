using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;

namespace Ashita.Model {
    public partial class DataService : IDataService {
        public void CheckCoreUpdates(Action<List<UpdateFile>, Exception> callback) {
            var bw = new BackgroundWorker();
            bw.DoWork += ((sender, e) => {
                try {
                    var outdatedFiles = new List<UpdateFile>();

                    if (!Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updates"))) {
                        Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updates"));
                    }

                    // Download the latest update.json
                    using var client = new WebClient();
                    client.DownloadFile("http://updates.example/update.json", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updates", "update.json"));
                    m_UpdateJson = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updates", "update.json"));
                    dynamic update = JsonConvert.DeserializeObject(m_UpdateJson);
                    client.DownloadFile(update.projects.ashita.core.ashitav2.json.ToString(), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updates", "core.json"));

                    // Read in our newly downloaded 'core.json' ..
                    dynamic newJson = JsonConvert.DeserializeObject(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updates", "core.json")));
                    var baseDirectory = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory);
                    if (!baseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        baseDirectory += Path.DirectorySeparatorChar;
                    foreach (var file in newJson.files) {
                        if (((string)file.name).ToLower() == ".gitignore") continue;
                        var newFile = new UpdateFile() {
                            FileName = file.name,
                            LocalFile = string.Format("{0}{1}", AppDomain.CurrentDomain.BaseDirectory, file.path),
                            LocalChecksum = "",
                            RemoteFile = string.Format("{0}/{1}", newJson.project_path, file.path),
                            RemoteChecksum = file.hash,
                        };
                        if (!Path.GetFullPath(newFile.LocalFile).StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase))
                            throw new InvalidDataException("Invalid file path in update manifest: " + newFile.FileName);
                        if (File.Exists(newFile.LocalFile)) {
                            using (var stream = new BufferedStream(File.OpenRead(newFile.LocalFile), 1024 * 1024 * 50)) {
                                var hash = MD5.Create().ComputeHash(stream);
                                newFile.LocalChecksum = string.Join("", hash.Select(x => x.ToString("x2")));
                            }
                        }
                        if (string.Equals(newFile.LocalChecksum, newFile.RemoteChecksum)) continue;
                        outdatedFiles.Add(newFile);
                    }
                    callback(outdatedFiles, null);
                } catch (Exception exc) {
                    callback(null, exc);
                }
            });
            bw.RunWorkerAsync();
        }
    }
}
