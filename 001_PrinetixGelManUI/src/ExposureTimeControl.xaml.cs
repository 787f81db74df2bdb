using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using Prinetix.CameraLib;
using Prinetix.GelMan.ViewModels;

namespace Prinetix.GelMan.UI
{
	public partial class ExposureTimeControl : UserControl
	{
		public ExposureTimeControl()
		{
			// Builds the controls declared in the XAML, so it must run before any of them is used.
			this.InitializeComponent();
		}
	}
}
