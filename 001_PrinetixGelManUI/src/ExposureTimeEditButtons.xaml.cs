#region Using Directives

using System.Windows.Controls;

#endregion

namespace Prinetix.GelMan.UI
{
	///<summary>Interaction logic for ExposureTimeEditButtons.xaml</summary>
	public partial class ExposureTimeEditButtons : UserControl
	{
		///<summary>Initializes a new instance of the ExposureTimeEditButtons class.</summary>
		public ExposureTimeEditButtons()
		{
			// InitializeComponent builds the single edit button declared in the XAML.
			InitializeComponent();
		}
	}
}
