/*
 * Builds plug-in lists for the launcher and hands each one to a callback as either a list or an
 * exception, never both. The installed list comes from scanning the Plugins folder beside the
 * executable. The available list comes from the update JSON already held by the class, and each
 * entry is matched against that same folder. Exceptions thrown while loading are caught and passed
 * to the callback rather than rethrown.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ashita.Model
{
    /// <summary>
    /// A data service class for handling Ashita's plugin data.
    /// </summary>
    public partial class DataService : IDataService
    {
        /// <summary>
        /// Gets a list of installed Ashita plugins.
        /// </summary>
        /// <param name="callback">Callback that will be invoked when data is finished being loaded.</param>
        public void GetInstalledPlugins(Action<List<Plugin>, Exception> callback)
        {
            try
            {
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins");
                if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
                {
                    callback(null, new Exception("Missing plugins folder!"));
                    return;
                }

                // Only top-level files ending in .dll are scanned, and each is kept only if
                // Plugin.IsValid accepts it.
                var list = Directory.EnumerateFiles(path, "*.dll").Select(p => new Plugin(p)).Where(pp => pp.IsValid()).ToList();
                callback(list, null);
            }
            catch (Exception ex)
            {
                callback(null, ex);
            }
        }

        /// <summary>
        /// Gets a list of available plugins for Ashita.
        /// </summary>
        /// <param name="callback">Callback that will be invoked when data is finished being loaded.</param>
        public void GetPluginsList(Action<List<Plugin>, Exception> callback)
        {
            try
            {
                if (string.IsNullOrEmpty(m_UpdateJson))
                {
                    callback(null, new Exception("Missing update data!"));
                    return;
                }

                var plugins = new List<Plugin>();
                // The JSON is read dynamically, so a missing projects, ashita or plugin level
                // fails here or in the loop and is reported through the catch.
                dynamic data = JsonConvert.DeserializeObject(m_UpdateJson);
                var projects = data.projects.ashita.plugin;

                // Each item is a JSON property, and its Value holds the plug-in fields.
                foreach (var plugin in projects)
                {
                    var update = new Plugin(string.Empty);

                    update.Author = plugin.Value.user_name;
                    update.Description = plugin.Value.description;
                    update.Homepage = plugin.Value.homepage;
                    update.Name = plugin.Value.name;
                    update.Time = plugin.Value.time;
                    update.UpdateFile = plugin.Value.json;
                    // The cast makes the name a string before ".dll" is appended, so a name of Foo
                    // gives the path Plugins\Foo.dll under the base directory.
                    update.File = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins", (string)(plugin.Value.name) + ".dll");
                    update.Installed = update.IsValid();

                    plugins.Add(update);
                }
                
                // Sorting by name gives an alphabetical catalogue, whatever order the JSON lists
                // the plug-ins in.
                var result = plugins.OrderBy(p => p.Name).ToList();
                callback(result, null);
            }
            catch (Exception ex)
            {
                callback(null, ex);
            }
        }
    }
}
