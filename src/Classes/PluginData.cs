using System.Runtime.InteropServices;

namespace Ashita.Classes
{
    /// <summary>
    /// The information a plugin's CreatePluginData export fills in.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct PluginData
    {
        public string Name;
        public string Author;
        public double InterfaceVersion;
        public double PluginVersion;
        public int Priority;
    }
}
