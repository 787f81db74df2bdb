using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;
using Prinetix.Imaging.Processing;

namespace GelMan
{
    /// <summary>
    /// Converts webcam frames for WPF and writes captured pictures for the profile image.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// A frozen WPF copy of a GDI+ bitmap, so it can be shown from any thread and the source
        /// bitmap may be disposed afterwards.
        /// </summary>
        public static BitmapSource LoadBitmap(Bitmap source)
        {
            return Utility.Bitmap2BitmapImage(source);
        }

        /// <summary>
        /// Writes the image to path as PNG (the profile picture's ProfileImage.png).
        /// </summary>
        public static void SaveCapturedImage(BitmapSource image, string path)
        {
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            using (FileStream stream = File.Create(path))
            {
                encoder.Save(stream);
            }
        }
    }
}
