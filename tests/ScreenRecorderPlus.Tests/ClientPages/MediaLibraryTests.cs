/*
 * Builds a recordings folder under a temp directory, holding a good clip, a truncated clip, an AVI
 * and .ts pieces. It checks how MediaLibraryPageViewModel lists recordings, flags broken ones and
 * keeps the new-file mark across a reload. It also checks that leftover temp recordings come
 * oldest first. The settings singleton is pointed at the temp directory first, because the library
 * reads its folders from DefaultPath.
 */
using System;
using System.IO;
using System.Linq;
using ScreenRecorderPlus.Client.Classes.ABTest;
using ScreenRecorderPlus.Client.ViewModels.MediaLibrary;
using ScreenRecorderPlus.Core.Configs;
using ScreenRecorderPlus.Tests.Core;
using Xunit;

namespace ScreenRecorderPlus.Tests.ClientPages
{
    [Collection("Core")]
    public class MediaLibraryTests
    {
        [Fact]
        public void LibraryListsRecordingsNewestFirstAndFlagsCutOffOnes()
        {
            string dir = Media.TempDir();
            SettingConfigSingletonProvider.ConfigPath = Path.Combine(dir, "settings.json");
            SettingConfigSingletonProvider.GetInstance.DefaultPath = dir;
            // Recordings sit under ScreenRecorderFiles in one folder per day; the Temp subfolder
            // holds export pieces.
            string day = Path.Combine(dir, "ScreenRecorderFiles", "20260101");
            Directory.CreateDirectory(Path.Combine(day, "Temp"));

            string good = Media.Clip(day, "10-00-00.mp4", "red", "blue");
            // A recording stopped before ffmpeg wrote its index at the end of the file.
            string cut = Path.Combine(day, "11-00-00.mp4");
            // Half the bytes of a valid clip, cut off where the recording would have stopped.
            File.WriteAllBytes(cut, File.ReadAllBytes(good).Take((int)new FileInfo(good).Length / 2).ToArray());
            string avi = Path.Combine(day, "12-00-00.avi");
            File.WriteAllText(avi, "RIFF");
            // The .ts pieces and the Temp folder's contents must not show up in the listing.
            File.WriteAllText(Path.Combine(day, "12-00-00.avi.ts"), "segment piece");
            File.WriteAllText(Path.Combine(day, "Temp", "0.mp4.ts"), "export piece");
            // Write times an hour apart fix the order instead of leaving it to creation timing.
            var t = new DateTime(2026, 1, 1, 10, 0, 0);
            File.SetLastWriteTime(good, t);
            File.SetLastWriteTime(cut, t.AddHours(1));
            File.SetLastWriteTime(avi, t.AddHours(2));

            var library = new MediaLibraryPageViewModel();
            var files = library.GetVideoFiles();

            // GetVideoFiles returns oldest first, while FilteredMediaFiles shows newest first.
            Assert.Equal(new[] { good, cut, avi }, files.Select(f => f.FullName));
            Assert.Equal(new[] { "12-00-00.avi", "11-00-00.mp4", "10-00-00.mp4" }, library.FilteredMediaFiles.Select(v => v.DisplayName));
            // Only the truncated mp4 is flagged; the AVI holding just four bytes is not.
            Assert.Equal(new[] { false, true, false }, library.FilteredMediaFiles.Select(v => v.IsBroken));

            // The new-file mark set after a stop survives the reload that follows it.
            library.FilteredMediaFiles[0].NewFilePrompt();
            File.Delete(cut);
            library.ReloadUI();
            Assert.Equal(new[] { "12-00-00.avi", "10-00-00.mp4" }, library.FilteredMediaFiles.Select(v => v.DisplayName));
            Assert.True(library.FilteredMediaFiles[0].IsNewFile);
        }

        [Fact]
        public void LeftoverTempRecordingsComeOldestFirst()
        {
            // A day folder of its own in the temp folder the recorder writes to (GetVideoPath).
            string temp = Path.Combine(PathUtils.CreateFileDirectoryIfNeed("ScreenRecorderFiles_temp"), "test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(temp);
            try
            {
                string older = Path.Combine(temp, "09-00-00.flv");
                string newer = Path.Combine(temp, "08-00-00.mp4");
                File.WriteAllText(older, "x");
                File.WriteAllText(newer, "x");
                File.WriteAllText(Path.Combine(temp, "08-00-00.mp4.ts"), "x");
                File.SetLastWriteTime(older, new DateTime(2000, 1, 1));
                File.SetLastWriteTime(newer, new DateTime(2000, 1, 2));

                // Filtered to this folder because the temp root may hold other leftovers.
                var mine = new MediaLibraryPageViewModel().GetCurrentTempVideoFiles()
                    .Where(f => f.DirectoryName == temp).Select(f => f.FullName);

                // The names sort the opposite way (09 before 08 by write time), so this order
                // comes only from write times; the .ts piece is left out.
                Assert.Equal(new[] { older, newer }, mine);
            }
            finally
            {
                Directory.Delete(temp, true);
            }
        }
    }
}
