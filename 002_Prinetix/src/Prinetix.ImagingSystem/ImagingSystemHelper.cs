/*
 * Turns each hardware action into a short text command and returns the board's reply line. Every
 * public method builds its command string and goes through SendCommand, which runs Send on the
 * dispatcher's thread. The value queries add an integer parse on top. Send holds a lock on the
 * owner's serial port for the whole exchange, so the requests of concurrent callers cannot
 * interleave on the port. Once the port is closed or has timed out, Send answers through
 * owner.ControlBoard.
 */
using System;
using System.Globalization;
using System.IO.Ports;
using System.Threading;
using System.Windows.Threading;

namespace Prinetix.ImagingSystem
{
    /// <summary>
    /// Drives the cabinet's controller board: filter wheel, aperture and focus motors, lights and
    /// system fan. Each request is one text line answered by one line ("OK", a value or "ERR"),
    /// sent over ControlBoardSerialPort when it is open, else to the board stand-in. A request
    /// made off the dispatcher's thread is carried out on that thread.
    /// </summary>
    public static class ImagingSystemHelper
    {
        internal static string SendCommand(BaseImagingSystemViewModel owner, Dispatcher dispatcher, string command)
        {
            // A null dispatcher, or a caller already on its thread, sends inline; posting and
            // waiting from the dispatcher's own thread would block forever.
            if (dispatcher == null || dispatcher.CheckAccess())
                return Send(owner, command);
            // Posted and waited for, rather than Dispatcher.Invoke, which never returns under Mono.
            string reply = null;
            Exception error = null;
            using (var done = new ManualResetEvent(false))
            {
                // The caller blocks until the dispatcher's thread runs this item, so that thread
                // must be free to process its queue.
                dispatcher.BeginInvoke(DispatcherPriority.Normal, (Delegate)new Action(() =>
                {
                    try
                    {
                        reply = Send(owner, command);
                    }
                    catch (Exception ex)
                    {
                        // Captured here and rethrown on the calling thread after the wait, so
                        // errors reach the caller rather than the dispatcher.
                        error = ex;
                    }
                    finally
                    {
                        done.Set();
                    }
                }));
                done.WaitOne();
            }
            if (error != null)
                throw error;
            return reply;
        }

        private static string Send(BaseImagingSystemViewModel owner, string command)
        {
            SerialPort port = owner.ControlBoardSerialPort;
            lock (port)
            {
                if (port.IsOpen)
                {
                    try
                    {
                        // Drops any unread input so that the line read next is the answer to this
                        // command.
                        port.DiscardInBuffer();
                        port.WriteLine(command);
                        // Trim removes the line ending and any padding, so replies come back as
                        // bare text such as OK or ERR.
                        return port.ReadLine().Trim();
                    }
                    catch (TimeoutException)
                    {
                        // No board answers on this port: the stand-in takes over from here on.
                        port.Close();
                        owner.LogMessage(string.Format("No controller board answers on {0}.", port.PortName));
                    }
                }
                // Reached when the port was closed from the start or was just closed after a
                // timeout; other port errors propagate and skip this call.
                return owner.ControlBoard.Send(command);
            }
        }

        private static int SendQuery(BaseImagingSystemViewModel owner, Dispatcher dispatcher, string command)
        {
            string reply = SendCommand(owner, dispatcher, command);
            int value;
            // Parsed with the invariant culture; a reply such as ERR, OK or null fails and becomes
            // an InvalidOperationException that names the reply and the command.
            if (!int.TryParse(reply, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                throw new InvalidOperationException(string.Format("Controller board answered \"{0}\" to {1}.", reply, command));
            return value;
        }

        public static void MoveFilterWheel(ImageChannelSettings channel, Dispatcher dispatcher)
        {
            // With the filter at position 3 this sends FW 3; the reply is not checked.
            SendCommand(channel.Owner, dispatcher, "FW " + channel.SelectedEmissionFilter.Position);
        }

        public static void MoveFilterWheelToHomePosition(BaseImagingSystemViewModel owner, Dispatcher dispatcher)
        {
            SendCommand(owner, dispatcher, "FWHOME");
        }

        public static int GetFilterWheelPosition(BaseImagingSystemViewModel owner, Dispatcher dispatcher)
        {
            return SendQuery(owner, dispatcher, "FW?");
        }

        public static void MoveApertureMotorToPosition(int motorPosition, ImageChannelSettings channel, Dispatcher dispatcher)
        {
            SendCommand(channel.Owner, dispatcher, "AP " + motorPosition);
        }

        public static int GetFocusMotorPosition(BaseImagingSystemViewModel owner, Dispatcher dispatcher)
        {
            return SendQuery(owner, dispatcher, "FOCUS?");
        }

        public static int GetFocusMotorMaxPosition(BaseImagingSystemViewModel owner, Dispatcher dispatcher)
        {
            return SendQuery(owner, dispatcher, "FOCUSMAX?");
        }

        public static void MoveFocusMotorClockwise(int steps, BaseImagingSystemViewModel owner, Dispatcher dispatcher)
        {
            SendCommand(owner, dispatcher, "FOCUSCW " + steps);
        }

        public static void MoveFocusMotorCounterclockwise(int steps, BaseImagingSystemViewModel owner, Dispatcher dispatcher)
        {
            SendCommand(owner, dispatcher, "FOCUSCCW " + steps);
        }

        /// <summary>
        /// Switches on the channel's light; positions below 1 are no light.
        /// </summary>
        public static void TurnOnSystemLighting(ImageChannelSettings channel, Dispatcher dispatcher)
        {
            if (channel.SelectedLightType != null && channel.SelectedLightType.Position > 0)
                SendCommand(channel.Owner, dispatcher, string.Format("LIGHT {0} 1", channel.SelectedLightType.Position));
        }

        public static void TurnOffAllSystemLighting(BaseImagingSystemViewModel owner, Dispatcher dispatcher)
        {
            SendCommand(owner, dispatcher, "LIGHTSOFF");
        }

        public static void TurnOffAllSystemLighting(ImageChannelSettings channel, Dispatcher dispatcher)
        {
            // The channel overloads only take the channel's owner and send the same command.
            TurnOffAllSystemLighting(channel.Owner, dispatcher);
        }

        /// <summary>
        /// Flashes the white LED for delayMsec milliseconds.
        /// </summary>
        public static void TurnWhiteLEDOnOff(int delayMsec, BaseImagingSystemViewModel owner, Dispatcher dispatcher)
        {
            // delayMsec is passed through unchanged, so 500 sends LED 500.
            SendCommand(owner, dispatcher, "LED " + delayMsec);
        }

        public static void TurnWhiteLEDOnOff(int delayMsec, ImageChannelSettings channel, Dispatcher dispatcher)
        {
            TurnWhiteLEDOnOff(delayMsec, channel.Owner, dispatcher);
        }

        public static void TurnOnSystemFan(BaseImagingSystemViewModel owner, Dispatcher dispatcher)
        {
            SendCommand(owner, dispatcher, "FAN 1");
        }

        public static void TurnOffSystemFan(BaseImagingSystemViewModel owner, Dispatcher dispatcher)
        {
            SendCommand(owner, dispatcher, "FAN 0");
        }
    }
}
