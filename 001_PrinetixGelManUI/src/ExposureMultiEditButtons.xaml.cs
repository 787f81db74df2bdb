#region Using Directives

using System.Windows.Controls;

#endregion

namespace Prinetix.GelMan.UI
{
	///<summary>Interaction logic for ExposureMultiEditButtons.xaml</summary>
	public partial class ExposureMultiEditButtons : UserControl
	{
		///<summary>Initializes a new instance of the ExposureMultiEditButtons class.</summary>
		public ExposureMultiEditButtons()
		{
			// InitializeComponent builds the marker toggle and edit button declared in XAML.
			InitializeComponent();
		}
	}
}
