/*
 * Averages two images pixel by pixel into a newly created image that has the first image's size,
 * depth and kind.
 */
using SELVEZA.Image;

namespace Prinetix.Imaging.Processing
{
    public class ImageArithmetic
    {
        /// <summary>
        /// A new image whose pixels are the mean of the two images' pixels; both must have the same
        /// size and format.
        /// </summary>
        public IImage Average(ref IImage first, ref IImage second)
        {
            // Size and kind come from the first image only; the second image is read at the same
            // positions.
            IImage result = new ImageReader().CreateImage(first.Width, first.Height, first.BitsPerPixel, first.Kind);
            for (int row = 0; row < first.Height; row++)
            {
                for (int col = 0; col < first.Width; col++)
                {
                    // The first image's kind decides, for each pixel, whether three channels or
                    // one are averaged.
                    if (first.Kind == ImageKind.RGB)
                    {
                        result.SetRedData((first.GetRedData(row, col) + second.GetRedData(row, col)) / 2, row, col);
                        result.SetGreenData((first.GetGreenData(row, col) + second.GetGreenData(row, col)) / 2, row, col);
                        result.SetBlueData((first.GetBlueData(row, col) + second.GetBlueData(row, col)) / 2, row, col);
                    }
                    else
                    {
                        // Integer division truncates, so the values 3 and 4 average to 3.
                        result.SetData((first.GetData(row, col) + second.GetData(row, col)) / 2, row, col);
                    }
                }
            }
            return result;
        }
    }
}
