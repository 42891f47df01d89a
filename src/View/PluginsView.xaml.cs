/*
 * Code-behind for the plugins view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Ashita.View
{
    public partial class PluginsView : UserControl
    {
        public PluginsView()
        {
            this.InitializeComponent();
        }
    }
}
