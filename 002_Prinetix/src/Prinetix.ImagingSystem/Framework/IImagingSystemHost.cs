using System;
using System.Windows.Threading;

namespace Prinetix.Common.Interfaces
{
    /// <summary>
    /// The UI side the imaging system runs in: its dispatcher, synchronous and asynchronous calls
    /// on the UI thread, and a modal error dialog.
    /// </summary>
    public interface IImagingSystemHost
    {
        Dispatcher HostDispatcher { get; }
        void InvokeOnUI(Action action);
        void BeginInvokeOnUI(Action action);
        void ShowErrorDialog(string caption, string message);
    }
}
