using Prinetix.LevelsLogic;
using Xunit;

namespace GelMan.Tests.UI
{
    public class HistoRemapTests
    {
        [Fact]
        public void LevelsClipBelowBlackAboveWhiteAndBendMidTonesByGamma()
        {
            byte[] orig = { 0, 50, 100, 150, 200, 255 };
            byte[] mod = new byte[orig.Length];

            new HistoRemap().RemapImageArray(orig, mod);
            Assert.Equal(orig, mod);

            new HistoRemap { BlackPoint = 50, WhitePoint = 150 }.RemapImageArray(orig, mod);
            Assert.Equal(new byte[] { 0, 0, 128, 255, 255, 255 }, mod);

            new HistoRemap { BlackPoint = 50, WhitePoint = 150, Gamma = 2.0 }.RemapImageArray(orig, mod);
            Assert.Equal(180, mod[2]);
        }
    }
}
