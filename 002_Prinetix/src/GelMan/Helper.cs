using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace GelMan
{
    /// <summary>
    /// Converts webcam frames for WPF and writes captured pictures for the profile image.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Copies a GDI+ bitmap into a frozen WPF bitmap, so it can be shown from any thread and
        /// the source bitmap may be disposed afterwards.
        /// </summary>
        public static BitmapSource LoadBitmap(Bitmap source)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                source.Save(stream, ImageFormat.Bmp);
                stream.Position = 0;
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }

        /// <summary>
        /// Writes the image to path, as PNG or BMP by that extension and JPEG otherwise, creating
        /// the folder when it does not exist.
        /// </summary>
        public static void SaveCapturedImage(BitmapSource image, string path)
        {
            BitmapEncoder encoder;
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".png":
                    encoder = new PngBitmapEncoder();
                    break;
                case ".bmp":
                    encoder = new BmpBitmapEncoder();
                    break;
                default:
                    encoder = new JpegBitmapEncoder();
                    break;
            }
            encoder.Frames.Add(BitmapFrame.Create(image));
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            using (FileStream stream = File.Create(path))
            {
                encoder.Save(stream);
            }
        }
    }
}
