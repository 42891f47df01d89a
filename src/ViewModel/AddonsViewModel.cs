/*
 * Backs the addons page. Installing looks up the named addon in the main window's addon list and
 * asks the data service for its files; on success the main window downloads them and the addon is
 * marked installed.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Ashita.Model;
using GalaSoft.MvvmLight.Command;

namespace Ashita.ViewModel
{
    public class AddonsViewModel : ViewModelBase
    {
        private readonly IDataService m_DataService;

        public AddonsViewModel(IDataService dataService)
        {
            this.m_DataService = dataService;
            this.InstallAddon = new RelayCommand<string>(this.OnInstallAddon);
        }

        private void OnInstallAddon(string name)
        {
            var vml = Application.Current.FindResource("ViewModelLocator") as ViewModelLocator;
            var addon = vml?.MainWindow.Addons?.FirstOrDefault(a => a.Name == name);
            if (addon == null) return;

            this.m_DataService.GetAddonFiles(addon, (v, e) =>
            {
                if (e != null) return;
                vml.MainWindow.StartDownload(v);
                addon.Installed = true;
            });
        }

        public ICommand InstallAddon { get; set; }
    }
}
