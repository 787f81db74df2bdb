using System.Windows.Controls;

namespace Prinetix.GelMan.UI
{
    /// <summary>
    /// The dark-room capture settings and the Capture and Stop buttons; DataContext is the
    /// DarkRoomViewModel.
    /// </summary>
    public partial class CaptureControlPanel : UserControl
    {
        public CaptureControlPanel()
        {
            this.InitializeComponent();
        }
    }
}
