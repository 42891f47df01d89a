using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;

// The data service works in the test output folder: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Launcher.Tests
{
    /// <summary>
    /// Removes, after each test, the folders that the data service writes under the base folder.
    /// </summary>
    public abstract class TestFolders : IDisposable
    {
        protected static readonly string Base = AppDomain.CurrentDomain.BaseDirectory;

        protected static string Write(string relativePath, string content)
        {
            var path = Path.Combine(Base, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        protected static string Md5(string content)
        {
            using (var md5 = MD5.Create())
                return string.Join("", md5.ComputeHash(Encoding.UTF8.GetBytes(content)).Select(x => x.ToString("x2")));
        }

        public void Dispose()
        {
            foreach (var folder in new[] { "updates", "Plugins", "Config", "Scripts", "core", "system" })
                if (Directory.Exists(Path.Combine(Base, folder)))
                    Directory.Delete(Path.Combine(Base, folder), true);
        }
    }
}
