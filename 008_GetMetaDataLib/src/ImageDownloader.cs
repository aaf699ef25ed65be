/*
 * Decides which archived meta entries need cover images and fetches them. The two list methods
 * read meta_id and coverPath for Meta rows joined to Archive. They check each against the
 * *_cover.* files in the image folder and return items for entries without, or with, a rendered
 * cover. Each method keeps its last table, file list and result in static fields and returns the
 * old list when nothing changed. DownloadImageForMeta saves a remote cover as <id>_coverOri.jpg
 * and renders its variants through HelperImageLoader.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;

using Database;
using Utils;
using static Utils.Preferences;

namespace GetMetaDataLib
{
    public static class ImageDownloader
    {

        /// <summary>
        /// Holds the file list from the latest call of either list method, and each call overwrites
        /// it. Entries are paths with Settings.ImageFolder removed. The lookups below expect each
        /// entry to start with the directory separator.
        /// </summary>
        public static List<string> existingFiles = null;
        /// <summary>
        /// The last result of each list method, together with the table and file list it was built
        /// from; the two methods never share these.
        /// </summary>
        private static List<MetaImageLoadObj> LastResultOf_GetLoadObjListByDboMetaWithoutImage = null;
        private static System.Data.DataTable LastDataTableOf_GetLoadObjListByDboMetaWithoutImage = null;
        private static List<string> LastExistingFilesOf_GetLoadObjListByDboMetaWithoutImage = null;
        private static List<MetaImageLoadObj> LastResultOf_GetLoadObjListByDboMetaWithImage = null;
        private static System.Data.DataTable LastDataTableOf_GetLoadObjListByDboMetaWithImage = null;
        private static List<string> LastExistingFilesOf_GetLoadObjListByDboMetaWithImage = null;

        /// <summary>
        /// Setting meta_id reloads DboMeta and builds onCoverTitel; fanartPath stays empty.
        /// </summary>
        public static MetaImageLoadObj GetLoadObjByDboMeta(DboMeta dboMeta)
        {
            MetaImageLoadObj loadObj = new MetaImageLoadObj();
            loadObj.meta_id = dboMeta.meta_id;
            loadObj.coverPath = dboMeta.coverPath;
            return loadObj;
        }
        public static List<MetaImageLoadObj> GetLoadObjListByDboMetaWithoutImage(SQLiteDatabase db, List<string> lastExistingFiles = null)
        {
            // Mitgeschleif die cache Tabelle damit Abfragen ohne Änderung in der DB schnell durch gehen können.
            DataTable dataTableResult = db.GetDataTable(
                "SELECT m.meta_id, m.coverPath " +
                "FROM Archive AS a INNER JOIN Meta AS m ON a.meta_id = m.meta_id"
                );
            // A caller may pass an earlier file list to skip the directory scan. The *_cover.*
            // pattern needs "_cover." so it excludes _coverOri, _coverBlurred and _coverThumb
            // names.
            existingFiles = lastExistingFiles ?? Directory.GetFiles(Settings.ImageFolder, "*_cover.*", SearchOption.TopDirectoryOnly).Select(filePath => filePath.Replace(Settings.ImageFolder, "")).ToList();
            // A cache hit needs a prior result, a cell-by-cell equal table and the same file names
            // in the same order. The stored list instance itself is returned, so changes a caller
            // makes to it persist in the cache.
            if (LastResultOf_GetLoadObjListByDboMetaWithoutImage != null && AreTablesTheSame(dataTableResult, LastDataTableOf_GetLoadObjListByDboMetaWithoutImage) && existingFiles.SequenceEqual(LastExistingFilesOf_GetLoadObjListByDboMetaWithoutImage))
            {
                return LastResultOf_GetLoadObjListByDboMetaWithoutImage;
            }
            LastDataTableOf_GetLoadObjListByDboMetaWithoutImage = dataTableResult;
            LastExistingFilesOf_GetLoadObjListByDboMetaWithoutImage = existingFiles;
            List<MetaImageLoadObj> objList = new List<MetaImageLoadObj>();

            foreach (System.Data.DataRow dr in dataTableResult.Rows)
            {
                MetaImageLoadObj loadObj = null;
                // List.Contains compares whole entries, so only an exact "<sep><id>_cover.jpg"
                // counts; a cover saved as .png would not.
                if (!existingFiles.Contains(Path.DirectorySeparatorChar + dr["meta_id"].ToString() + "_cover.jpg"))
                {
                    loadObj = new MetaImageLoadObj { meta_id = int.Parse(dr["meta_id"].ToString()), coverPath = dr["coverPath"].ToString() };
                }
                // fanartPath is never set on these objects. A row therefore survives only with a
                // coverPath that is neither empty nor equal to TheMovieDb.API_IMGPATH.
                if (loadObj != null && ((loadObj.coverPath != "" && loadObj.coverPath != TheMovieDb.API_IMGPATH) || loadObj.fanartPath != ""))
                    objList.Add(loadObj);
            }

            LastResultOf_GetLoadObjListByDboMetaWithoutImage = objList;
            return objList;
        }
        /// <summary>
        /// Same as above but keeps rows that already have a cover. searchFor is appended verbatim
        /// after the join, so it needs its own leading space, e.g. " WHERE m.meta_id = 5". The
        /// cache compares only tables, so a different searchFor returning identical rows reuses the
        /// old list.
        /// </summary>
        public static List<MetaImageLoadObj> GetLoadObjListByDboMetaWithImage(SQLiteDatabase db, string searchFor = "", List<string> lastExistingFiles = null)
        {
            // Mitgeschleif die cache Tabelle damit Abfragen ohne Änderung in der DB schnell durch gehen können.
            DataTable dataTableResult = db.GetDataTable(
                "SELECT m.meta_id, m.coverPath " +
                "FROM Archive AS a INNER JOIN Meta AS m ON a.meta_id = m.meta_id" + searchFor
                );
            using (new TimeTracer("ImageDownloader - GetLoadObjListByDboMetaWithImage - existingFiles"))
            {
                existingFiles = lastExistingFiles ?? Directory.GetFiles(Settings.ImageFolder, "*_cover.*", SearchOption.TopDirectoryOnly).Select(filePath => filePath.Replace(Settings.ImageFolder, "")).ToList();
            }
            if (LastResultOf_GetLoadObjListByDboMetaWithImage != null && AreTablesTheSame(dataTableResult, LastDataTableOf_GetLoadObjListByDboMetaWithImage) && existingFiles.SequenceEqual(LastExistingFilesOf_GetLoadObjListByDboMetaWithImage))
            {
                return LastResultOf_GetLoadObjListByDboMetaWithImage;
            }
            LastDataTableOf_GetLoadObjListByDboMetaWithImage = dataTableResult;
            LastExistingFilesOf_GetLoadObjListByDboMetaWithImage = existingFiles;
            List<MetaImageLoadObj> objList = new List<MetaImageLoadObj>();

            foreach (System.Data.DataRow dr in dataTableResult.Rows)
            {
                MetaImageLoadObj loadObj = null;
                using (new TimeTracer("ImageDownloader - GetLoadObjListByDboMetaWithImage - loadObj"))
                {
                    if (existingFiles.Contains(Path.DirectorySeparatorChar + dr["meta_id"].ToString() + "_cover.jpg"))
                    {
                        loadObj = new MetaImageLoadObj { meta_id = int.Parse(dr["meta_id"].ToString()), coverPath = dr["coverPath"].ToString() };
                    }
                }
                using (new TimeTracer("ImageDownloader - GetLoadObjListByDboMetaWithImage - objList.Add()"))
                {
                    if (loadObj != null && ((loadObj.coverPath != "" && loadObj.coverPath != TheMovieDb.API_IMGPATH) || loadObj.fanartPath != ""))
                        objList.Add(loadObj);
                }
            }

            LastResultOf_GetLoadObjListByDboMetaWithImage = objList;
            return objList;
        }

        /// <summary>
        /// Returns true only when the cover was downloaded and all three untitled variants were
        /// rendered. A null object or meta_id 0 returns false at once.
        /// </summary>
        public static bool DownloadImageForMeta(MetaImageLoadObj loadObj)
        {
            bool res = false;
            if (loadObj == null || loadObj.meta_id == 0)
                return res;

            if (loadObj.coverPath != "" && loadObj.coverPath != TheMovieDb.API_IMGPATH)
            {
                string coverPath = Path.Combine(Settings.ImageFolder, loadObj.meta_id + "_coverOri.jpg");
                using (WebClient webClient = new WebClient())
                {
                    try
                    {
                        // Only the end of the path is checked, ignoring case, so a URL with a
                        // query string after the extension is refused and logged.
                        if (loadObj.coverPath.ToLower().EndsWith(".jpg") ||
                            loadObj.coverPath.ToLower().EndsWith(".jpeg") ||
                            loadObj.coverPath.ToLower().EndsWith(".png") ||
                            loadObj.coverPath.ToLower().EndsWith(".gif") ||
                            loadObj.coverPath.ToLower().EndsWith(".bmp"))
                        {
                            webClient.DownloadFile(loadObj.coverPath, coverPath);

                            HelperImageLoader.CreateImage(coverPath, 1280, false, loadObj.meta_id + "_cover", loadObj.meta_id);
                            HelperImageLoader.CreateImage(coverPath, 1280, true, loadObj.meta_id + "_coverBlurred", loadObj.meta_id);
                            HelperImageLoader.CreateImage(coverPath, 400, false, loadObj.meta_id + "_coverThumb", loadObj.meta_id);

                            res = true;
                        }
                        else
                        {
                            Log.Write(Log.Level.silent, "Cannot load image of meta_id " + loadObj.meta_id + " << ");
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Write(Log.Level.silent, "Cannot load image of meta_id " + loadObj.meta_id);
                        Log.Write(ex);
                    }

                }
            }
            // The fanart download is outside any try, so its failures reach the caller; objects
            // built in this file leave fanartPath empty and skip it.
            if (loadObj.fanartPath != "")
            {
                string fanartPath = Path.Combine(Settings.ImageFolder, loadObj.meta_id + "_fanart.jpg");
                using (WebClient webClient = new WebClient())
                {
                    webClient.DownloadFile(loadObj.fanartPath, fanartPath);
                }
            }
            return res;
        }


        /// <summary>
        /// Compares row and column counts, then every cell by position using Object.Equals. Column
        /// names and types are not compared, and row order matters.
        /// </summary>
        public static Boolean AreTablesTheSame(DataTable tbl1, DataTable tbl2)
        {
            if (tbl1.Rows.Count != tbl2.Rows.Count || tbl1.Columns.Count != tbl2.Columns.Count)
                return false;

            for (int i = 0; i < tbl1.Rows.Count; i++)
            {
                for (int j = 0; j < tbl1.Columns.Count; j++)
                {
                    if (!Object.Equals(tbl1.Rows[i][j], tbl2.Rows[i][j]))
                        return false;
                }
            }
            return true;
        }
    }
    public class MetaImageLoadObj
    {
        private int _meta_id;
        public int meta_id
        {
            get
            {
                return _meta_id;
            }
            // Each assignment reloads DboMeta. With name "X", season 2 and episode 5 the title is
            // "X ( 2 - 5 )", and with only season 2 it is "X 2". Zero counts as absent, and a
            // non-empty nameSub goes on a new line.
            set
            {
                DboMeta dboMetaForImage = new DboMeta(value);
                string onCoverTitelTemp = dboMetaForImage.name;
                if (dboMetaForImage.seriesSeasonNo != 0 && dboMetaForImage.seriesEpisodeNo != 0)
                    onCoverTitelTemp += " (";
                if (dboMetaForImage.seriesSeasonNo != 0)
                    onCoverTitelTemp += " " + dboMetaForImage.seriesSeasonNo;
                if (dboMetaForImage.seriesSeasonNo != 0 && dboMetaForImage.seriesEpisodeNo != 0)
                    onCoverTitelTemp += " -";
                if (dboMetaForImage.seriesEpisodeNo != 0)
                    onCoverTitelTemp += " " + dboMetaForImage.seriesEpisodeNo;
                if (dboMetaForImage.seriesSeasonNo != 0 && dboMetaForImage.seriesEpisodeNo != 0)
                    onCoverTitelTemp += " )";
                if (dboMetaForImage.nameSub != "")
                    onCoverTitelTemp += System.Environment.NewLine + dboMetaForImage.nameSub;

                onCoverTitel = onCoverTitelTemp;
                _meta_id = value;
            }
        }
        public string coverPath = "";
        public string fanartPath = "";
        public string onCoverTitel = "";
    }
}
