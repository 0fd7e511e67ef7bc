/*
 * Checks CameraHelper's export and join on clips made with ffmpeg, and Utils' free-space and
 * expected-recording-time figures. Media.Clip writes a red second followed by a blue one, so the
 * first frame's red level shows where a cut begins. Failing cases must return false and leave no
 * output file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ScreenRecorderPlus.Core.Configs;
using ScreenRecorderPlus.Core.Record;
using ScreenRecorderPlus.Core.Utils;
using Xunit;

namespace ScreenRecorderPlus.Tests.Core
{
    [Collection("Core")]
    public class VideoFileTests
    {
        [Fact]
        public void ExportVideoCutsThePartFromStartForLength()
        {
            string dir = Media.TempDir();
            string input = Media.Clip(dir, "in.mp4", "red", "blue");
            string output = Path.Combine(dir, "part.mp4");

            // A start of 1.2 s with a length of 0.5 s lies wholly inside the blue second.
            Assert.True(CameraHelper.ExportVideo(input, TimeSpan.FromSeconds(1.2), TimeSpan.FromSeconds(0.5), output));

            // About 0.5 s, with slack for cutting at keyframes.
            Assert.InRange(Media.Duration(output), 0.4, 0.65);
            Assert.True(Media.FirstFrameRed(output) < 60); // starts in the blue second
        }

        [Fact]
        public void ExportVideoOfAMissingFileFails()
        {
            string dir = Media.TempDir();
            Assert.False(CameraHelper.ExportVideo(Path.Combine(dir, "none.mp4"), TimeSpan.Zero, TimeSpan.FromSeconds(1), Path.Combine(dir, "out.mp4")));
        }

        [Fact]
        public async Task CombineVideoFailsWhenASegmentIsMissing()
        {
            string dir = Media.TempDir();
            var segments = new List<RecorderChanneTimesModel>
            {
                new RecorderChanneTimesModel { CurrentFilePath = Media.Clip(dir, "a.mp4", "red") },
                new RecorderChanneTimesModel { CurrentFilePath = Path.Combine(dir, "gone.mp4") },
            };
            string output = Path.Combine(dir, "out.mp4");
            // One missing segment fails the whole join instead of giving a shorter video.
            Assert.False(await CameraHelper.CombineVideo(segments, output));
            Assert.False(File.Exists(output));
        }

        [Fact]
        public void FreeSpaceAndExpectedHoursFollowTheDriveAndQuality()
        {
            string root = Path.GetPathRoot(Media.TempDir());
            double freeGb = Utils.GetHardDiskSpace(root);
            Assert.True(freeGb > 0);

            // Expected hours are the free bytes times 8, divided by the bitrate and by 3600.
            RecordingConfig.VideoQuality = 0; // original: 44236800 bit/s
            double originalHours = Utils.GetExpectedTime(root);
            // For example, 10 GB gives 10 * 2^30 * 8 / 44236800 / 3600, about 0.54 hours.
            double expected = freeGb * 1024 * 1024 * 1024 * 8 / 44236800 / 3600;
            Assert.InRange(originalHours, expected * 0.99 - 0.1, expected * 1.01 + 0.1);
            // 44236800 / 1536000 = 28.8; the slack covers free space changing between the calls.
            RecordingConfig.VideoQuality = 4; // lowest: 1536000 bit/s, 28.8 times longer
            Assert.InRange(Utils.GetExpectedTime(root), originalHours * 28.8 * 0.99 - 3, originalHours * 28.8 * 1.01 + 3);
            // Put back the default quality that other tests expect.
            RecordingConfig.VideoQuality = 2;
        }

        [Fact]
        public void FreeSpaceOfAnUnreadableDriveIsZero()
        {
            // A root that cannot be read gives 0 rather than throwing.
            Assert.Equal(0, Utils.GetHardDiskSpace("Q:\\"));
        }
    }
}
