/*
 * Runs the launcher's start: unless --noupdate was given, it updates the launcher itself (and
 * restarts it from the updates folder) or else the core files, then loads the plugin and addon
 * lists. It also runs every download, one file after another, on a worker thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using Ashita.Model;

namespace Ashita.ViewModel
{
    public class MainWindowViewModel : ViewModelBase
    {
        private readonly IDataService m_DataService;

        public MainWindowViewModel(IDataService dataService)
        {
            this.m_DataService = dataService;
            this.Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            if (App.CommandArguments.Contains("noupdate"))
            {
                this.LoadLists();
                return;
            }

            this.IsUpdating = true;
            this.m_DataService.CheckLauncherUpdate((files, e) =>
            {
                if (e != null)
                {
                    ShowError(e);
                    this.LoadLists();
                }
                else if (files.Count > 0)
                    this.StartDownload(files, this.RestartUpdated);
                else
                    this.CheckCore();
            });
        }

        /// <summary>
        /// Downloads the core files that the update list names, then loads the lists.
        /// </summary>
        private void CheckCore()
        {
            this.m_DataService.CheckCoreUpdates((files, e) =>
            {
                if (e != null)
                {
                    ShowError(e);
                    this.LoadLists();
                }
                else
                    this.StartDownload(files, this.LoadLists);
            });
        }

        /// <summary>
        /// Starts the downloaded launcher from the updates folder, which copies itself over this
        /// one, and shuts this one down.
        /// </summary>
        private void RestartUpdated()
        {
            Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updates", Path.GetFileName(Assembly.GetExecutingAssembly().Location)));
            Application.Current.Dispatcher.Invoke(() => Application.Current.Shutdown());
        }

        private void LoadLists()
        {
            this.m_DataService.GetPluginsList((list, e) => this.Plugins = list ?? new List<Plugin>());
            this.m_DataService.GetInstalledPlugins((list, e) => this.InstalledPlugins = list ?? new List<Plugin>());
            this.m_DataService.GetAddonsList((list, e) => this.Addons = list ?? new List<Addon>());
            this.IsUpdating = false;
        }

        private static void ShowError(Exception e)
        {
            MessageBox.Show(e.Message, "Error!", MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <summary>
        /// Downloads the files one after another on a worker thread, then calls completed.
        /// </summary>
        public void StartDownload(List<UpdateFile> files, Action completed = null)
        {
            this.IsUpdating = true;

            var worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                foreach (var file in files)
                {
                    this.Status = string.Format("Downloading {0}...", file.FileName);
                    this.CurrentTask = new DownloadTask(worker, file);
                    this.CurrentTask.DoTask();
                }
            };
            worker.RunWorkerCompleted += (sender, e) =>
            {
                this.CurrentTask = null;
                this.IsUpdating = false;
                completed?.Invoke();
            };
            worker.RunWorkerAsync();
        }

        public void StartPluginDownload(List<UpdateFile> files)
        {
            this.StartDownload(files, null);
        }

        #region Properties

        public bool IsUpdating
        {
            get { return Get<bool>("IsUpdating"); }
            set { Set("IsUpdating", value); }
        }

        public string Status
        {
            get { return Get<string>("Status"); }
            set { Set("Status", value); }
        }

        public BaseTask CurrentTask
        {
            get { return Get<BaseTask>("CurrentTask"); }
            set { Set("CurrentTask", value); }
        }

        public List<Plugin> Plugins
        {
            get { return Get<List<Plugin>>("Plugins"); }
            set { Set("Plugins", value); }
        }

        public List<Plugin> InstalledPlugins
        {
            get { return Get<List<Plugin>>("InstalledPlugins"); }
            set { Set("InstalledPlugins", value); }
        }

        public List<Addon> Addons
        {
            get { return Get<List<Addon>>("Addons"); }
            set { Set("Addons", value); }
        }

        public string Version
        {
            get { return Get<string>("Version"); }
            set { Set("Version", value); }
        }
        #endregion
    }
}
