/*
 * Code-behind for the image processing user control; its constructor calls InitializeComponent to
 * load the markup.
 */
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using Prinetix.CameraLib;
using Prinetix.GelMan.ViewModels;

namespace Prinetix.GelMan.UI
{
	public partial class ImageProcessingPanel : UserControl
	{
		public ImageProcessingPanel()
		{
			this.InitializeComponent();
		}
    } // class

} // namespace
