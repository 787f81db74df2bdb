using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SELVEZA.Image;

namespace Prinetix.Imaging.Processing
{
    public static class Utility
    {
        /// <summary>
        /// A 16-bit grey image from a camera readout (rows top first, no padding).
        /// </summary>
        public static unsafe IImage SBIGImage2IImage(ushort[] data, int width, int height)
        {
            fixed (ushort* p = data)
            {
                // The image buffer is stored bottom-up, so the rows are copied flipped to keep the
                // top row on top.
                return new ImageReader().CreateImageFromUshortBuffer(new Size(width, height), 16, ImageKind.GrayScale,
                    new Rectangle(0, 0, width, height), false, true, new IntPtr(p));
            }
        }

        /// <summary>
        /// A frozen WPF bitmap with the pixels of a GDI bitmap.
        /// </summary>
        public static BitmapSource Bitmap2BitmapImage(Bitmap bitmap)
        {
            Bitmap source = bitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format24bppRgb
                ? bitmap : bitmap.Clone(new Rectangle(0, 0, bitmap.Width, bitmap.Height), System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            BitmapData data = source.LockBits(new Rectangle(0, 0, source.Width, source.Height), ImageLockMode.ReadOnly, source.PixelFormat);
            try
            {
                BitmapSource result = BitmapSource.Create(source.Width, source.Height, 96, 96, PixelFormats.Bgr24, null,
                    data.Scan0, data.Stride * source.Height, data.Stride);
                result.Freeze();
                return result;
            }
            finally
            {
                source.UnlockBits(data);
                if (source != bitmap)
                    source.Dispose();
            }
        }

        public static string GetMemoryInfo()
        {
            using (Process process = Process.GetCurrentProcess())
            {
                return string.Format("managed {0:F1} MB, working set {1:F1} MB",
                    GC.GetTotalMemory(false) / 1048576.0, process.WorkingSet64 / 1048576.0);
            }
        }
    }
}
