/*
 * Code-behind for the add-ons view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Ashita.View
{
    public partial class AddonsView : UserControl
    {
        public AddonsView()
        {
            this.InitializeComponent();
        }
    }
}
