/*
 * Checks the manual display levels. Black maps to 0 and white to 255, values between are stretched
 * linearly, and gamma then shapes the result.
 */
using System.Drawing;
using System.Linq;
using Prinetix.Imaging.Processing;
using SELVEZA.Image;
using Xunit;

namespace GelMan.Tests.ImagingSystem
{
    public class UpdateImageTests
    {
        [Fact]
        public void WithoutAutoContrastTheManualLevelsStretchBlackToWhiteThroughGamma()
        {
            IImage image = new ImageReader().CreateImage(4, 1, 16, ImageKind.GrayScale);
            int[] levels = { 100, 300, 500, 1000 };
            for (int col = 0; col < levels.Length; col++)
                image.SetData(levels[col], 0, col);
            var state = new AcquireState { AutoContrast = false, BlackValue = "100", WhiteValue = "500" };

            using (Bitmap bitmap = new UpdateImage().UpdateDisplayImage(image, state))
            {
                // (300 − 100) / (500 − 100) × 255 = 127.5 gives 128, while 1000 clips to 255.
                Assert.Equal(new[] { 0, 128, 255, 255 }, new[] { 0, 1, 2, 3 }.Select(c => (int)bitmap.GetPixel(c, 0).R));
            }

            state.GammaValue = "2";
            using (Bitmap bitmap = new UpdateImage().UpdateDisplayImage(image, state))
            {
                // Gamma 2 lifts the half-way level: 0.5^(1/2) × 255 ≈ 180.
                Assert.Equal(180, bitmap.GetPixel(1, 0).R);
            }
        }
    }
}
