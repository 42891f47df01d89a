using System;
using System.Collections.Generic;

namespace Ashita.Model
{
    /// <summary>
    /// Represents a definition for a data service that checks for files that need to be updated.
    /// </summary>
    public interface IDataService
    {
        void CheckLauncherUpdate(Action<List<UpdateFile>, Exception> callback);
        void CheckCoreUpdates(Action<List<UpdateFile>, Exception> callback);
        void GetPluginsList(Action<List<Plugin>, Exception> callback);
        void GetInstalledPlugins(Action<List<Plugin>, Exception> callback);
        void GetPluginFiles(Plugin plugin, Action<List<UpdateFile>, Exception> callback);
        void GetAddonsList(Action<List<Addon>, Exception> callback);
        void GetAddonFiles(Addon addon, Action<List<UpdateFile>, Exception> callback);
        void GetConfigurations(Action<List<Configuration>, Exception> callback);
    }
}
