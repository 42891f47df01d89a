using Ashita.ViewModel;
using System;

namespace Ashita.Model
{
    /// <summary>
    /// Represents a definition for a data service that checks for files that need to be updated.
    /// </summary>
    public interface IDataService
    {
        void CheckLauncherUpdate(Action<System.Collections.Generic.List<UpdateFile>, Exception> callback);
        void CheckCoreUpdates(Action<System.Collections.Generic.List<UpdateFile>, Exception> callback);
        void GetPluginsList(Action<System.Collections.Generic.List<Plugin>, Exception> callback);
        void GetInstalledPlugins(Action<System.Collections.Generic.List<Plugin>, Exception> callback);
        void GetPluginFiles(Plugin plugin, Action<System.Collections.Generic.List<UpdateFile>, Exception> callback);
        void GetAddonsList(Action<System.Collections.Generic.List<Addon>, Exception> callback);
        void GetAddonFiles(Addon addon, Action<System.Collections.Generic.List<UpdateFile>, Exception> callback);
        void GetConfigurations(Action<System.Collections.Generic.List<Configuration>, Exception> callback);
    }
}
