using System.Drawing;
using SELVEZA.Image;

namespace Prinetix.Imaging.Processing
{
    public static class ImageProcessingHelper
    {
        /// <summary>
        /// A new image holding the part of the image inside the crop rectangle (the readout
        /// without its overscan rows), with the source's name, flags and metadata.
        /// </summary>
        public static IImage CropOverscanPixels(IImage image, Rectangle cropRect)
        {
            Rectangle rect = Rectangle.Intersect(cropRect, new Rectangle(0, 0, image.Width, image.Height));
            IImage result = image.CopyRect(rect);
            CopyAttributes(image, result);
            return result;
        }

        /// <summary>
        /// A new image with every intensity v replaced by max - v.
        /// </summary>
        public static IImage InvertImagePixels(IImage image)
        {
            IImage result = new ImageReader().CreateImage(image.Width, image.Height, image.BitsPerPixel, image.Kind);
            int max = MaxValue(image);
            for (int row = 0; row < image.Height; row++)
            {
                for (int col = 0; col < image.Width; col++)
                {
                    if (image.Kind == ImageKind.RGB)
                    {
                        result.SetRedData(max - image.GetRedData(row, col), row, col);
                        result.SetGreenData(max - image.GetGreenData(row, col), row, col);
                        result.SetBlueData(max - image.GetBlueData(row, col), row, col);
                    }
                    else
                    {
                        result.SetData(max - image.GetData(row, col), row, col);
                    }
                }
            }
            CopyAttributes(image, result);
            return result;
        }

        public static int MaxValue(IImage image)
        {
            int bitsPerChannel = image.Kind == ImageKind.RGB ? image.BitsPerPixel / 3 : image.BitsPerPixel;
            return (1 << bitsPerChannel) - 1;
        }

        internal static void CopyAttributes(IImage source, IImage target)
        {
            target.FileName = source.FileName;
            target.ImageName = source.ImageName;
            target.ExposureTimeDesc = source.ExposureTimeDesc;
            target.ExpoTime = source.ExpoTime;
            target.IsMarkerImage = source.IsMarkerImage;
            target.HasMarkerImage = source.HasMarkerImage;
            target.ImageMetadata = source.ImageMetadata;
        }
    }
}
