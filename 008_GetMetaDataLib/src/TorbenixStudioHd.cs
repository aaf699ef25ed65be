/*
 * Looks up metadata for a recorded transport stream file. GetVideoTrack builds a VideoTrack for
 * one file and loads its fingerprint through TSreader. That track feeds the other two methods.
 * GetDboMetaByExternalSource asks theMovieDb using the track's external ids, and
 * GetDboMetaByArchiveFile searches the Studio archive folders for an .arcml named after the
 * fingerprint. Both are timed by TimeTracer and return null when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Utils;
using Database;
using TORBENIX.DetectRecordings.Projects;
using TORBENIX.DetectRecordings.TS;

namespace GetMetaDataLib
{
    public class TorbenixStudioHd
    {
        /// <summary>
        /// Errors while reading are swallowed, so the returned track may lack fingerprint data.
        /// </summary>
        public VideoTrack GetVideoTrack(string path)
        {
            var vTrack = new VideoTrack();
            vTrack.FileSegments.Add(path);
            try
            {
                var tsRead = new TSreader(vTrack);
                TsFingerPrint.LoadFingerPrintData(tsRead, vTrack);
                tsRead.Close();
            }
            catch (Exception) { }
            return vTrack;
        }

        public DboMeta GetDboMetaByExternalSource(VideoTrack vTrack)
        {
            using (new TimeTracer("TorbenixStudioHd.GetDboMetaByExternalSource"))
            {
                var m = new DboMeta();
                // Only tracks whose external source is TheMovieDb and that have a non-empty id are
                // looked up.
                if (vTrack.ExternalDataSrc == GetMetaData.META_SRC.TheMovieDb.ToString() && vTrack.ExternalDataId != "")
                {
                    // Both season and episode must be positive for an episode lookup: season 2,
                    // episode 5 passes "2" and "5". Otherwise only the id is used.
                    if (vTrack.ExternalDataSeasonId > 0 && vTrack.ExternalDataEpisodeId > 0)
                        m = GetMetaData.theMovieDb.GetDboMeta(vTrack.ExternalDataId, vTrack.ExternalDataSeasonId.ToString(), vTrack.ExternalDataEpisodeId.ToString());
                    else
                        m = GetMetaData.theMovieDb.GetDboMeta(vTrack.ExternalDataId);
                    // A result with an empty name counts as no match, and null is returned.
                    if (m != null && m.name != "") return m;
                }
            }
            return null;
        }

        public DboMeta GetDboMetaByArchiveFile(VideoTrack vTrack)
        {
            using (new TimeTracer("TorbenixStudioHd.GetDboMetaByArchiveFile"))
            {
                var m = new DboMeta();
                var folders = new List<string>();
                // The folders are derived by replacing "TORBENIX-Provider 3" in the configured
                // path. If that text is absent, Replace returns the path unchanged and the same
                // folder is added for every variant. Folders are searched in this order: UHD, then
                // 4, 3, 2, HD, lite and SD.
                var folderUHD = global::Utils.Preferences.Settings.ArchiveFolder.Replace("TORBENIX-Provider 3", "TORBENIX-Studio UHD");
                if (Directory.Exists(folderUHD)) folders.Add(folderUHD);
                var folder4 = global::Utils.Preferences.Settings.ArchiveFolder.Replace("TORBENIX-Provider 3", "TORBENIX-Studio HD 4");
                if (Directory.Exists(folder4)) folders.Add(folder4);
                var folder3 = global::Utils.Preferences.Settings.ArchiveFolder.Replace("TORBENIX-Provider 3", "TORBENIX-Studio HD 3");
                if (Directory.Exists(folder3)) folders.Add(folder3);
                var folder2 = global::Utils.Preferences.Settings.ArchiveFolder.Replace("TORBENIX-Provider 3", "TORBENIX-Studio HD 2");
                if (Directory.Exists(folder2)) folders.Add(folder2);
                var folder1 = global::Utils.Preferences.Settings.ArchiveFolder.Replace("TORBENIX-Provider 3", "TORBENIX-Studio HD");
                if (Directory.Exists(folder1)) folders.Add(folder1);
                var folderHdLite = global::Utils.Preferences.Settings.ArchiveFolder.Replace("TORBENIX-Provider 3", "TORBENIX-Studio HD lite");
                if (Directory.Exists(folderHdLite)) folders.Add(folderHdLite);
                var folderSD = global::Utils.Preferences.Settings.ArchiveFolder.Replace("TORBENIX-Provider 3", "TORBENIX-Studio SD");
                if (Directory.Exists(folderSD)) folders.Add(folderSD);

                foreach (var folder in folders)
                {
                    foreach (var file in Directory.GetFiles(folder))
                    {
                        
                        var ID = Path.GetFileNameWithoutExtension(file);
                        // A file matches only when it is an .arcml file whose name (the ID) equals
                        // the track fingerprint.
                        if (!file.EndsWith(".arcml") || vTrack.FingerPrint != ID)
                        {
                            continue;
                        }

                        // The matching file's metadata is read through RecordingMetadata, as in
                        // the Studio HD import.
                        var metaData = RecordingMetadata.ReadXML(folder, ID);
                        m.metaSrc = GetMetaData.META_SRC.StudioHdMeta.ToString();
                        m.metaSrc_id = ID;
                        m.name = metaData.Title;
                        m.published = metaData.PublishedDate;
                        m.seriesEpisodeNo = metaData.Episode;
                        m.seriesSeasonNo = metaData.Season;
                        // A positive Episode marks a series episode; otherwise it is a single
                        // movie.
                        m.type = (metaData.Episode > 0) ? DboMeta.Type.EpisodeSeries : DboMeta.Type.SingleMovie;
                        // Unlike GetMetaDataStudioHD, each list ends with "|": genres Drama and
                        // Crime from an empty start give "|Drama|Crime|".
                        foreach (var genre in metaData.Genre) m.genres = m.genres + "|" + genre;
                        m.genres += "|";
                        m.fsk = metaData.Fsk;
                        foreach (var director in metaData.Directors) m.directors = m.directors + "|" + director;
                        m.directors += "|";
                        m.description = metaData.Description;
                        foreach (var actor in metaData.Actors) m.actors = m.actors + "|" + actor;
                        m.actors += "|";
                        

                        // The first matching file, in folder order, wins.
                        return m;
                    }
                }
            }
            return null;
        }
    }
}
