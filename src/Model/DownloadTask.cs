using System;
using System.IO;
using System.Net;
using System.Threading;

namespace Ashita.Model
{
    public class DownloadTask : BaseTask
    {
        public DownloadTask(object thread, UpdateFile file)
            : base(thread)
        {
            Download = file;
        }

        public override void DoTask()
        {
            try
            {
                // Ensure our file is valid..
                if (Download == null || string.IsNullOrEmpty(Download.RemoteFile))
                    return;

                // Delete the target file if it exists and isn't the main executable..
                if (Download.FileName.ToLower() != "ashita.exe")
                {
                    if (File.Exists(Download.LocalFile))
                        File.Delete(Download.LocalFile);
                }
            }
            catch
            {
                return;
            }
            
            // Set up the web request..
            var request = (HttpWebRequest)WebRequest.Create(Download.RemoteFile);
            request.AllowAutoRedirect = true;
            request.ReadWriteTimeout = 30000;
            request.Referer = "AshitaLauncher";
            request.Timeout = 5000;
            request.UserAgent = "AshitaLauncher/Agent";
            WebResponse source;
            
            // Fetch a web response..
            try
            {
                source = request.GetResponse();
            }
            catch (WebException e)
            {
                source = e.Response;
            }

            // Check the response codes..
            HttpWebResponse response = source as HttpWebResponse;

            if (response == null || response.StatusCode != HttpStatusCode.OK)
            {
                source?.Close();
                return;
            }

            // Download the file..
            var stream = response.GetResponseStream();

            if (stream == null)
                return;

            using (stream)
            {
                // Set our progress indicators..
                Progress = 0;
                ProgressTotal = response.ContentLength / 1024f;

                // Ensure the directory exists..
                var directory = Path.GetDirectoryName(Download.LocalFile);
                if (directory != null && !Directory.Exists(directory))
                    Directory.CreateDirectory(directory);
                
                // Prepare the file for writing..
                using (var writer = File.Open(Download.LocalFile, FileMode.Create))
                {
                    var buffer = new byte[1024];
                    var bytesRead = 0;
                    var total = 0;

                    while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        writer.Write(buffer, 0, bytesRead);
                        total += bytesRead;
                        Progress = total / 1024f;
                    }
                }
            }
        }


        public UpdateFile Download
        {
            get { return Get<UpdateFile>("Download"); }
            set { Set("Download", value); }
        }
    }
}
