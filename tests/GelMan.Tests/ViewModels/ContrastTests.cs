/*
 * Checks that an 8-bit document's histogram and contrast settings use the 8-bit range, and that
 * resetting contrast restores 0, 255 and gamma 1.
 */
using Prinetix.GelMan.ViewModels;
using SELVEZA.Image;
using Xunit;

namespace GelMan.Tests.ViewModels
{
    public class ContrastTests
    {
        [Fact]
        public void EightBitDocumentShowsItsHistogramAndResetsToItsFullRange()
        {
            IImage image = new ImageReader().CreateImage(4, 2, 8, ImageKind.GrayScale);
            image.SetData(255, 0, 0);
            var doc = new ImageViewModel(null, image, null, "gel");

            doc.ShowHistogram = true;
            Assert.Equal(256, doc.Histogram.Length);
            Assert.Equal(100.0, doc.Histogram[0]);
            // Of 8 pixels, seven are 0 and one is 255; bins scale so the largest is 100, making
            // bin 255 100 / 7 ≈ 14.29.
            Assert.Equal(100.0 / 7, doc.Histogram[255], 6);

            doc.BlackValue = 10;
            doc.WhiteValue = 50;
            doc.GammaValue = 2;
            doc.BlackWhiteGammaCommand();
            Assert.Equal("50", doc.AcquireState.WhiteValue);

            doc.ResetContrastCommand.Execute(null);
            Assert.Equal(new[] { "0", "255", "1" }, new[] { doc.AcquireState.BlackValue, doc.AcquireState.WhiteValue, doc.AcquireState.GammaValue });
            Assert.Equal(0, doc.BlackValue);
            // Reset also turns automatic contrast off.
            Assert.False(doc.AcquireState.AutoContrast);
        }
    }
}
