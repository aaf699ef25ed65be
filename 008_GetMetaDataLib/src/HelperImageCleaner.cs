/*
 * Removes cover images in the configured image folder whose meta id is no longer used by the
 * archive table. CleanUnusedImages takes the referenced ids from GetMetaIdsHavingReference and
 * deletes .jpg files that match none of them. GetMetaIdsHavingNoReference lists meta rows missing
 * from archive, and CleanImageForMeta deletes the four cover variants of a single id. Failed
 * parses and deletions are ignored.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Utils;

namespace GetMetaDataLib
{
    public static class HelperImageCleaner
    {
        public static void CleanUnusedImages(SQLiteDatabase db)
        {
            var metaIdsHavingReference = GetMetaIdsHavingReference(db);
            var files = Directory.GetFiles(global::Utils.Preferences.Settings.ImageFolder);
            foreach (var file in files)
            {
                var deleteImage = true;
                // Every id is checked for every file, and a match does not stop the loop, so the
                // cost grows with files times ids.
                foreach (var meta_id in metaIdsHavingReference)
                {
                    // The separator anchors the id to the start of the file name, so id 2 does not
                    // keep "12_cover.jpg".
                    if (file.Contains(Path.DirectorySeparatorChar.ToString() + meta_id + "_")) deleteImage = false;
                }
                if (deleteImage)
                {
                    try
                    {
                        // Only paths containing ".jpg" are deleted; other files stay even when no
                        // id references them.
                        if (file.Contains(".jpg")) File.Delete(file);
                    }
                    catch (Exception) { }
                }
            }
        }
        
        public static List<int> GetMetaIdsHavingReference(SQLiteDatabase db)
        {
            var metaIdList = new List<int>();
            var data = db.GetDataTable("SELECT meta_id FROM archive");
            foreach (DataRow row in data.Rows)
            {
                try
                {
                    // Values that do not parse as an int, including empty ones, are skipped.
                    metaIdList.Add(int.Parse(row["meta_id"].ToString()));
                }
                catch (Exception) { }
            }
            return metaIdList;
        }
        
        public static List<int> GetMetaIdsHavingNoReference(SQLiteDatabase db)
        {
            var metaIdList = new List<int>();
            // Starting with '0' keeps the IN list from being empty. With archive ids 3 and 7 the
            // query becomes NOT IN ('0', '3', '7').
            string ids = "'0'";
            var r = db.GetDataTable("SELECT meta_id FROM archive");
            foreach (DataRow row in r.Rows)
            {
                // Single quotes are doubled so a value cannot end its SQL literal.
                ids += ", '" + row["meta_id"].ToString().Replace("'", "''") + "'";
            }

            var data = db.GetDataTable("SELECT meta_id FROM meta WHERE meta_id NOT IN (" + ids + ")");
            foreach (DataRow row in data.Rows)
            {
                try
                {
                    metaIdList.Add(int.Parse(row["meta_id"].ToString()));
                }
                catch (Exception) { }
            }
            return metaIdList;
        }

        /// <summary>
        /// The names follow the "&lt;id&gt;_" prefix that CleanUnusedImages matches. Each deletion
        /// sits in its own try, so one failure does not skip the rest.
        /// </summary>
        public static void CleanImageForMeta(int meta_id)
        {
            // try to find image coverOri
            try
            {
                var fileOri = Path.Combine(global::Utils.Preferences.Settings.ImageFolder, meta_id + "_coverOri.jpg");
                File.Delete(fileOri);
            }
            catch (Exception) { }
            // try to find image cover
            try
            {
                var fileCover = Path.Combine(global::Utils.Preferences.Settings.ImageFolder, meta_id + "_cover.jpg");
                File.Delete(fileCover);
            }
            catch (Exception) { }
            // try to find image coverBlurred
            try
            {
                var fileBlurr = Path.Combine(global::Utils.Preferences.Settings.ImageFolder, meta_id + "_coverBlurred.jpg");
                File.Delete(fileBlurr);
            }
            catch (Exception) { }
            // try to find image coverThumb
            try
            {
                var fileThumb = Path.Combine(global::Utils.Preferences.Settings.ImageFolder, meta_id + "_coverThumb.jpg");
                File.Delete(fileThumb);
            }
            catch (Exception) { }
        }
    }
}
