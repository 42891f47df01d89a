/*
 * Code-behind for the launcher's main window; it only loads its XAML.
 */
namespace Ashita.View
{
   public partial class MainWindow
   {
      public MainWindow()
      {
         this.InitializeComponent();
      }
   }
}
