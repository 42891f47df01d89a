/*
 * Code-behind for the splash view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Ashita.View
{
    public partial class SplashView : UserControl
    {
        public SplashView()
        {
            this.InitializeComponent();
        }
    }
}
