/*
 * Backs the plugins page with three commands. Installing looks up the named plugin in the main
 * window's plugin list and asks the data service for its files. On success it passes the files to
 * the main window to download and marks the plugin installed. The two link commands open the
 * clicked URI through the shell, or that URI followed by "/issues/".
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using Ashita.Model;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace Ashita.ViewModel
{
    public class PluginsViewModel : ViewModelBase
    {
        #region Members / Properties

        private readonly IDataService m_DataService;

        public PluginsViewModel(IDataService dataService)
        {
            this.m_DataService = dataService;

            this.InstallPlugin = new RelayCommand<string>(this.OnInstallPlugin);
            this.NavigatePluginHomepage =
               new RelayCommand<RequestNavigateEventArgs>(args => Process.Start(args.Uri.ToString()));
            this.NavigatePluginBugReports =
               new RelayCommand<RequestNavigateEventArgs>(args => Process.Start(args.Uri.ToString() + "/issues/"));
        }
        
        private void OnInstallPlugin(string name)
        {
            // The locator is taken from the application resources so that the shared main window
            // view model can be reached. If any step in this chain is missing, the install ends
            // silently.
            if (!(Application.Current.FindResource("ViewModelLocator") is ViewModelLocator vml)) return;

            var plugins = vml.MainWindow.Plugins;
            if (plugins == null) return;

            // Names must match exactly and with the same case. If names repeat, the first match is
            // used.
            var plugin = plugins.FirstOrDefault(f => f.Name == name);
            if (plugin == null) return;

            this.m_DataService.GetPluginFiles(plugin, (v, e) =>
            {
                // On an error nothing is downloaded and Installed keeps its previous value.
                if (e != null) return;
                vml.MainWindow.StartPluginDownload(v);
                plugin.Installed = true;
            });
        }

        public ICommand InstallPlugin { get; set; }
        public ICommand NavigatePluginHomepage { get; set; }
        public ICommand NavigatePluginBugReports { get; set; }

        #endregion
	}
}
