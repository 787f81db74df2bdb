using System;
using Prinetix.CameraLib;
using SELVEZA.Image.Operations;

namespace Prinetix.ImagingSystem
{
    /// <summary>
    /// Exposure steps shared by the camera commands.
    /// </summary>
    internal static class CameraExposure
    {
        public const int FullScale = 65535;

        public static BinFactorType BinOf(ImageChannelSettings channel)
        {
            return channel.SelectedBinFactorType ?? channel.BinningFactor;
        }

        /// <summary>
        /// Exposes one frame, keeping the owner's acquisition state for progress display. Null when
        /// the exposure was aborted.
        /// </summary>
        public static ushort[] Expose(BaseImagingSystemViewModel owner, ICamera camera, double seconds, BinFactorType bin, out int width, out int height)
        {
            camera.ExposureTime = seconds;
            owner.EstimatedCaptureTime = seconds;
            owner.CaptureStartTime = DateTime.Now;
            owner.IsAcquiring = true;
            try
            {
                return camera.Expose(bin.HorizontalBins, bin.VerticalBins, out width, out height);
            }
            finally
            {
                owner.IsAcquiring = false;
            }
        }

        /// <summary>
        /// Readout rows above the image (overscan) for this binning, from the owner's crop table;
        /// 0 when the table is not known yet.
        /// </summary>
        public static int OverscanRows(BaseImagingSystemViewModel owner, BinFactorType bin)
        {
            var crop = owner.CropRect;
            if (crop == null || bin.VerticalBins < 0 || bin.VerticalBins >= crop.Length)
                return 0;
            return crop[bin.VerticalBins].Top;
        }

        /// <summary>
        /// Readout bias: the mean of the overscan rows, or 0 without any.
        /// </summary>
        public static double Bias(ushort[] data, int width, int overscanRows)
        {
            if (overscanRows <= 0)
                return 0;
            double sum = 0;
            int count = Math.Min(data.Length, overscanRows * width);
            for (int i = 0; i < count; i++)
                sum += data[i];
            return sum / count;
        }

        /// <summary>
        /// The level that only the given fraction of image pixels (below the overscan) exceed.
        /// </summary>
        public static int HighLevel(ushort[] data, int width, int overscanRows, double fraction)
        {
            var histogram = new ChannelHistogram(FullScale + 1);
            for (int i = overscanRows * width; i < data.Length; i++)
                histogram[data[i]]++;
            int above = (int)((data.Length - overscanRows * width) * fraction);
            return histogram.FindLevel(ref above);
        }

        /// <summary>
        /// Searches the exposure time that brings the bright end of the image (99.5th percentile)
        /// to 60 % of full scale, or 85 % in low-signal mode, starting from the channel's auto
        /// exposure time. A saturated test frame quarters the time.
        /// </summary>
        public static double FindExposureTime(BaseImagingSystemViewModel owner, ICamera camera, ImageChannelSettings channel, Func<bool> isStopRequested)
        {
            BinFactorType bin = BinOf(channel);
            double min = camera.MinExposureTime, max = 600.0;
            double target = (channel.IsAutoExpLowSignalMode ? 0.85 : 0.6) * FullScale;
            double t = Math.Max(min, channel.AutoExposureTime);
            for (int i = 0; i < 8 && !isStopRequested(); i++)
            {
                int width, height;
                ushort[] data = Expose(owner, camera, t, bin, out width, out height);
                if (data == null)
                    break;
                int overscan = OverscanRows(owner, bin);
                double bias = Bias(data, width, overscan);
                int level = HighLevel(data, width, overscan, 0.005);
                if (level >= FullScale)
                {
                    if (t <= min)
                        break;
                    t = Math.Max(min, t / 4);
                    continue;
                }
                double next = t * (target - bias) / Math.Max(level - bias, 1.0);
                next = Math.Max(min, Math.Min(Math.Min(max, t * 50), next));
                bool close = Math.Abs(level - target) < 0.1 * target;
                t = next;
                if (close || t <= min || t >= max)
                    break;
            }
            return t;
        }
    }
}
