#region Using Directives

using System.Threading;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Prinetix.GelMan.UI.Properties;
using Prinetix.GelMan.ViewModels;

using Prinetix.ImagingSystem;



#endregion

namespace Prinetix.GelMan.UI
{
	///<summary>Interaction logic for DarkRoomPanelSELVEZA.xaml</summary>
	public partial class DarkRoomPanelSELVEZA : UserControl
	{
		///<summary>Initializes a new instance of the DarkRoomPanelSELVEZA class.</summary>
		public DarkRoomPanelSELVEZA()
		{
			InitializeComponent();
			// Registered on the panel, so key presses from any focused child inside it arrive
			// here.
			this.AddHandler(Keyboard.KeyDownEvent, new KeyEventHandler(HandleKeyDownEvent));
		}

		///<summary>A PasswordBox cannot be bound, so the typed support password goes to the view model here.</summary>
		private void supportPassword_PasswordChanged(object sender, RoutedEventArgs e)
		{
			DarkRoomViewModel dvm = this.DataContext as DarkRoomViewModel;
			if (dvm != null)
			{
				dvm.SupportPassword = this.supportPassword.Password;
			}
		}

		///<summary>Handles the user's keypress events.</summary>
		private void HandleKeyDownEvent(object sender, KeyEventArgs e)
		{
			//Ctrl+Shift+PageUp / Ctrl+Shift+PageDown move the focus motor
			if (e.Key == Key.PageUp)
			{
				// Ctrl and Shift must both be held; an extra Alt still passes this mask.
				if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == (ModifierKeys.Control | ModifierKeys.Shift))
				{
					//Move the focus motor one step clockwise
					DarkRoomViewModel dvm = (DarkRoomViewModel)(this.DataContext);
					int pos = ImagingSystemHelper.GetFocusMotorPosition(dvm.Owner, dvm.Owner.ImagingSystemHost.HostDispatcher);
					int maxCount = ImagingSystemHelper.GetFocusMotorMaxPosition(dvm.Owner, dvm.Owner.ImagingSystemHost.HostDispatcher);
					// A negative position or maximum is treated as unusable, and the key press
					// does nothing.
					if (pos < 0 || maxCount < 0)
					{
						return;
					}
					// The top step is maxCount-1, so with a maximum of 100 the motor stops at 99.
					if (pos < maxCount-1)
					{
						ImagingSystemHelper.MoveFocusMotorClockwise(1, dvm.Owner, dvm.Owner.ImagingSystemHost.HostDispatcher);
						// Blocks the UI thread for 20 ms after each clockwise step.
						Thread.Sleep(20);
					}
				}
			}
			if (e.Key == Key.PageDown)
			{
				if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == (ModifierKeys.Control | ModifierKeys.Shift))
				{
					//Move the focus motor one step counterclockwise
					DarkRoomViewModel dvm = (DarkRoomViewModel)(this.DataContext);
					int pos = ImagingSystemHelper.GetFocusMotorPosition(dvm.Owner, dvm.Owner.ImagingSystemHost.HostDispatcher);
					int maxCount = ImagingSystemHelper.GetFocusMotorMaxPosition(dvm.Owner, dvm.Owner.ImagingSystemHost.HostDispatcher);
					if (pos < 0 || maxCount < 0)
					{
						return;
					}
					// Position 0 is the lower end; no step is taken below it.
					if (pos > 0)
					{
						ImagingSystemHelper.MoveFocusMotorCounterclockwise(1, dvm.Owner, dvm.Owner.ImagingSystemHost.HostDispatcher);
					}
				}
			}
			if (e.Key == Key.F)
			{
				if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == (ModifierKeys.Control | ModifierKeys.Shift))
				{
					//Ctrl+Shift+F makes the white LED blink
					DarkRoomViewModel dvm = (DarkRoomViewModel)(this.DataContext);
					dvm.WhiteLEDBlinkEnable();
				}
			}
		}
	}
}
