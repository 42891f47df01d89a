using System.IO;
using System.Xml.Serialization;
using Ashita.Classes;

namespace Ashita.Model
{
    /// <summary>
    /// A boot configuration, kept as an XML file in Config/Boot.
    /// </summary>
    public class Configuration : NotifiableModel
    {
        /// <summary>
        /// Loads the configuration in the given file, or returns null when the file is missing or
        /// holds no configuration.
        /// </summary>
        public static Configuration LoadConfiguration(string path)
        {
            try
            {
                if (!System.IO.File.Exists(path))
                    return null;

                using (var stream = System.IO.File.OpenRead(path))
                {
                    var config = (Configuration)new XmlSerializer(typeof(Configuration)).Deserialize(stream);
                    config.File = Path.GetFullPath(path);
                    return config;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Writes the configuration back to the file it was loaded from.
        /// </summary>
        public void Save()
        {
            using (var stream = new FileStream(File, FileMode.Create))
                new XmlSerializer(typeof(Configuration)).Serialize(stream, this);
        }

        #region Properties

        [XmlIgnore]
        public string File
        {
            get { return Get<string>("File"); }
            set { Set("File", value); }
        }

        [XmlIgnore]
        public string Name
        {
            get { return Path.GetFileNameWithoutExtension(File); }
        }

        public string BootFile
        {
            get { return Get<string>("BootFile"); }
            set { Set("BootFile", value); }
        }

        public string BootCommand
        {
            get { return Get<string>("BootCommand"); }
            set { Set("BootCommand", value); }
        }

        public string Script
        {
            get { return Get<string>("Script"); }
            set { Set("Script", value); }
        }

        public Languages Language
        {
            get { return Get<Languages>("Language"); }
            set { Set("Language", value); }
        }

        public bool Windowed
        {
            get { return Get<bool>("Windowed"); }
            set { Set("Windowed", value); }
        }

        public int Width
        {
            get { return Get<int>("Width"); }
            set { Set("Width", value); }
        }

        public int Height
        {
            get { return Get<int>("Height"); }
            set { Set("Height", value); }
        }
        #endregion
    }
}
