/*
 * Runs MediaInfoLib on small media files that TestMedia writes into a temp folder owned by the
 * test instance; Dispose deletes the folder. xUnit builds a new instance for each test, so every
 * test gets a fresh folder and sets the analyser program again. The cases cover a transport
 * stream, DVD and BD folders, an ISO image, missing paths, and the duration and channel helpers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using MediaInfoLib;
using Utils;
using Xunit;
using MI = MediaInfoLib.MediaInfoLib;

namespace BackEnd.Tests.MediaInfo
{
    [Collection("Global")]
    public class MediaInfoLibTests : IDisposable
    {
        /// <summary>
        /// The GUID gives each instance its own folder, so tests never see each other's files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "mediainfo-" + Guid.NewGuid().ToString("N"));

        public MediaInfoLibTests()
        {
            // Debian's mediainfo is the analyser here; on Windows the setting keeps "MediaInfo.exe".
            Preferences.Settings.MediaInfoProgram = "/usr/bin/mediainfo";
            Directory.CreateDirectory(folder);
        }

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void GetMediaInfo_OfAVideoFile_ReadsGeneralVideoAndAudio()
        {
            // With lastSecond 95 the last frames sit 95 s after the first ones, which gives the
            // expected 95-second duration.
            string file = TestMedia.Write(Path.Combine(folder, "film.ts"), TestMedia.TransportStream(false, 95));

            MediaObj media = MI.GetMediaInfo(file);

            Assert.Equal(95, media.general.GetInSeconds());
            Assert.Equal(new FileInfo(file).Length, media.general.fileSize);
            Assert.Equal("MPEG-TS", media.general.format);
            Assert.Equal(576, media.video.height);
            // TransportStream(false, ...) writes interlaced frames, hence "i".
            Assert.Equal("i", media.video.GetScanType());
            MediaAudioObj audio = Assert.Single(media.audioList);
            Assert.Equal("Dolby Digital", audio.format);
            Assert.Equal("5.1", audio.GetChannelSetup());
            Assert.Equal("de", audio.language);
        }

        [Fact]
        public void GetMediaInfo_OfADvdFolder_UsesThePartWithAudio()
        {
            string videoTs = Path.Combine(folder, "VIDEO_TS");
            // The menu's backup file comes first and has no audio.
            TestMedia.Write(Path.Combine(videoTs, "VIDEO_TS.BUP"), Encoding.ASCII.GetBytes("DVDVIDEO-VMG".PadRight(512, '\0')));
            // The VOB carries both video and audio, so it is the part whose values must be
            // reported.
            TestMedia.Write(Path.Combine(videoTs, "VTS_01_1.VOB"), TestMedia.ProgramStream());

            MediaObj media = MI.GetMediaInfo(videoTs);

            Assert.Equal("VOB", media.general.fileExtension);
            Assert.Equal(576, media.video.height);
            Assert.Equal("Dolby Digital", Assert.Single(media.audioList).format);
        }

        [Fact]
        public void GetMediaInfo_OfABdFolderUnderTwoMinutes_TakesTheDurationOfTheLargestStream()
        {
            string bdmv = Path.Combine(folder, "BDMV");
            TestMedia.Write(Path.Combine(bdmv, "STREAM", "00000.m2ts"), TestMedia.TransportStream(true, 0, true));
            // 00000 holds only the frames at 1 s, while 00001 runs on to 150 s. The folder's
            // duration must come from the larger stream.
            TestMedia.Write(Path.Combine(bdmv, "STREAM", "00001.m2ts"), TestMedia.TransportStream(true, 150, true));

            MediaObj media = MI.GetMediaInfo(bdmv);

            Assert.Equal(150, media.general.GetInSeconds());
            Assert.Equal("p", media.video.GetScanType());
            Assert.Equal("de", Assert.Single(media.audioList).language);
        }

        [Fact]
        public void GetMediaInfoFromIso_ReadsTheImage_WhichGetMediaInfoRejectsWithoutAudioAndVideo()
        {
            TestMedia.Write(Path.Combine(folder, "disc", "film.ts"), TestMedia.TransportStream(false, 0));
            string iso = Path.Combine(folder, "disc.iso");
            // Builds an ISO image containing one short transport stream and waits for the process
            // to finish before reading it.
            Process.Start(new ProcessStartInfo("genisoimage", $"-quiet -o \"{iso}\" \"{Path.Combine(folder, "disc")}\"") { UseShellExecute = false }).WaitForExit();

            var media = (MediaObj)MI.GetMediaInfoFromIso(iso);

            Assert.Equal("ISO 9660", media.general.format);
            Assert.Equal(new FileInfo(iso).Length, media.general.fileSize);
            // Read as a plain file, the same image gives null.
            Assert.Null(MI.GetMediaInfo(iso));
        }

        [Fact]
        public void GetMediaInfo_OfAMissingFile_GivesNull()
        {
            Assert.Null(MI.GetMediaInfo(Path.Combine(folder, "missing.ts")));
            Assert.Null(MI.GetMediaInfoFromIso(Path.Combine(folder, "missing.iso")));
        }

        [Fact]
        public void GetInMinutesAndGetChannelSetup_FollowTheirRules()
        {
            // One hour and 32 minutes gives 92; the seconds and the frame count after ';' are
            // dropped.
            Assert.Equal(92, new MediaGeneralObj { duration = "01:32:07;12" }.GetInMinutes());
            // A duration that cannot be parsed gives 0.
            Assert.Equal(0, new MediaGeneralObj { duration = "n/a:x:y" }.GetInMinutes());
            Assert.Equal("2", new MediaAudioObj { channels = "2" }.GetChannelSetup());
        }
    }
}
