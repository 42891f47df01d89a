/*
 * The static constructor registers the data service and every page view model with SimpleIoc once.
 * The properties then expose them for XAML bindings.
 */
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;

namespace Ashita.ViewModel
{
	public class ViewModelLocator
	{
		static ViewModelLocator()
		{
			ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            SimpleIoc.Default.Register<Model.IDataService, Model.DataService>();
			SimpleIoc.Default.Register<MainWindowViewModel>();
            SimpleIoc.Default.Register<ConfigurationsViewModel>();
            SimpleIoc.Default.Register<PluginsViewModel>();
		    SimpleIoc.Default.Register<AddonsViewModel>();
		}

		/// <summary>
		/// SimpleIoc returns one cached instance per type, so the plugins page and this property
		/// share the same main window view model.
		/// </summary>
		public MainWindowViewModel MainWindow => ServiceLocator.Current.GetInstance<MainWindowViewModel>();
		public ConfigurationsViewModel ConfigurationsPage => ServiceLocator.Current.GetInstance<ConfigurationsViewModel>();
        public PluginsViewModel PluginPage => ServiceLocator.Current.GetInstance<PluginsViewModel>();
        public AddonsViewModel AddonPage => ServiceLocator.Current.GetInstance<AddonsViewModel>();
	}
}
