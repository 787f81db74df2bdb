// Stand-in for the USB webcam (a video capture device and its driver) that the avatar window
// previews. The device is not here, so this one draws a moving test pattern at a steady rate
// and hands each frame to NewFrame on its own thread, as a capture driver does.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;

namespace GelMan
{
    public class Webcam
    {
        private const int FrameWidth = 320;
        private const int FrameHeight = 240;
        private const int FramesPerSecond = 15;

        private static readonly Color[] Bars = { Color.White, Color.Yellow, Color.Cyan, Color.Lime,
            Color.Magenta, Color.Red, Color.Blue, Color.Black };

        private Thread _thread;
        private volatile bool _running;

        /// <summary>
        /// Raised on the capture thread with a new frame; the receiver owns the bitmap.
        /// </summary>
        public event Action<Bitmap> NewFrame;

        public void Start()
        {
            if (_running)
                return;
            _running = true;
            _thread = new Thread(Run) { IsBackground = true, Name = "Webcam" };
            _thread.Start();
        }

        public void Stop()
        {
            _running = false;
        }

        private void Run()
        {
            int frameNumber = 0;
            while (_running)
            {
                Action<Bitmap> handler = NewFrame;
                if (handler != null)
                    handler(RenderFrame(frameNumber));
                frameNumber++;
                Thread.Sleep(1000 / FramesPerSecond);
            }
        }

        /// <summary>
        /// Colour bars that scroll left to right, a ball bouncing across them and the frame number.
        /// </summary>
        private static Bitmap RenderFrame(int frameNumber)
        {
            Bitmap frame = new Bitmap(FrameWidth, FrameHeight, PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(frame))
            {
                int barWidth = FrameWidth / Bars.Length;
                int shift = (frameNumber * 4) % FrameWidth;
                for (int i = 0; i < Bars.Length; i++)
                {
                    using (SolidBrush brush = new SolidBrush(Bars[i]))
                    {
                        int x = (i * barWidth + shift) % FrameWidth;
                        g.FillRectangle(brush, x, 0, barWidth, FrameHeight);
                        // The bar that runs off the right edge comes back in on the left.
                        g.FillRectangle(brush, x - FrameWidth, 0, barWidth, FrameHeight);
                    }
                }

                const int ball = 40;
                int span = FrameHeight - ball;
                int y = Math.Abs((frameNumber * 6) % (2 * span) - span);
                int bx = (FrameWidth - ball) / 2;
                g.FillEllipse(Brushes.Orange, bx, y, ball, ball);
                g.DrawEllipse(Pens.Black, bx, y, ball, ball);
                g.FillRectangle(Brushes.Black, 0, FrameHeight - 20, FrameWidth, 20);
                g.DrawString("Frame " + frameNumber, SystemFonts.DefaultFont, Brushes.White, 4, FrameHeight - 18);
            }
            return frame;
        }
    }
}
