/*
 * Captures images channel by channel, and MarkerCaptureCommand reuses the same frame loop for one
 * white-LED marker frame. Execute walks the channels. CaptureChannel sets the wheel and lights and
 * picks each frame's exposure time by exposure type. CaptureFrames then exposes each frame,
 * corrects it, turns it into an IImage with metadata, appends it to CaptureImage and raises the
 * status and frame-updated events. Correct takes the bias from the overscan rows and, when flat
 * correction applies, loads the master flat from the owner's MasterLibrary. The subclass changes
 * the behaviour through the virtual CaptureChannel, IsMarkerImage and CorrectionOf.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Threading;
using Prinetix.CameraLib;
using Prinetix.CommandLib;
using Prinetix.GelMan.ViewModels;
using Prinetix.Imaging.Processing;
using SELVEZA.Image;

namespace Prinetix.ImagingSystem
{
    /// <summary>
    /// Captures the images of each channel in turn: the filter wheel is moved and the channel's
    /// light switched on (chemi captures, corrected with a flat, are taken in the dark), then
    /// Standard and Auto take one frame, Cumulative adds up NumCaptureFrames frames of the first
    /// frame's time giving an image after each, and MultipleExposure takes one image per capture
    /// frame at that frame's time. With applyCorrection every image has the readout bias removed
    /// and, for CorrectionType.Flat, is divided by the master flat of its filter and light.
    /// </summary>
    public class ImageCaptureCommand : BaseCommand
    {
        protected readonly Dispatcher _Dispatcher;
        protected readonly ICamera _Camera;
        private readonly List<ImageChannelSettings> _Channels;
        private readonly ObservableCollection<ImageCaptureFrame> _Frames;
        private readonly int _NumCaptureFrames;
        private readonly bool _MarkersAllowed;
        private readonly CorrectionType _Correction;
        private readonly bool _ApplyCorrection;
        /// <summary>
        /// Holds images from every channel and frame in one list; they are added here and read by
        /// callers through CaptureImage.
        /// </summary>
        private readonly List<IImage> _CaptureImage = new List<IImage>();

        public event ImageFrameCapturedStatusDelegate ImageFrameCapturedStatus;
        public event MultiCapturedFrameUpdatedDelegate MultiCapturedFrameUpdated;

        public ImageCaptureCommand(Dispatcher dispatcher, ICamera camera, List<ImageChannelSettings> channels,
            ObservableCollection<ImageCaptureFrame> captureFrames, int numCaptureFrames, bool markersAllowed,
            CorrectionType correction, bool applyCorrection)
        {
            _Dispatcher = dispatcher;
            _Camera = camera;
            _Channels = channels;
            _Frames = captureFrames;
            _NumCaptureFrames = numCaptureFrames;
            _MarkersAllowed = markersAllowed;
            _Correction = correction;
            _ApplyCorrection = applyCorrection;
        }

        /// <summary>
        /// The captured images, in capture order.
        /// </summary>
        public List<IImage> CaptureImage
        {
            get { return _CaptureImage; }
        }

        public int NumCaptureFrames
        {
            get { return _NumCaptureFrames; }
        }

        /// <summary>
        /// 0-based index of the frame being captured.
        /// </summary>
        public int ImageFrameSequence { get; private set; }

        public virtual bool IsMarkerImage
        {
            get { return false; }
        }

        protected override void OnStopRequested()
        {
            _Camera.AbortExposure();
        }

        protected override void Execute()
        {
            try
            {
                foreach (ImageChannelSettings channel in _Channels)
                {
                    if (IsStopRequested)
                        break;
                    CaptureChannel(channel);
                }
            }
            finally
            {
                // Whatever ends the capture, whether completion, a stop or an exception, the
                // lights are switched off through the owner.
                ImagingSystemHelper.TurnOffAllSystemLighting(Owner, _Dispatcher);
            }
        }

        protected virtual void CaptureChannel(ImageChannelSettings channel)
        {
            ImagingSystemHelper.MoveFilterWheel(channel, _Dispatcher);
            // Lights are switched off first so the previous channel's light is not on during this
            // channel. Under flat correction they stay off.
            ImagingSystemHelper.TurnOffAllSystemLighting(channel, _Dispatcher);
            if (_Correction != CorrectionType.Flat)
                ImagingSystemHelper.TurnOnSystemLighting(channel, _Dispatcher);

            // IsAutoExposure overrides SelectedExposureType.
            GelManExposureType type = channel.IsAutoExposure ? GelManExposureType.Auto : channel.SelectedExposureType;
            switch (type)
            {
                case GelManExposureType.Auto:
                    Owner.IsCalculatingAutoExposure = true;
                    double t = CameraExposure.FindExposureTime(Owner, _Camera, channel, () => IsStopRequested);
                    Owner.IsCalculatingAutoExposure = false;
                    // The found time goes into AutoExposureTime, where the next search starts, and
                    // into ExposureTime. If a stop ended the search, the loop check in
                    // CaptureFrames takes no frame.
                    channel.AutoExposureTime = t;
                    channel.ExposureTime = t;
                    CaptureFrames(channel, type, 1, i => t, false);
                    break;
                case GelManExposureType.Cumulative:
                    // Every frame uses frame 0's time: with 3 frames and 2 s, the images are the
                    // running sums of 2, 4 and 6 s.
                    CaptureFrames(channel, type, _NumCaptureFrames, i => _Frames[0].ExposureTime, true);
                    break;
                case GelManExposureType.MultipleExposure:
                    // The index is clamped: with 3 listed frames and NumCaptureFrames of 5, frames
                    // 3 and 4 reuse the last listed time.
                    CaptureFrames(channel, type, _NumCaptureFrames, i => _Frames[Math.Min(i, _Frames.Count - 1)].ExposureTime, false);
                    break;
                default:
                    CaptureFrames(channel, type, 1, i => channel.ExposureTime, false);
                    break;
            }
        }

        /// <summary>
        /// Takes count frames; cumulative frames are summed (saturating at full scale) and an image
        /// of the running sum is kept after each frame.
        /// </summary>
        protected void CaptureFrames(ImageChannelSettings channel, GelManExposureType type, int count, Func<int, double> exposureTime, bool cumulative)
        {
            BinFactorType bin = CameraExposure.BinOf(channel);
            // The sum buffer is created on the first frame, because the frame size is known only
            // after exposing.
            double[] sum = null;
            double totalTime = 0;
            for (int i = 0; i < count && !IsStopRequested; i++)
            {
                double seconds = exposureTime(i);
                ImageFrameSequence = i;
                var status = ImageFrameCapturedStatus;
                if (status != null)
                    status(this, string.Format("Exposing frame {0} of {1} for {2:F3} s", i + 1, count, seconds));

                int width, height;
                ushort[] data = CameraExposure.Expose(Owner, _Camera, seconds, bin, out width, out height);
                if (data == null)
                    break;

                // Correction is applied to each frame before summing, so the bias is removed from
                // every frame rather than once from the total.
                double[] values = Correct(channel, data, width, bin);
                if (cumulative)
                {
                    if (sum == null)
                        sum = new double[values.Length];
                    for (int p = 0; p < values.Length; p++)
                        sum[p] += values[p];
                    values = sum;
                    totalTime += seconds;
                }
                else
                {
                    totalTime = seconds;
                }

                ushort[] pixels = new ushort[values.Length];
                for (int p = 0; p < values.Length; p++)
                    pixels[p] = (ushort)Math.Max(0.0, Math.Min(CameraExposure.FullScale, Math.Round(values[p])));

                IImage image = Utility.SBIGImage2IImage(pixels, width, height);
                string typeName = type == GelManExposureType.MultipleExposure ? "Multiple" : type.ToString();
                // For example, a channel named Red with MultipleExposure gives the file name
                // Red_Multiple.
                image.FileName = string.Format("{0}_{1}", channel.ChannelName, typeName);
                image.ExpoTime = totalTime;
                image.ExposureTimeDesc = string.Format("{0:F3} s", totalTime);
                image.IsMarkerImage = IsMarkerImage;
                image.HasMarkerImage = _MarkersAllowed;
                SELVEZAImageMetadata metadata = new SELVEZAImageMetadata();
                metadata.LightSource = channel.SelectedLightType != null ? channel.SelectedLightType.DisplayName : string.Empty;
                metadata.FilterWheel = channel.SelectedEmissionFilter != null ? channel.SelectedEmissionFilter.DisplayName : string.Empty;
                metadata.ExposureType = type.ToString();
                metadata.Binning = bin.DisplayName;
                metadata.ExposureTime = totalTime;
                metadata.CapturedDateTime = string.Format("{0:G}", DateTime.Now);
                // The marker subclass reports Dark here through its override. Without
                // applyCorrection the value is None.
                metadata.Calibration = _ApplyCorrection ? CorrectionOf(channel).ToString() : "None";
                image.ImageMetadata = metadata;
                _CaptureImage.Add(image);

                var updated = MultiCapturedFrameUpdated;
                if (updated != null)
                    updated(image);
            }
        }

        protected virtual CorrectionType CorrectionOf(ImageChannelSettings channel)
        {
            return _Correction;
        }

        /// <summary>
        /// The frame with the readout bias removed and, for flat correction, multiplied by the
        /// mean of the channel's master flat over the flat's value at the same place on the
        /// sensor. Pixels saturated in the readout stay at full scale. Without applyCorrection the
        /// raw values.
        /// </summary>
        private double[] Correct(ImageChannelSettings channel, ushort[] data, int width, BinFactorType bin)
        {
            double[] values = new double[data.Length];
            if (!_ApplyCorrection)
            {
                for (int p = 0; p < data.Length; p++)
                    values[p] = data[p];
                return values;
            }

            double bias = CameraExposure.Bias(data, width, CameraExposure.OverscanRows(Owner, bin));
            for (int p = 0; p < data.Length; p++)
                values[p] = data[p] >= CameraExposure.FullScale ? CameraExposure.FullScale : Math.Max(0.0, data[p] - bias);

            MasterFileViewModel flatFile;
            // If any of these conditions fails (not flat correction, no library, no entry for this
            // filter and light, or no file on disk), the frame is returned with only the bias
            // removed.
            if (CorrectionOf(channel) != CorrectionType.Flat || Owner.MasterLibrary == null
                || !Owner.MasterLibrary.FlatDictionary.TryGetValue(
                    MasterLibrary.FlatKey(channel.SelectedEmissionFilter.Position, channel.SelectedLightType.Position), out flatFile)
                || !File.Exists(flatFile.FileInfo.FullName))
                return values;

            IImage flat = new ImageReader().Load(flatFile.FileInfo.FullName);
            // The frame height is derived from the data length, overscan rows included.
            int height = data.Length / width;
            double mean = 0;
            int n = 0;
            for (int row = 0; row < flat.Height; row++)
                for (int col = 0; col < flat.Width; col++)
                {
                    int v = flat.GetData(row, col);
                    // The mean counts only positive flat pixels. A flat with no positive pixel
                    // gives a mean of 1.
                    if (v > 0) { mean += v; n++; }
                }
            mean = n > 0 ? mean / n : 1.0;
            for (int y = 0; y < height; y++)
            {
                // Each frame row maps to the nearest flat row by scaling. With a frame height of
                // 1000 and a flat height of 500, y = 999 gives 999.5 × 500 / 1000 = 499.75, which
                // becomes row 499.
                int fy = (int)((y + 0.5) * flat.Height / height);
                for (int x = 0; x < width; x++)
                {
                    int fx = (int)((x + 0.5) * flat.Width / width);
                    if (data[y * width + x] < CameraExposure.FullScale)
                        values[y * width + x] *= Math.Min(10.0, mean / Math.Max(1, flat.GetData(fy, fx)));
                }
            }
            flat.Dispose();
            return values;
        }
    }

    /// <summary>
    /// Captures the marker image that goes with a capture: the gel under the white LED, with the
    /// readout bias removed, at the camera's shortest exposure.
    /// </summary>
    public class MarkerCaptureCommand : ImageCaptureCommand
    {
        public const int WhiteLEDPosition = 3;

        /// <summary>
        /// Only the first of the given channels is captured.
        /// </summary>
        public MarkerCaptureCommand(Dispatcher dispatcher, ICamera camera, List<ImageChannelSettings> channels,
            ObservableCollection<ImageCaptureFrame> captureFrames, int numCaptureFrames, bool markersAllowed,
            CorrectionType correction, bool applyCorrection)
            : base(dispatcher, camera, new List<ImageChannelSettings> { channels[0] }, captureFrames, numCaptureFrames, markersAllowed, correction, applyCorrection)
        {
        }

        public override bool IsMarkerImage
        {
            get { return true; }
        }

        protected override CorrectionType CorrectionOf(ImageChannelSettings channel)
        {
            // Returning Dark keeps Correct from dividing by a flat, so the marker gets bias
            // removal only when applyCorrection is set.
            return CorrectionType.Dark;
        }

        protected override void CaptureChannel(ImageChannelSettings channel)
        {
            ImagingSystemHelper.MoveFilterWheel(channel, _Dispatcher);
            ImagingSystemHelper.TurnOffAllSystemLighting(channel, _Dispatcher);
            // The white LED is set on a clone rather than on the channel passed in; the filter
            // wheel still follows the original channel.
            var marker = (ImageChannelSettings)channel.Clone();
            marker.SelectedLightType = new LightingType { Position = WhiteLEDPosition, DisplayName = "White LED" };
            ImagingSystemHelper.TurnOnSystemLighting(marker, _Dispatcher);
            // One Standard frame is taken at the camera's minimum exposure time. The base
            // Execute's finally block switches the white LED off.
            CaptureFrames(marker, GelManExposureType.Standard, 1, i => _Camera.MinExposureTime, false);
        }
    }
}
