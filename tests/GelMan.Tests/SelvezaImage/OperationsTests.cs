/*
 * Exercises the image operations. SaturationMap builds a bit mask of pixels at or above a
 * threshold, saves and loads it, and paints it back. ChannelHistogram gives counts, extremes, an
 * average and clip levels. The tonal and colour-tonal settings classes are checked for how they
 * store, order, mirror, copy and compare black, white, gamma and auto-level values. Images come
 * from Pixels.Pattern, so every expected value can be worked out from Pixels.Grey.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SELVEZA.Image;
using SELVEZA.Image.Operations;
using Xunit;
using Channels = SELVEZA.Image.Operations.ColorTonalAdjustment.Channels;

namespace GelMan.Tests.SelvezaImage
{
    public class OperationsTests
    {
        [Fact]
        public void SaturationMapMarksAndPaintsPixelsAtThreshold()
        {
            // 9 columns: each mask row takes two bytes.
            IImage image = Pixels.Pattern(16, 9, 3);
            // Grey(16, 1, 6) = 9000 + 9000 + 300 = 18300, so only pixels of at least 18300 count
            // as saturated.
            int threshold = Pixels.Grey(16, 1, 6);
            SaturationMap map = new SaturationMap(image, threshold);
            Assert.True(map.IsSaturated);
            // 3 rows of two bytes each give 6 mask bytes.
            Assert.Equal(2 * 3, map.Saturation.Length);
            // Mask rows follow the stored (bottom-up) row order.
            for (int r = 0; r < 3; r++)
                for (int c = 0; c < 9; c++)
                    Assert.Equal(Pixels.Grey(16, r, c) >= threshold, map.IsPixelSaturated(image, c, 2 - r));

            string path = Path.Combine(Path.GetTempPath(), "selveza-" + Guid.NewGuid().ToString("N") + ".sat");
            try
            {
                Assert.True(map.Save(path));
                SaturationMap loaded = new SaturationMap();
                // Loading into a map built with no image must restore the exact mask bytes that
                // were saved.
                Assert.True(loaded.Load(path));
                Assert.Equal(map.Saturation, loaded.Saturation);
                // Paints every pixel marked in the loaded mask with 65535 and leaves the rest.
                loaded.ApplySaturation(image, 65535);
            }
            finally
            {
                File.Delete(path);
            }
            // Saturated pixels must now read 65535 and all others their original pattern value.
            for (int r = 0; r < 3; r++)
                for (int c = 0; c < 9; c++)
                    Assert.Equal(map.IsPixelSaturated(image, c, 2 - r) ? 65535 : Pixels.Grey(16, r, c), image.GetData(r, c));

            // A threshold of 65536, past the 16-bit range, is refused, and so is an 8-bit image.
            Assert.False(new SaturationMap().CreateMap(image, 65536));
            Assert.False(new SaturationMap().CreateMap(Pixels.Pattern(8, 2, 2), 1));
        }

        [Fact]
        public void SaturationMapAddedToFromLargerImageTakesItsSize()
        {
            int threshold = Pixels.Grey(16, 1, 6);
            SaturationMap map = new SaturationMap(Pixels.Pattern(16, 9, 3), threshold);
            IImage larger = Pixels.Pattern(16, 9, 4);
            // With the last argument false the map is added to rather than rebuilt, and it grows
            // to the larger image's 4 rows, 8 bytes.
            Assert.True(map.CreateMap(larger, threshold, false));
            Assert.Equal(2 * 4, map.Saturation.Length);
            // By the bottom-up order y 0 is image row 3, whose Grey value 27300 is above the 18300
            // threshold.
            Assert.True(map.IsPixelSaturated(larger, 0, 0));
        }

        [Fact]
        public void SixteenBitHistogramGivesAutoLevels()
        {
            ChannelHistogram histogram = new ChannelHistogram(65536);
            histogram[100] = 500;
            histogram[40000] = 496;
            histogram[60000] = 4;
            Assert.Equal(1000, histogram.PixelCount);
            Assert.Equal(100, histogram.MinLevel);
            Assert.Equal(60000, histogram.MaxLevel);
            // (50000 + 19840000 + 240000) / 1000 = 20130.
            Assert.Equal((500 * 100 + 496 * 40000 + 4 * 60000) / 1000, histogram.Average);

            // The default auto levels clip 0.4 % at each end.
            AutoLevelsAdjustment levels = new AutoLevelsAdjustment();
            // With White at 0.996 (0.4 % clipped) this is round(1000 × 0.004) = 4 pixels to cut
            // from the top.
            int count = (int)Math.Round(histogram.PixelCount * (1 - levels.White));
            // Cutting exactly the 4 pixels at 60000 gives level 40001, just above the 496 at
            // 40000, and count keeps the 4 that were cut.
            Assert.Equal(40001, histogram.FindLevel(ref count));
            Assert.Equal(4, count);
            // 500 = 496 + 4, so the given level itself is counted; past the last bin the count is
            // 0.
            Assert.Equal(500, histogram.CountAbove(40000));
            Assert.Equal(0, histogram.CountAbove(65536));
        }

        [Fact]
        public void HistogramAverageHoldsManyPixelsAtHighLevels()
        {
            ChannelHistogram histogram = new ChannelHistogram(65536);
            // 40000 × 60000 = 2.4e9 exceeds int.MaxValue, so the average must not overflow a
            // 32-bit sum.
            histogram[60000] = 40000;
            Assert.Equal(60000, histogram.Average);
        }

        [Fact]
        public void EqualAutoLevelsFindEachOtherInHashSet()
        {
            // Lookup needs equal values to give equal hash codes, not only Equals.
            HashSet<AutoLevelsAdjustment> set = new HashSet<AutoLevelsAdjustment> { new AutoLevelsAdjustment(0.01, 0.9) };
            Assert.True(set.Contains(new AutoLevelsAdjustment(0.01, 0.9)));
        }

        [Fact]
        public void TonalSettingsKeepLevelsInOrderAndMirrorForNegative()
        {
            TonalAdjustment tonal = new TonalAdjustment();
            // Whatever the third value is, Gamma ends up at TonalConfig.constGammaAdjust.
            tonal.Set(0.1, 0.8, 50);
            Assert.Equal(TonalConfig.constGammaAdjust, tonal.Gamma);
            tonal.SetAutoLevels(0.02, 0.05);
            // Mirroring maps black to 1 - white and white to 1 - black (0.1, 0.8 become 0.2, 0.9)
            // and swaps the two auto levels.
            tonal.SetNegative();
            Assert.True(tonal.Negative);
            Assert.Equal(0.2, tonal.Black, 6);
            Assert.Equal(0.9, tonal.White, 6);
            Assert.Equal(0.05, tonal.AutoBlack, 6);
            Assert.Equal(0.02, tonal.AutoWhite, 6);
            // Given the wrong way round, the smaller value becomes black.
            tonal.SetBlackWhite(0.7, 0.3);
            Assert.Equal(0.3, tonal.Black);

            ColorTonalAdjustment color = new ColorTonalAdjustment();
            color.SetBlackWhite(0.2, 0.7, Channels.ImageChannelRed);
            Assert.Equal(0.2, color.Black(Channels.ImageChannelRed));
            // Channels not set keep black 0.0.
            Assert.Equal(0.0, color.Black(Channels.ImageChannelGreen));
            color.SetOverallChangeDistributed(true);
            color.SetBlackWhite(0.1, 0.9);
            // A channel whose own black is above the old and new overall black keeps it.
            Assert.Equal(0.2, color.Black(Channels.ImageChannelRed));
            Assert.Equal(0.1, color.Black(Channels.ImageChannelGreen));
            Assert.Equal(0.9, color.White(Channels.ImageChannelBlue));
            color.SetGamma(2.0, Channels.ImageChannelGreen);
            Assert.Equal(2.0, color.Gamma(Channels.ImageChannelGreen));
            // Gamma applies to one channel only; others stay at 1.0.
            Assert.Equal(1.0, color.Gamma(Channels.ImageChannelRed));
        }

        [Fact]
        public void WholeTonalAdjustmentSetsAutoLevelsAndNegativeChange()
        {
            TonalAdjustment source = new TonalAdjustment();
            source.SetAutoLevels(0.02, 0.05);
            source.NegativeChange = true;
            ColorTonalAdjustment color = new ColorTonalAdjustment();
            // Without a channel the whole adjustment goes to the overall channel; with one it goes
            // to that channel.
            color.Set(source);
            Assert.Equal(0.02, color.AutoBlack(Channels.ImageChannelOverall), 6);
            Assert.Equal(0.05, color.AutoWhite(Channels.ImageChannelOverall), 6);
            Assert.True(color.NegativeChange(Channels.ImageChannelOverall));

            color = new ColorTonalAdjustment();
            color.Set(source, Channels.ImageChannelRed);
            Assert.Equal(0.02, color.AutoBlack(Channels.ImageChannelRed), 6);
            Assert.True(color.NegativeChange(Channels.ImageChannelRed));
        }

        [Fact]
        public void ColorTonalAdjustmentsWithEqualValuesAreEqual()
        {
            ColorTonalAdjustment color = new ColorTonalAdjustment();
            Assert.True(color.Equals(new ColorTonalAdjustment()));
            color.SetGamma(2.0, Channels.ImageChannelGreen);
            // The copy constructor must give a value that compares equal, including per-channel
            // gamma.
            Assert.True(color.Equals(new ColorTonalAdjustment(color)));
        }

        [Fact]
        public void CopyOverallToChannelsGivesEachChannelItsOwnValues()
        {
            ColorTonalAdjustment color = new ColorTonalAdjustment();
            color.SetBlackWhite(0.1, 0.9);
            // After the copy each channel holds 0.1 and 0.9 of its own, so changing red below
            // leaves green untouched.
            color.CopyOverallToChannels();
            color.SetBlackWhite(0.3, 0.8, Channels.ImageChannelRed);
            Assert.Equal(0.3, color.Black(Channels.ImageChannelRed));
            Assert.Equal(0.1, color.Black(Channels.ImageChannelGreen));
            Assert.Equal(0.9, color.White(Channels.ImageChannelGreen));
        }
    }
}
