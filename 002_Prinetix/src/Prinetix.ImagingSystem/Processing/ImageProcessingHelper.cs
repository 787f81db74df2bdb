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
            IImage result = (IImage)image.Clone();
            result.Invert(MaxValue(image));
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
