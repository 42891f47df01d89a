using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace Ashita.Model
{
    public partial class DataService : IDataService
    {
        public void CheckLauncherUpdate(Action<List<UpdateFile>, Exception> callback)
        {
            var worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                try
                {
                    var files = new List<UpdateFile>();

                    if (!Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updates")))
                        Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updates"));

                    using (var client = new WebClient())
                    {
                        client.DownloadFile("http://updates.example/update.json", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updates", "update.json"));

                        m_UpdateJson = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updates", "update.json"));

                        dynamic update = JsonConvert.DeserializeObject(m_UpdateJson);

                        client.DownloadFile(update.projects.ashita.launcher.launcher.json.ToString(), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updates", "launcher.json"));

                        dynamic launcher = JsonConvert.DeserializeObject(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updates", "launcher.json")));

                        foreach (dynamic u in launcher.files)
                        {
                            if (((string)u.name).ToLower() == ".gitignore")
                                continue;

                            UpdateFile file = new UpdateFile();
                            file.FileName = u.name;
                            file.LocalFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updates", Path.GetFileName((string)u.path.Value) ?? "");
                            file.LocalChecksum = "";
                            file.RemoteFile = string.Format("{0}/{1}", launcher.project_path, u.path);
                            file.RemoteChecksum = u.hash;

                            if (File.Exists(string.Format("{0}{1}", AppDomain.CurrentDomain.BaseDirectory, u.path)))
                            {
                                using (var s = new BufferedStream(File.OpenRead(string.Format("{0}{1}", AppDomain.CurrentDomain.BaseDirectory, u.path)), 1024 * 1024 * 50))
                                {
                                    var hash = MD5.Create().ComputeHash(s);
                                    file.LocalChecksum = string.Join("", hash.Select(x => x.ToString("x2")));
                                }
                            }

                            if (!String.Equals(file.LocalChecksum, file.RemoteChecksum))
                            {
                                files.Add(file);
                            }
                        }

                    }
                    callback(files, null);
                }
                catch (Exception ex)
                {
                    callback(null, ex);
                }
            };
            worker.RunWorkerAsync();
        }
    }
}
