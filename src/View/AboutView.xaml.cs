/*
 * Code-behind for the about view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Ashita.View
{
    public partial class AboutView : UserControl
    {
        public AboutView()
        {
            this.InitializeComponent();
        }
    }
}
