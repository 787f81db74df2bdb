/*
 * Code-behind for the exposure user control; it only runs the generated InitializeComponent to
 * build the control's visual tree from its markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using Prinetix.CameraLib;
using Prinetix.GelMan.ViewModels;

namespace Prinetix.GelMan.UI
{
	/// <summary>
	/// Interaction logic for ExposureControl.xaml
	/// </summary>
	public partial class ExposureControl : UserControl
	{
		public ExposureControl()
		{
			this.InitializeComponent();
		}
	}
}
