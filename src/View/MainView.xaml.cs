/*
 * Code-behind for the main navigation view; it only loads its XAML.
 */
namespace Ashita.View
{
	public partial class MainView
	{
		public MainView()
		{
			this.InitializeComponent();
	    }
	}
}
