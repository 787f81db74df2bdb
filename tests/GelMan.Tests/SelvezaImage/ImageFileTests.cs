/*
 * Checks that images written by ImageWriter are read back by ImageReader with the same pixels. It
 * covers three sources: a file path, a byte buffer or stream, and a pinned pointer. TIFF must come
 * back exactly and JPEG within a small tolerance. Test images come from Pixels.Pattern and are
 * compared with Pixels.Same. Each test deletes its temporary file in a finally block, so a failed
 * assertion leaves nothing behind. Other tests check that a stream giving short reads is still
 * read whole, and that bytes which are no image raise the library's exceptions.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using SELVEZA.Image;
using SELVEZA.Image.Exceptions;
using Xunit;

namespace GelMan.Tests.SelvezaImage
{
    public class ImageFileTests
    {
        private static string TempFile(string name)
        {
            // The GUID in "N" form (32 hex digits, no hyphens) keeps concurrent tests apart, and
            // the suffix carries the extension that is all that differs between the TIFF and JPEG
            // saves.
            return Path.Combine(Path.GetTempPath(), "selveza-" + Guid.NewGuid().ToString("N") + name);
        }

        [Theory]
        [InlineData(8)]
        [InlineData(16)]
        [InlineData(24)]
        public void TiffRoundTripsThroughFileBufferAndPointer(int bpp)
        {
            IImage image = Pixels.Pattern(bpp, 5, 3);
            string path = TempFile(".tif");
            try
            {
                Assert.True(new ImageWriter().Save(image, path, false));
                IImage fromFile = new ImageReader().Load(path);
                Pixels.Same(image, fromFile);
                Assert.Equal(path, fromFile.FileName);
                // 8- and 16-bit patterns load back as GrayScale and 24-bit as RGB, so the kind is
                // rebuilt from the file rather than assumed.
                Assert.Equal(bpp == 24 ? ImageKind.RGB : ImageKind.GrayScale, fromFile.Kind);
            }
            finally
            {
                File.Delete(path);
            }

            byte[] buffer;
            // The buffer overload takes the format explicitly, since there is no extension to go
            // by.
            Assert.True(new ImageWriter().Save(image, out buffer, ImageFormat.Tiff));
            Pixels.Same(image, new ImageReader().Load(new MemoryStream(buffer)));

            // The pointer overload has no length: the TIFF's extent comes from its directory.
            GCHandle pin = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                Pixels.Same(image, new ImageReader().Load(pin.AddrOfPinnedObject()));
            }
            finally
            {
                // Freed in finally so that a failing comparison does not leave the buffer pinned.
                pin.Free();
            }
        }

        /// <summary>A stream that hands out at most 7 bytes per Read, like a network stream.</summary>
        private class TrickleStream : MemoryStream
        {
            public TrickleStream(byte[] data) : base(data) { }

            public override int Read(byte[] buffer, int offset, int count)
            {
                // Caps every read at 7 bytes, so a reader that takes one Read as the whole stream
                // would get a truncated image.
                return base.Read(buffer, offset, Math.Min(count, 7));
            }
        }

        [Fact]
        public void LoadReadsAWholeStreamInPieces()
        {
            IImage image = Pixels.Pattern(16, 5, 3);
            byte[] buffer;
            Assert.True(new ImageWriter().Save(image, out buffer, ImageFormat.Tiff));
            // Left at its end, as after writing the image into it.
            TrickleStream stream = new TrickleStream(buffer);
            // A single Read from here returns 0, so Load has to reach the data itself rather than
            // read on from the current position.
            stream.Position = stream.Length;
            Pixels.Same(image, new ImageReader().Load(stream));
        }

        [Fact]
        public void LoadRejectsDataThatIsNoImage()
        {
            // Five arbitrary bytes are refused with ImageException, while a recognisable header
            // over bad content gives the more specific ImageIOException.
            Assert.Throws<ImageException>(() => new ImageReader().Load(new byte[] { 1, 2, 3, 4, 5 }));
            // A TIFF signature followed by a broken directory.
            Assert.Throws<ImageIOException>(() => new ImageReader().Load(new byte[] { 0x49, 0x49, 42, 0, 0xFF, 0xFF, 0, 0 }));
        }

        [Theory]
        [InlineData(8)]
        [InlineData(16)]
        [InlineData(24)]
        public void JpegSavesAndLoadsBack(int bpp)
        {
            IImage image = Pixels.Pattern(bpp, 16, 8);
            string path = TempFile(".jpg");
            try
            {
                Assert.True(new ImageWriter().Save(image, path, false));
                IImage loaded = new ImageReader().Load(path);
                // 16-bit images are written as 8-bit grey (top byte).
                IImage expected = image;
                // Expected values are the 16-bit ones shifted right by 8, e.g. Grey(16, 1, 6) =
                // 18300 becomes 18300 >> 8 = 71.
                if (bpp == 16)
                {
                    expected = new ImageReader().CreateImage(16, 8, 8, ImageKind.GrayScale);
                    for (int r = 0; r < 8; r++)
                        for (int c = 0; c < 16; c++)
                            expected.SetData(image.GetData(r, c) >> 8, r, c);
                }
                // Lossy even at quality 100.
                Pixels.Same(expected, loaded, 6);
                Assert.Equal(bpp == 24 ? ImageKind.RGB : ImageKind.GrayScale, loaded.Kind);

                byte[] bytes = File.ReadAllBytes(path);
                GCHandle pin = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                try
                {
                    // The JPEG pointer load also has no length and must match the file load within
                    // the same tolerance.
                    Pixels.Same(expected, new ImageReader().Load(pin.AddrOfPinnedObject()), 6);
                }
                finally
                {
                    pin.Free();
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
