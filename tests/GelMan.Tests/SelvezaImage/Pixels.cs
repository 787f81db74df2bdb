/*
 * Builds deterministic test images through ImageReader.CreateImage and compares them pixel by
 * pixel. Pattern fills each pixel from its row and column, so any test can recompute an expected
 * value with Grey instead of storing it.
 */
using SELVEZA.Image;
using Xunit;

namespace GelMan.Tests.SelvezaImage
{
    /// <summary>Builds test images through ImageReader.CreateImage and compares pixels.</summary>
    internal static class Pixels
    {
        public static int Grey(int bpp, int row, int col)
        {
            // 8-bit values wrap at 256, e.g. row 2, column 3 gives 80 + 39 = 119; 16-bit values
            // are row × 9000 + column × 1500 + 300, e.g. row 1, column 6 gives 18300.
            return bpp == 8 ? (row * 40 + col * 13) % 256 : row * 9000 + col * 1500 + 300;
        }

        public static IImage Pattern(int bpp, int width, int height)
        {
            IImage image = new ImageReader().CreateImage(width, height, bpp, bpp == 24 ? ImageKind.RGB : ImageKind.GrayScale);
            for (int r = 0; r < height; r++)
                for (int c = 0; c < width; c++)
                {
                    // 24-bit images fill each colour channel from its own formula so that swapped
                    // channels show up in a comparison.
                    if (bpp == 24)
                    {
                        image.SetRedData(r * 30 + c, r, c);
                        image.SetGreenData(60 + c * 10 + r, r, c);
                        image.SetBlueData(250 - c * 9 - r, r, c);
                    }
                    else
                        image.SetData(Grey(bpp, r, c), r, c);
                }
            return image;
        }

        /// <summary>Every pixel of actual equals expected, each channel within tolerance.</summary>
        public static void Same(IImage expected, IImage actual, int tolerance = 0)
        {
            // Size and depth must match exactly before any pixel is compared, so the loops below
            // never read outside the actual image.
            Assert.Equal(expected.Width, actual.Width);
            Assert.Equal(expected.Height, actual.Height);
            Assert.Equal(expected.BitsPerPixel, actual.BitsPerPixel);
            for (int r = 0; r < expected.Height; r++)
                for (int c = 0; c < expected.Width; c++)
                {
                    // Colour images are compared per channel, each difference within ±tolerance;
                    // other depths compare the single grey value.
                    if (expected.BitsPerPixel == 24)
                    {
                        Assert.InRange(actual.GetRedData(r, c) - expected.GetRedData(r, c), -tolerance, tolerance);
                        Assert.InRange(actual.GetGreenData(r, c) - expected.GetGreenData(r, c), -tolerance, tolerance);
                        Assert.InRange(actual.GetBlueData(r, c) - expected.GetBlueData(r, c), -tolerance, tolerance);
                    }
                    else
                        Assert.InRange(actual.GetData(r, c) - expected.GetData(r, c), -tolerance, tolerance);
                }
        }
    }
}
