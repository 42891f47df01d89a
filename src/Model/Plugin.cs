using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Ashita.Classes;

namespace Ashita.Model
{
    public class Plugin : NotifiableModel
    {
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void CreatePluginData(IntPtr lpPointer);

        /// <summary>
        /// Plugin Constructor
        /// </summary>
        /// <param name="pluginFile">Filename</param>
        public Plugin(string pluginFile)
        {
            File = pluginFile;
        }

        /// <summary>
        /// Checks to see whether the assigned plugin file is valid.
        /// </summary>
        public bool IsValid()
        {
            // Initialize the DLL..
            var handle = IntPtr.Zero;

            try
            {
                // Attempt to open the DLL..
                handle = NativeAPI.LoadLibraryA(File);

                // Ensure the plugin is valid..
                if (handle == IntPtr.Zero)
                {
                    return false;
                }

                // Fetch the main plugin exports..
                var createPluginDataP = NativeAPI.GetProcAddress(handle, "CreatePluginData");
                var createPluginP = NativeAPI.GetProcAddress(handle, "CreatePlugin");
                var getInterfaceVersionP = NativeAPI.GetProcAddress(handle, "GetInterfaceVersion");

                // Ensure the exports are valid..
                if (createPluginP == IntPtr.Zero || createPluginDataP == IntPtr.Zero || getInterfaceVersionP == IntPtr.Zero)
                {
                    return false;
                }

                // Prepare the PluginData structure..
                var lpPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof (PluginData)));

                // Ensure we have a valid allocation..
                if (lpPtr == IntPtr.Zero)
                {
                    return false;
                }

                // Fetch the plugin data information..
                var dlg = Marshal.GetDelegateForFunctionPointer(createPluginDataP, typeof (CreatePluginData)) as CreatePluginData;
                dlg(lpPtr);
                var pluginData = (PluginData)Marshal.PtrToStructure(lpPtr, typeof(PluginData));
                Marshal.FreeHGlobal(lpPtr);
                
                if (string.IsNullOrEmpty(pluginData.Name))
                {
                    return false;
                }

                // Set our values..
                Name = pluginData.Name;
                Author = pluginData.Author;
                InterfaceVersion = pluginData.InterfaceVersion;
                PluginVersion = pluginData.PluginVersion;
                Priority = pluginData.Priority;

                // Fetch our md5 checksum..
                using (var md5 = MD5.Create())
                using (var stream = new BufferedStream(System.IO.File.OpenRead(File), 1024 * 1024 * 50))
                {
                    var hash = md5.ComputeHash(stream);
                    Checksum = string.Join("", hash.Select(x => x.ToString("x2")));
                }

                // Ensure our checksum was set..
                return !string.IsNullOrEmpty(Checksum);
            }
            catch
            {
                return false;
            }
            finally
            {
                // Be sure to always free the library..
                if (handle != IntPtr.Zero)
                    NativeAPI.FreeLibrary(handle);
            }
        }

        #region Properties

        public string File
        {
            get { return Get<string>("File"); }
            set { Set("File", value); }
        }

        public string Name
        {
            get { return Get<string>("Name"); }
            set { Set("Name", value); }
        }

        public string Author
        {
            get { return Get<string>("Author"); }
            set { Set("Author", value); }
        }

        public double InterfaceVersion
        {
            get { return Get<double>("InterfaceVersion"); }
            set { Set("InterfaceVersion", value); }
        }

        public double PluginVersion
        {
            get { return Get<double>("PluginVersion"); }
            set { Set("PluginVersion", value); }
        }

        public int Priority
        {
            get { return Get<int>("Priority"); }
            set { Set("Priority", value); }
        }

        public string Checksum
        {
            get { return Get<string>("Checksum"); }
            set { Set("Checksum", value); }
        }

        public string Description
        {
            get { return Get<string>("Description"); }
            set { Set("Description", value); }
        }

        public string Homepage
        {
            get { return Get<string>("Homepage"); }
            set { Set("Homepage", value); }
        }

        public string UpdateFile
        {
            get { return Get<string>("UpdateFile"); }
            set { Set("UpdateFile", value); }
        }

        public long Time
        {
            get { return Get<long>("Time"); }
            set { Set("Time", value); }
        }

        public bool Installed
        {
            get { return Get<bool>("Installed"); }
            set { Set("Installed", value); }
        }
        #endregion
    }
}
