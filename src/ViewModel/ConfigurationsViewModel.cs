/*
 * Backs the configurations page: the boot configurations from Config/Boot, the selected one, and
 * the commands that launch it (with the core injected) or save it back to its file.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Ashita.Classes;
using Ashita.Model;
using GalaSoft.MvvmLight.Command;

namespace Ashita.ViewModel
{
    public class ConfigurationsViewModel : ViewModelBase
    {
        private readonly IDataService m_DataService;

        public ConfigurationsViewModel(IDataService dataService)
        {
            this.m_DataService = dataService;
            this.LaunchConfiguration = new RelayCommand(this.OnLaunchConfiguration);
            // When nothing is selected, the null check makes saving a no-op.
            this.SaveConfiguration = new RelayCommand(() => this.SelectedConfiguration?.Save());
            // When the callback gets no list, an empty list is stored instead, so Configurations
            // is not left null for the view.
            this.m_DataService.GetConfigurations((list, e) => this.Configurations = list ?? new List<Configuration>());
        }

        private void OnLaunchConfiguration()
        {
            // The tests show that Inject also returns false for a null configuration. Launching
            // with nothing selected therefore shows this message instead of throwing.
            if (!AshitaInjection.Inject(this.SelectedConfiguration))
                MessageBox.Show("Failed to launch the selected configuration. Check its boot file and the core files.", "Error!", MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        public List<Configuration> Configurations
        {
            get { return Get<List<Configuration>>("Configurations"); }
            // List<T> does not override Equals, so Set raises a change for any new list instance,
            // even one with equal contents.
            set { Set("Configurations", value); }
        }

        public Configuration SelectedConfiguration
        {
            get { return Get<Configuration>("SelectedConfiguration"); }
            set { Set("SelectedConfiguration", value); }
        }

        public ICommand LaunchConfiguration { get; set; }
        public ICommand SaveConfiguration { get; set; }
    }
}
