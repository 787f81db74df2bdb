/*
 * Maps each pixel of an image through a lookup table into a 24-bit bitmap for display.
 * UpdateDisplayImage first picks the black and white levels, either from the histogram that
 * LevelCounts builds or from the acquire state's text fields. It then builds one table entry per
 * level and fills the bitmap row by row. RGB pixels go through the table one channel at a time,
 * and grey pixels set all three bytes to the same value.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using SELVEZA.Image;
using SELVEZA.Image.Operations;

namespace Prinetix.Imaging.Processing
{
    /// <summary>
    /// Renders an image for display as it was acquired: auto contrast stretches the levels
    /// between the auto-levels black and white points of the histogram, otherwise between
    /// BlackValue and WhiteValue (at most the image's full scale); GammaValue applies a gamma
    /// curve, negative inverts the result and saturation marks full-scale pixels in red.
    /// </summary>
    public class UpdateImage
    {
        public unsafe Bitmap UpdateDisplayImage(IImage image, AcquireState acquireState)
        {
            int width = image.Width, height = image.Height;
            bool rgb = image.Kind == ImageKind.RGB;
            int max = ImageProcessingHelper.MaxValue(image);

            double black = 0, white = max;
            if (acquireState.AutoContrast)
            {
                var histogram = new ChannelHistogram(max + 1);
                // The counts are copied into the library histogram only to find the white point;
                // the black point is walked from the same counts below.
                int[] counts = LevelCounts(image);
                for (int i = 0; i <= max; i++)
                    histogram[i] = counts[i];
                int pixels = width * height;
                int above = (int)(pixels * (1.0 - AutoLevelsAdjustment.constAutoWhite));
                white = histogram.FindLevel(ref above);
                int below = (int)(pixels * AutoLevelsAdjustment.constAutoBlack), sum = 0, level = 0;
                // Stops at the first level whose running total would exceed the allowed count;
                // with counts 5, 10 and below 12, level 0 sums to 5 and level 1 would make 15, so
                // black is 1.
                while (level < max && sum + counts[level] <= below)
                    sum += counts[level++];
                black = level;
            }
            else
            {
                // An unparsable black leaves 0, because TryParse sets the out value to 0 on
                // failure.
                double.TryParse(acquireState.BlackValue, NumberStyles.Float, CultureInfo.InvariantCulture, out black);
                if (!double.TryParse(acquireState.WhiteValue, NumberStyles.Float, CultureInfo.InvariantCulture, out white) || white > max)
                    white = max;
            }
            if (white <= black)
                white = black + 1;

            double gamma;
            if (!double.TryParse(acquireState.GammaValue, NumberStyles.Float, CultureInfo.InvariantCulture, out gamma) || gamma <= 0)
                gamma = 1.0;

            byte[] lut = new byte[max + 1];
            for (int v = 0; v <= max; v++)
            {
                double x = Math.Max(0.0, Math.Min(1.0, (v - black) / (white - black)));
                // With black 100, white 200 and gamma 2, level 150 gives 0.5, then 0.707, and is
                // stored as 180.
                x = Math.Pow(x, 1.0 / gamma);
                if (acquireState.NegativeDisplay)
                    x = 1.0 - x;
                // Math.Round sends midpoints to the even value, so 127.5 becomes 128.
                lut[v] = (byte)Math.Round(x * 255);
            }

            var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            try
            {
                for (int row = 0; row < height; row++)
                {
                    // Rows start Stride bytes apart, which can be more than width × 3 because of
                    // row padding.
                    byte* p = (byte*)data.Scan0 + row * data.Stride;
                    for (int col = 0; col < width; col++, p += 3)
                    {
                        if (rgb)
                        {
                            int r = image.GetRedData(row, col), g = image.GetGreenData(row, col), b = image.GetBlueData(row, col);
                            // A pixel counts as saturated when any of its channels reaches full
                            // scale.
                            bool saturated = r >= max || g >= max || b >= max;
                            // Format24bppRgb stores blue, green and red in that memory order.
                            p[0] = lut[b]; p[1] = lut[g]; p[2] = lut[r];
                            if (saturated && acquireState.SaturationEnabled)
                            {
                                p[0] = 0; p[1] = 0; p[2] = 255;
                            }
                        }
                        else
                        {
                            int v = image.GetData(row, col);
                            if (v >= max && acquireState.SaturationEnabled)
                            {
                                p[0] = 0; p[1] = 0; p[2] = 255;
                            }
                            else
                            {
                                p[0] = p[1] = p[2] = lut[v];
                            }
                        }
                    }
                }
            }
            finally
            {
                // Placed in finally so the bitmap is unlocked even when reading the image throws.
                bitmap.UnlockBits(data);
            }
            return bitmap;
        }

        /// <summary>
        /// The number of pixels at each level 0..max of the image (luminance for RGB).
        /// </summary>
        public static int[] LevelCounts(IImage image)
        {
            bool rgb = image.Kind == ImageKind.RGB;
            int[] counts = new int[ImageProcessingHelper.MaxValue(image) + 1];
            for (int row = 0; row < image.Height; row++)
                for (int col = 0; col < image.Width; col++)
                    counts[rgb ? Luminance(image, row, col) : image.GetData(row, col)]++;
            return counts;
        }

        private static int Luminance(IImage image, int row, int col)
        {
            // The integer weights of 3, 6 and 1 tenths sum to one, so the result never exceeds
            // max; r 100, g 200 and b 50 give 155.
            return (image.GetRedData(row, col) * 3 + image.GetGreenData(row, col) * 6 + image.GetBlueData(row, col)) / 10;
        }
    }
}
