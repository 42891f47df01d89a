using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Ashita.Classes;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace Ashita.Model
{
    public partial class DataService : IDataService
    {
        /// <summary>
        /// Converts a Unix time in seconds to a local DateTime.
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(long seconds)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds).ToLocalTime();
        }

        /// <summary>
        /// Gets the list of available addons, from the loaded update data.
        /// </summary>
        /// <param name="callback">Callback that will be invoked when data is finished being loaded.</param>
        public void GetAddonsList(Action<List<Addon>, Exception> callback)
        {
            try
            {
                if (string.IsNullOrEmpty(m_UpdateJson))
                {
                    callback(null, new Exception("Missing update data!"));
                    return;
                }

                var addons = new List<Addon>();
                dynamic data = JsonConvert.DeserializeObject(m_UpdateJson);
                foreach (var addon in data.projects.ashita.addon)
                {
                    var update = new Addon();

                    update.Author = addon.Value.user_name;
                    update.Description = addon.Value.description;
                    update.Name = addon.Value.name;
                    update.Time = addon.Value.time;
                    update.UpdateFile = addon.Value.json;
                    update.Installed = Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scripts", "addons", update.Name));

                    addons.Add(update);
                }

                callback(addons.OrderBy(a => a.Name).ToList(), null);
            }
            catch (Exception ex)
            {
                callback(null, ex);
            }
        }

        /// <summary>
        /// Gets the boot configurations kept in Config/Boot.
        /// </summary>
        /// <param name="callback">Callback that will be invoked when data is finished being loaded.</param>
        public void GetConfigurations(Action<List<Configuration>, Exception> callback)
        {
            try
            {
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "Boot");
                if (!Directory.Exists(path))
                {
                    callback(null, new Exception("Missing configurations folder!"));
                    return;
                }

                var list = Directory.EnumerateFiles(path, "*.xml").Select(Configuration.LoadConfiguration).Where(c => c != null).OrderBy(c => c.Name).ToList();
                callback(list, null);
            }
            catch (Exception ex)
            {
                callback(null, ex);
            }
        }
    }
}
