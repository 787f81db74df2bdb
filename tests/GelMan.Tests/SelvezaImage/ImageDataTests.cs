/*
 * Exercises the image library's pixel storage and transforms on tiny images whose values are easy
 * to predict, so each result is checked pixel by pixel against arithmetic on the inputs. Images
 * come from the Pixels helper or a hand-filled buffer. Clones taken before an operation serve as
 * references for what must stay unchanged.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using SELVEZA.Image;
using SELVEZA.Image.Exceptions;
using SELVEZA.Image.Operations;
using Xunit;

namespace GelMan.Tests.SelvezaImage
{
    public class ImageDataTests
    {
        [Theory]
        [InlineData(false, false)]
        [InlineData(false, true)]
        [InlineData(true, false)]
        [InlineData(true, true)]
        public void ImageFromCameraBufferTakesRoiWithFlips(bool flipX, bool flipY)
        {
            // A packed top-down 6x4 16-bit frame, value = row * 100 + column.
            ushort[] frame = new ushort[6 * 4];
            // For example, index 13 is row 2, column 1, so its value is 201.
            for (int i = 0; i < frame.Length; i++)
                frame[i] = (ushort)(i / 6 * 100 + i % 6);
            // Columns 1 to 3 of rows 1 and 2.
            Rectangle roi = new Rectangle(1, 1, 3, 2);
            // Pinned so the buffer's address stays fixed while the reader copies from it; it is
            // freed in finally.
            GCHandle pin = GCHandle.Alloc(frame, GCHandleType.Pinned);
            try
            {
                IImage image = new ImageReader().CreateImageFromUshortBuffer(new Size(6, 4), 16, ImageKind.GrayScale, roi, flipX, flipY, pin.AddrOfPinnedObject());
                Assert.Equal(3, image.Width);
                Assert.Equal(2, image.Height);
                // The image is stored bottom-up, so flipY keeps the frame upright.
                for (int r = 0; r < 2; r++)
                    for (int c = 0; c < 3; c++)
                    {
                        // Unflipped, image row 0 is the region's bottom row 2, so pixel (0, 0)
                        // reads 201. With flipX, column 0 comes from column 3, giving 203.
                        int row = flipY ? roi.Top + r : roi.Bottom - 1 - r;
                        int col = flipX ? roi.Right - 1 - c : roi.Left + c;
                        Assert.Equal(row * 100 + col, image.GetData(r, c));
                    }
                // A region starting at column 4 with width 3 ends at column 7, past the 6-pixel
                // frame, and is refused.
                Assert.Throws<ImageException>(() => new ImageReader().CreateImageFromUshortBuffer(new Size(6, 4), 16, ImageKind.GrayScale, new Rectangle(4, 0, 3, 2), flipX, flipY, pin.AddrOfPinnedObject()));
            }
            finally
            {
                pin.Free();
            }
        }

        [Theory]
        [InlineData(8)]
        [InlineData(16)]
        public void MaximumIntensityIsTheLargestPixel(int bpp)
        {
            IImage image = Pixels.Pattern(bpp, 5, 4);
            int top = bpp == 8 ? 250 : 60000;
            image.SetData(top, 1, 2);
            Assert.Equal((uint)top, image.GetMaximumIntensity());
        }

        [Theory]
        [InlineData(8)]
        [InlineData(24)]
        public void WritesOutsideTheImageAreDropped(int bpp)
        {
            IImage image = Pixels.Pattern(bpp, 4, 3);
            IImage copy = (IImage)image.Clone();
            // The last write addressed pixel (2, 3); a row equal to the height must not land there.
            if (bpp == 8)
                image.SetData(99, 3, 0);
            else
            {
                // For 24 bits, each channel gets one write out of range: row 3 equals the height,
                // column 4 equals the width, and row -1 lies above the image.
                image.SetRedData(99, 3, 0);
                image.SetGreenData(99, 0, 4);
                image.SetBlueData(99, -1, 0);
            }
            Pixels.Same(copy, image);
        }

        [Fact]
        public void SixteenBitPastedIntoColourKeepsTheTopByte()
        {
            IImage grey = Pixels.Pattern(16, 2, 2);
            IImage rgb = new ImageReader().CreateImage(2, 2, 24, ImageKind.RGB);
            // Each colour channel keeps the high byte of the 16-bit value, so 0x1234 becomes 0x12.
            rgb.Paste(grey, new Rectangle(0, 0, 2, 2));
            for (int r = 0; r < 2; r++)
                for (int c = 0; c < 2; c++)
                {
                    Assert.Equal(grey.GetData(r, c) >> 8, rgb.GetRedData(r, c));
                    Assert.Equal(grey.GetData(r, c) >> 8, rgb.GetBlueData(r, c));
                }
        }

        [Fact]
        public void IteratorResetKeepsTheChannelOffsets()
        {
            IImage image = new ImageReader().CreateImage(2, 2, 48, ImageKind.RGB);
            image.SetRedData(1000, 1, 1);
            image.SetGreenData(2000, 1, 1);
            // After Reset, RedDataRef and GreenDataRef must still point at the separate 16-bit
            // values of one 48-bit pixel.
            ImageDataIterator iterator = new ImageDataIterator((ImageData)image.Data);
            iterator.Reset();
            Assert.Equal(1000, Marshal.ReadInt16(iterator.RedDataRef(1, 1)));
            Assert.Equal(2000, Marshal.ReadInt16(iterator.GreenDataRef(1, 1)));
        }

        [Theory]
        [InlineData(8)]
        [InlineData(16)]
        public void ResizeInterpolatesBetweenPixels(int bpp)
        {
            IImage image = Pixels.Pattern(bpp, 3, 3);
            IImage copy = (IImage)image.Clone();
            // 3x3 becomes 5x5 with interpolation on, so source pixel (r, c) lands at (2r, 2c).
            image.Resize(new Size(5, 5), true);
            // The clone made before the resize must still match a fresh pattern.
            Pixels.Same(Pixels.Pattern(bpp, 3, 3), copy);
            Assert.Equal(5, image.Width);
            Assert.Equal(5, image.Height);
            // Rows and columns 4 exist only after the resize: the pixel access must follow it.
            for (int r = 0; r < 5; r += 2)
                for (int c = 0; c < 5; c += 2)
                    Assert.Equal(Pixels.Grey(bpp, r / 2, c / 2), image.GetData(r, c));
            // Pixel (2, 3) lies half-way between source pixels (1, 1) and (1, 2). Values 10 and
            // 21, for example, give 16, and one lower is also accepted.
            int between = (Pixels.Grey(bpp, 1, 1) + Pixels.Grey(bpp, 1, 2) + 1) / 2;
            Assert.InRange(image.GetData(2, 3), between - 1, between);
        }

        [Theory]
        [InlineData(8)]
        [InlineData(16)]
        public void CompositeOfThreeGreyImagesSplitsBackIntoChannels(int bpp)
        {
            IImage red = Pixels.Pattern(bpp, 4, 3);
            IImage green = Pixels.Pattern(bpp, 4, 3);
            IImage blue = Pixels.Pattern(bpp, 4, 3);
            // Green is inverted and blue's row 1 is rewritten as 0, 7, 14, 21, so the three planes
            // hold different values.
            green.Invert(bpp == 8 ? 255 : 65535);
            blue.Resize(new Size(4, 3), false);
            for (int c = 0; c < 4; c++)
                blue.SetData(7 * c, 1, c);

            IImage rgb = CompositeImage.Create(red, green, blue);
            Assert.Equal(bpp * 3, rgb.BitsPerPixel);
            Assert.Equal(ImageKind.RGB, rgb.Kind);
            for (int r = 0; r < 3; r++)
                for (int c = 0; c < 4; c++)
                {
                    Assert.Equal(red.GetData(r, c), rgb.GetRedData(r, c));
                    Assert.Equal(green.GetData(r, c), rgb.GetGreenData(r, c));
                    Assert.Equal(blue.GetData(r, c), rgb.GetBlueData(r, c));
                }

            Pixels.Same(green, ExtractChannels.ExtractChannel(rgb, ExtractionChannel.Green));
            Pixels.Same(blue, ExtractChannels.ExtractChannel(rgb, ExtractionChannel.Blue));
        }

        [Fact]
        public void CompositeWithOffsetsKeepsTheOverlap()
        {
            IImage red = Pixels.Pattern(8, 4, 3);
            IImage green = Pixels.Pattern(16, 4, 3);
            // Planes of different bit depths, 8 and 16, give no composite.
            Assert.Null(CompositeImage.Create(red, green, null));

            green = Pixels.Pattern(8, 4, 3);
            IImage blue = Pixels.Pattern(8, 4, 3);
            // Each offset places an image's top-left corner in a shared frame. Red covers x 0 to 3
            // and y 0 to 2, green x 1 to 4, and blue y 1 to 3, so the overlap is x 1 to 3 by y 1
            // to 2, which is 3 by 2.
            IImage rgb = CompositeImage.Create(red, new Point(0, 0), green, new Point(1, 0), blue, new Point(0, 1));
            Assert.Equal(new Size(3, 2), new Size(rgb.Width, rgb.Height));
            for (int r = 0; r < 2; r++)
                for (int c = 0; c < 3; c++)
                {
                    // Composite pixel (0, 0) sits at shared point (1, 1), which is red's (1, 1),
                    // green's (1, 0) and blue's (0, 1).
                    Assert.Equal(red.GetData(r + 1, c + 1), rgb.GetRedData(r, c));
                    Assert.Equal(green.GetData(r + 1, c), rgb.GetGreenData(r, c));
                    Assert.Equal(blue.GetData(r, c + 1), rgb.GetBlueData(r, c));
                }
        }
    }
}
