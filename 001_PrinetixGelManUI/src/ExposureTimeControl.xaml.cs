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

		/// <summary>
		/// A click on the exposure time opens or closes the dark room's exposure edit panel.
		/// </summary>
		private void _ExposureTimeText_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			DarkRoomViewModel vm = this.DataContext as DarkRoomViewModel;
			if (vm != null)
			{
				vm.ShowExposureEdit(sender, e);
			}
		}
	}
}
