/*
 * Code-behind for the configurations list view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Ashita.View
{
    public partial class ConfigurationsView : UserControl
    {
        public ConfigurationsView()
        {
            this.InitializeComponent();
        }
    }
}
