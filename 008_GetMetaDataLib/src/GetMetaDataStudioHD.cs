/*
 * Imports metadata from .arcml files in the Studio archive folders into the Meta table, one saved
 * DboMeta per file. It first loads the metaSrc_id values already stored for StudioHdMeta, then
 * scans every existing folder and skips files whose ID is among them, so a rerun adds only new
 * files. IsCompleted is set only after the whole scan returns without an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Utils;

namespace GetMetaDataLib
{
    public static class GetMetaDataStudioHD
    {
        /// <summary>
        /// Shared static flag that nothing shown resets, so after one successful run it stays true.
        /// </summary>
        public static bool IsCompleted = false;
        public static void GetData()
        {
            var ownIdList = new List<string>();
            // The stored IDs are read once before scanning; IDs saved during this run are not
            // added to the list.
            var data = SQLiteDatabase.SqlInstance().GetDataTable("SELECT metaSrc_id FROM Meta WHERE metaSrc='StudioHdMeta'");
            foreach (DataRow row in data.Rows)
            {
                ownIdList.Add(row["metaSrc_id"].ToString());
            }

            var folders = new List<string>();
            // Archive folders are derived from the configured folder by replacing "TORBENIX-Archive".
            // Only existing ones are read.
            var folder3 = global::Utils.Preferences.Settings.ArchiveFolder.Replace("TORBENIX-Archive", "TORBENIX-Studio HD 3");
            if (Directory.Exists(folder3)) folders.Add(folder3);
            var folder2 = global::Utils.Preferences.Settings.ArchiveFolder.Replace("TORBENIX-Archive", "TORBENIX-Studio HD 2");
            if (Directory.Exists(folder2)) folders.Add(folder2);
            var folder1 = global::Utils.Preferences.Settings.ArchiveFolder.Replace("TORBENIX-Archive", "TORBENIX-Studio HD");
            if (Directory.Exists(folder1)) folders.Add(folder1);
            var folderHdLite = global::Utils.Preferences.Settings.ArchiveFolder.Replace("TORBENIX-Archive", "TORBENIX-Studio HD lite");
            if (Directory.Exists(folderHdLite)) folders.Add(folderHdLite);
            var folderSD = global::Utils.Preferences.Settings.ArchiveFolder.Replace("TORBENIX-Archive", "TORBENIX-Studio SD");
            if (Directory.Exists(folderSD)) folders.Add(folderSD);

            foreach (var folder in folders)
            {
                foreach (var file in Directory.GetFiles(folder))
                {
                    var ID = Path.GetFileNameWithoutExtension(file);

                    // The ID is the file name without its extension, for example "ABC.arcml" gives
                    // "ABC". Non-.arcml files and IDs already stored are skipped.
                    if (!file.EndsWith(".arcml") || ownIdList.Contains(ID))
                    {
                        continue;
                    }

                    var metaData = RecordingMetadata.ReadXML(folder, ID);
                    var m = new Database.DboMeta();
                    m.metaSrc = GetMetaData.META_SRC.StudioHdMeta.ToString();
                    m.metaSrc_id = ID;
                    m.name = metaData.Title;
                    m.published = metaData.PublishedDate;
                    m.seriesEpisodeNo = metaData.Episode;
                    m.seriesSeasonNo = metaData.Season;
                    // A positive Episode marks a series episode; 0 or less gives a single movie.
                    m.type = (metaData.Episode > 0) ? Database.DboMeta.Type.EpisodeSeries : Database.DboMeta.Type.SingleMovie;
                    // Each genre appends "|" plus the genre to the field. Starting from an empty
                    // value, Drama and Crime give "|Drama|Crime", with no trailing separator.
                    // Directors and actors are built the same way.
                    foreach (var genre in metaData.Genre) m.genres = m.genres + "|" + genre;
                    m.fsk = metaData.Fsk;
                    foreach (var director in metaData.Directors) m.directors = m.directors + "|" + director;
                    m.description = metaData.Description;
                    foreach (var actor in metaData.Actors) m.actors = m.actors + "|" + actor;
                    // Each entry is saved as soon as it is built, so a later failure leaves the
                    // earlier files imported.
                    m.Save();
                }
            }

            

            IsCompleted = true;
        }
            
    }
}
