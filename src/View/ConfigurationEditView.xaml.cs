/*
 * Code-behind for the configuration edit view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Ashita.View
{
   public partial class ConfigurationEditView : UserControl
   {
      public ConfigurationEditView()
      {
         this.InitializeComponent();
      }
   }
}
