#region Using Directives

using System.Windows;
using System.Windows.Controls;

#endregion

namespace Prinetix.GelMan.UI
{
	///<summary>Interaction logic for ExposureEditPanel.xaml</summary>
	public partial class ExposureEditPanel : UserControl
	{
		///<summary>Initializes a new instance of the ExposureEditPanel class.</summary>
		public ExposureEditPanel()
		{
			// InitializeComponent builds the named XAML children, such as the title text, before
			// use.
			InitializeComponent();
		}
	}
}
