/*
 * Reads recording metadata from an .arcml XML file named after the recording id, and reads track
 * durations from wave files built on the fly. Wave writes a minimal PCM file of a chosen length in
 * seconds, into a new temporary folder on each call, so the two files in the duration test never
 * collide.
 */
using System;
using System.IO;
using System.Text;
using global::Utils;
using global::Utils.MI;
using Xunit;

namespace BackEnd.Tests.Utils
{
    public class MediaTests
    {
        [Fact]
        public void RecordingMetadataIsReadFromItsArcmlFile()
        {
            var folder = UtilsEnv.TempFolder();
            File.WriteAllText(Path.Combine(folder, "4711.arcml"),
                "<?xml version=\"1.0\"?><RecordingMetadata><Title>A Film</Title><Description>About it</Description>" +
                "<Genre><string>Drama</string><string>Crime</string></Genre><PublishedDate>2020-05-04T00:00:00</PublishedDate>" +
                "<Season>2</Season><Episode>7</Episode></RecordingMetadata>");

            // The id picks the file id + ".arcml" in the folder. The string elements of Genre
            // become an array, and the date and number elements are parsed to their types. An id
            // without a file gives null.
            var metadata = RecordingMetadata.ReadXML(folder, "4711");
            Assert.Equal("A Film", metadata.Title);
            Assert.Equal("About it", metadata.Description);
            Assert.Equal(new[] { "Drama", "Crime" }, metadata.Genre);
            Assert.Equal(new DateTime(2020, 5, 4), metadata.PublishedDate);
            Assert.Equal(2, metadata.Season);
            Assert.Equal(7, metadata.Episode);
            Assert.Null(RecordingMetadata.ReadXML(folder, "4712"));
        }

        /// <summary>
        /// A mono 8-bit PCM wave file at 1000 samples a second.
        /// </summary>
        static string Wave(int seconds)
        {
            var file = Path.Combine(UtilsEnv.TempFolder(), "sound.wav");
            // One byte per sample at 1000 samples a second, so the data is seconds × 1000 bytes of
            // silence.
            var samples = 1000 * seconds;
            using (var writer = new BinaryWriter(File.Create(file), Encoding.ASCII))
            {
                // Char arrays are written as raw ASCII bytes. Writing the strings themselves would
                // put a length prefix before them.
                writer.Write("RIFF".ToCharArray());
                // The RIFF size counts the 36 header bytes after this field plus the sample data.
                writer.Write(36 + samples);
                writer.Write("WAVEfmt ".ToCharArray());
                writer.Write(16);
                // Format chunk: PCM, one channel, 1000 samples and 1000 bytes a second, one byte
                // per sample frame, 8 bits.
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(1000);
                writer.Write(1000);
                writer.Write((short)1);
                writer.Write((short)8);
                writer.Write("data".ToCharArray());
                writer.Write(samples);
                writer.Write(new byte[samples]);
            }
            return file;
        }

        [Fact]
        public void TrackDurationIsReadThroughTheMediaInfoLibrary()
        {
            // 3690 s is 1 h 1 min 30 s and reads as 1:01:00, and 90 s reads as 0:01:00, so the
            // seconds are dropped.
            Assert.Equal(new TimeSpan(1, 1, 0), MIAnalyser.GetTrackDuration(Wave(3690)));
            // Hours and minutes only; a missing file reads as zero.
            Assert.Equal(new TimeSpan(0, 1, 0), MIAnalyser.GetTrackDuration(Wave(90)));
            Assert.Equal(TimeSpan.Zero, MIAnalyser.GetTrackDuration("/no/such/file.wav"));
        }
    }
}
