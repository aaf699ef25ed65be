/*
 * These tests cover the metadata sources other than the nfo reader. deviceMeta builds Metas from a
 * FoundRecording, and GetMetaDataStudioHD imports .arcml files from TORBENIX folders beside
 * ArchiveFolder. torbenixStudioHd reads video tracks from a ts file and finds a Meta by
 * fingerprint or by external source id. WriteArcml writes a minimal RecordingMetadata file in
 * which only title, season and episode vary. The TmdbStub fixture is needed because the
 * external-source lookup queries the TMDB server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Database;
using DetectRecordings;
using GetMetaDataLib;
using Utils;
using Xunit;

namespace BackEnd.Tests.Meta
{
    [Collection("Global")]
    public class SourcesTests : IClassFixture<TmdbStub>
    {
        readonly SQLiteDatabase db;

        /// <summary>
        /// The fixture is not kept; asking for it makes xUnit start the server before these tests.
        /// </summary>
        public SourcesTests(TmdbStub stub) { db = MetaEnv.Db(); }

        static void WriteArcml(string folder, string id, string title, int season, int episode)
        {
            Directory.CreateDirectory(folder);
            // The file is named after the id, which is what the lookups match. Season 0 with
            // episode 0 marks a film.
            File.WriteAllText(Path.Combine(folder, id + ".arcml"),
                "<?xml version=\"1.0\"?>\n<RecordingMetadata><Title>" + title + "</Title><Description>About " + title +
                "</Description><Genre><string>Drama</string></Genre><Actors><string>Ada</string><string>Bruno</string></Actors>" +
                "<Directors><string>Dario</string></Directors><Fsk>12</Fsk><PublishedDate>2020-04-01T00:00:00</PublishedDate>" +
                "<Season>" + season + "</Season><Episode>" + episode + "</Episode></RecordingMetadata>");
        }

        [Fact]
        public void DeviceMeta_OneMetaPerTitleWithTheDescriptionOfTheSameIndex()
        {
            var found = new FoundRecording { FoundTitle = true };
            // Titles and descriptions pair by index. The null title at index 1 drops "skipped"
            // with it, so Weather pairs with Rain.
            found.Title.AddRange(new[] { "News", null, "Weather" });
            found.Description.AddRange(new[] { "Today", "skipped", "Rain" });

            var metas = GetMetaData.deviceMeta.GetDboMetaList(found);

            Assert.Equal(new[] { "News|Today|DeviceMeta", "Weather|Rain|DeviceMeta" },
                metas.Select(m => m.name + "|" + m.description + "|" + m.metaSrc));
            // Without FoundTitle set, even a present title yields no Meta.
            Assert.Empty(GetMetaData.deviceMeta.GetDboMetaList(new FoundRecording { Title = { "Not flagged" } }));
        }

        [Fact]
        public void StudioHd_GetData_ImportsEachArcmlOnce()
        {
            var root = MetaEnv.NewFolder();
            // The archive folder itself is never created. The arcml files sit in sibling TORBENIX
            // folders under the same root, next to one non-arcml file.
            Preferences.Settings.ArchiveFolder = Path.Combine(root, "TORBENIX-Archive");
            var a = Guid.NewGuid().ToString("N");
            var b = Guid.NewGuid().ToString("N");
            WriteArcml(Path.Combine(root, "TORBENIX-Studio HD 2"), a, "Island Film", 0, 0);
            WriteArcml(Path.Combine(root, "TORBENIX-Studio SD"), b, "Island Show", 1, 4);
            File.WriteAllText(Path.Combine(root, "TORBENIX-Studio SD", "notes.txt"), "");

            // A second run must not import the same files again; Single below fails on a duplicate
            // metaSrc_id.
            GetMetaDataStudioHD.GetData();
            GetMetaDataStudioHD.GetData();

            Assert.True(GetMetaDataStudioHD.IsCompleted);
            var rows = db.GetDataTable("SELECT meta_id, metaSrc_id FROM Meta WHERE metaSrc='StudioHdMeta'").Rows.Cast<System.Data.DataRow>();
            var film = new DboMeta(Convert.ToInt32(rows.Single(r => (string)r["metaSrc_id"] == a)["meta_id"]));
            var show = new DboMeta(Convert.ToInt32(rows.Single(r => (string)r["metaSrc_id"] == b)["meta_id"]));
            Assert.Equal("Island Film", film.name);
            // Season and episode 0 make a SingleMovie, while season 1 with episode 4 makes an
            // EpisodeSeries.
            Assert.Equal(DboMeta.Type.SingleMovie, film.type);
            // The StudioHD import joins actors as "|Ada|Bruno", with no bar at the end.
            Assert.Equal("|Ada|Bruno", film.actors);
            Assert.Equal(DboMeta.Type.EpisodeSeries, show.type);
            Assert.Equal(4, show.seriesEpisodeNo);
        }

        [Fact]
        public void TorbenixStudioHd_FingerPrintArchiveFileAndExternalSource()
        {
            var root = MetaEnv.NewFolder();
            var ts = Path.Combine(root, "rec.ts");
            var bytes = new List<byte>();
            for (int p = 0; p < 4; p++)
            {
                var packet = new byte[188];
                packet[0] = 0x47; packet[1] = 0x01; packet[2] = 0x00; packet[3] = 0x10;
                bytes.AddRange(packet);
            }
            var stop = new byte[16];
            stop[8] = 0x67;
            bytes.AddRange(stop);
            foreach (var (pid, units) in new[] { (0x0123, 3), (0x0456, 5) })
            {
                var block = new byte[16];
                block[3] = 0x47; block[8] = 0x10; block[9] = 0x80; block[10] = (byte)(pid >> 8); block[11] = (byte)pid; block[12] = (byte)units;
                bytes.AddRange(block);
            }
            File.WriteAllBytes(ts, bytes.ToArray());

            // The file holds four packets followed by one trailing block per video track.
            var track = GetMetaData.torbenixStudioHd.GetVideoTrack(ts);

            Assert.Equal(ts, track.FileSegments[0]);
            // The tracks come back in the reverse of the order they were written, each with its
            // own unit count.
            Assert.Equal(new[] { 0x456L, 0x123L }, track.videoTrackList.Select(t => t.Hash));
            Assert.Equal(new[] { 5L, 3L }, track.videoTrackList.Select(t => t.IntputDataInTSPackages));

            // ArchiveFolder and the arcml folder differ in their suffix after "TORBENIX-", and the
            // lookup is still expected to find the file.
            Preferences.Settings.ArchiveFolder = Path.Combine(root, "TORBENIX-Provider 3");
            WriteArcml(Path.Combine(root, "TORBENIX-Studio HD 4"), "fp1", "Found by print", 0, 0);
            track.FingerPrint = "fp1"; // the arcml file is named by the fingerprint
            var archived = GetMetaData.torbenixStudioHd.GetDboMetaByArchiveFile(track);
            Assert.Equal("Found by print", archived.name);
            Assert.Equal("|Ada|Bruno|", archived.actors);
            track.FingerPrint = "unknown";
            // An unknown fingerprint yields null, not an exception.
            Assert.Null(GetMetaData.torbenixStudioHd.GetDboMetaByArchiveFile(track));

            // With season 1 and episode 1 set, the lookup asks TMDB for that episode of series
            // 7200.
            track.ExternalDataSrc = "TheMovieDb";
            track.ExternalDataId = "7200";
            track.ExternalDataSeasonId = 1;
            track.ExternalDataEpisodeId = 1;
            var external = GetMetaData.torbenixStudioHd.GetDboMetaByExternalSource(track);
            Assert.Equal("Northern Tides", external.name);
            Assert.Equal("Low Water", external.nameSub);
            track.ExternalDataSeasonId = 0;
            Assert.Null(GetMetaData.torbenixStudioHd.GetDboMetaByExternalSource(track)); // 7200 is no movie
        }
    }
}
