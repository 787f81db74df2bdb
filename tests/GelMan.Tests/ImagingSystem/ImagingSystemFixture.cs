using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using Prinetix.CommandLib;
using Prinetix.GelMan.ViewModels;
using Prinetix.ImagingSystem;
using Prinetix.WPF.Framework;
using SELVEZA.Image;

namespace GelMan.Tests.ImagingSystem
{
    /// <summary>
    /// The imaging system as the program starts it (shipped configuration copied into a fresh data
    /// folder), with the crop table the system view model sets after connecting, and a UI thread
    /// running a dispatcher.
    /// </summary>
    public class TestImagingSystem : BaseImagingSystemViewModel
    {
        public TestImagingSystem()
        {
            CommonApplicationData.RootFolder = Path.Combine(Path.GetTempPath(), "GelManTests", Guid.NewGuid().ToString("N"));
            Initialize("OmegaLumG");
            _CropRect = new Rectangle[11];
            for (int n = 1; n <= 10; n++)
                _CropRect[n] = new Rectangle(0, (200 + n - 1) / n, 2532 / n, 3352 / n);
        }

        // Mono runs only one dispatcher per process, so all tests share this UI thread.
        private static readonly Lazy<Dispatcher> UiDispatcher = new Lazy<Dispatcher>(() =>
        {
            Dispatcher dispatcher = null;
            var ready = new ManualResetEvent(false);
            var ui = new Thread(() => { dispatcher = Dispatcher.CurrentDispatcher; ready.Set(); Dispatcher.Run(); });
            ui.IsBackground = true;
            ui.Start();
            ready.WaitOne();
            return dispatcher;
        });

        public Dispatcher Dispatcher { get { return UiDispatcher.Value; } }

        public ImageChannelSettings Channel(string light, int filter, int bins, GelManExposureType type, double seconds)
        {
            var channel = new ImageChannelSettings("Mono", this);
            channel.SelectedLightType = LightingTypeOptions[0];
            foreach (LightingType l in LightingTypeOptions)
                if (l.DisplayName == light)
                    channel.SelectedLightType = l;
            channel.SelectedEmissionFilter = FilterWheelOptions[filter - 1];
            channel.SelectedBinFactorType = new BinFactorType { DisplayName = bins + "x" + bins, HorizontalBins = bins, VerticalBins = bins };
            channel.SelectedExposureType = type;
            channel.ExposureTime = seconds;
            return channel;
        }

        /// <summary>
        /// Runs the command through ExecuteCommand and waits for its completion.
        /// </summary>
        public ExecutionState Run(BaseCommand command, Action<BaseCommand> whileRunning = null)
        {
            ExecutionState state = null;
            var done = new ManualResetEvent(false);
            command.Completed += (s, e) => { state = e; done.Set(); };
            ExecuteCommand(command);
            if (whileRunning != null)
                whileRunning(command);
            Xunit.Assert.True(done.WaitOne(30000), "command did not complete");
            return state;
        }

        /// <summary>
        /// Mean intensity of an image inside the crop rectangle of its binning.
        /// </summary>
        public static double Mean(IImage image, int bins)
        {
            Rectangle r = new Rectangle(0, (200 + bins - 1) / bins, 2532 / bins, 3352 / bins);
            double sum = 0;
            for (int y = r.Top; y < r.Bottom; y++)
                for (int x = r.Left; x < r.Right; x++)
                    sum += image.GetData(y, x);
            return sum / (r.Width * r.Height);
        }
    }
}
