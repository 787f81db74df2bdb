#region Using Directives

using System.Windows.Controls;

#endregion

namespace Prinetix.GelMan.UI
{
  public partial class FileControlPanelSELVEZA : UserControl
  {
	public FileControlPanelSELVEZA()
	{
	  // Builds the Open, Print, Save and Save All buttons declared in XAML; they run the gallery
	  // view model's (MainWindowViewModel) file commands.
	  InitializeComponent();
	}
  }
}
