/*
 * Checks settings logic that needs no hardware. This covers how a channel keeps its exposure time
 * and its minute, second and millisecond parts in step, and how its per-frame times follow the
 * frame count and the selected frame. It also covers how the master library indexes files found in
 * a folder.
 */
using System.IO;
using Prinetix.GelMan.ViewModels;
using Prinetix.ImagingSystem;
using Xunit;

namespace GelMan.Tests.ImagingSystem
{
    public class SettingsTests
    {
        [Fact]
        public void ExposureTimeAndItsSplitStayInStep()
        {
            var channel = new ImageChannelSettings();
            channel.ExposureTime = 75.4;
            // 75.4 s splits into 1 min, 15 s and 400 ms.
            Assert.Equal(new[] { 1, 15, 400 }, new[] { channel.TimeMinutes, channel.TimeSeconds, channel.TimeMilliseconds });
            channel.ExposureTime = 2.9999;
            // 2.9999 s rounds to 3000 ms and carries into the seconds, giving 0, 3, 0 rather than
            // 2 s and 999 ms.
            Assert.Equal(new[] { 0, 3, 0 }, new[] { channel.TimeMinutes, channel.TimeSeconds, channel.TimeMilliseconds });
            channel.TimeMinutes = 2;
            channel.TimeSeconds = 5;
            channel.TimeMilliseconds = 250;
            // Writing the parts rebuilds the total: 2 × 60 + 5 + 0.25 = 125.25.
            Assert.Equal(125.25, channel.ExposureTime, 6);
        }

        [Fact]
        public void CaptureFramesFollowTheFrameCountAndSelection()
        {
            var channel = new ImageChannelSettings { ExposureTime = 1.5 };
            channel.NumCaptureFrames = 3;
            Assert.Equal(3, channel.CaptureFrames.Count);
            Assert.All(channel.CaptureFrames, f => Assert.Equal(1.5, f.ExposureTime));
            channel.SelectedFrameNumber = 3;
            // With frame 3 selected, ExposureTime edits only that frame.
            channel.ExposureTime = 4;
            Assert.Equal(new[] { 1.5, 1.5, 4.0 }, new[] { channel.CaptureFrames[0].ExposureTime, channel.CaptureFrames[1].ExposureTime, channel.CaptureFrames[2].ExposureTime });
            channel.SelectedFrameNumber = 1;
            Assert.Equal(1.5, channel.ExposureTime);
            channel.SelectedFrameNumber = 3;
            // A count of zero leaves one frame, and the selection falls back to frame 1.
            channel.NumCaptureFrames = 0;
            Assert.Single(channel.CaptureFrames);
            Assert.Equal(1, channel.SelectedFrameNumber);
            // The clone's frames are separate from the original's, so editing the copy leaves
            // frame 0 at 1.5.
            var copy = (ImageChannelSettings)channel.Clone();
            copy.ExposureTime = 9;
            Assert.Equal(1.5, channel.CaptureFrames[0].ExposureTime);
        }

        [Fact]
        public void MasterLibraryIndexesFlatFilesByFilterAndLight()
        {
            string folder = Path.Combine(Path.GetTempPath(), "GelManTests", Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            // Empty files suffice here: both count as masters, but only the flat enters
            // FlatDictionary.
            File.WriteAllText(Path.Combine(folder, "Flat_2x3.tif"), "");
            File.WriteAllText(Path.Combine(folder, "Dark_1.tif"), "");
            var library = new MasterLibrary(folder);
            library.LoadLibraryInfo();
            Assert.Equal(2, library.AllMasterFiles.Count);
            Assert.Equal(new[] { MasterLibrary.FlatKey(2, 3) }, library.FlatDictionary.Keys);
            File.Delete(Path.Combine(folder, "Flat_2x3.tif"));
            // Reloading rebuilds the index, so the deleted flat drops out.
            library.LoadLibraryInfo();
            Assert.Empty(library.FlatDictionary);
        }
    }
}
