/*
 * Fills the image folder from local files instead of downloads. CopyImageForMeta clones one
 * entry's original and rendered covers to another meta_id. LocalImageForMeta imports a local
 * picture and keeps a copy under manImgBck. GetLoadObjForManImgRestore finds entries whose live
 * original is gone but whose backup remains, and RestoreManImgBackup brings that backup back. Each
 * bool method reports success by whether <id>_coverOri.jpg exists afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Data;

using Database;
using Utils;
using static Utils.Preferences;



namespace GetMetaDataLib
{
    public static class ImageLocalLoader
    {

        /// <summary>
        /// Returns true at once when source and target ids match. Rendered variants are copied when
        /// the source has them. Otherwise they are rendered, without a title, from the target's
        /// newly copied original.
        /// </summary>
        public static bool CopyImageForMeta(MetaImageLoadObj srcLoadObj, int toMetaId)
        {
            if (srcLoadObj.meta_id == toMetaId)
                return true;
            string coverSrcPathTemp = Path.Combine(Settings.ImageFolder, srcLoadObj.meta_id + "_coverOri.jpg");
            string coverPathTemp = Path.Combine(Settings.ImageFolder, toMetaId + "_coverOri.jpg");
            string coverSrcPath = Path.Combine(Settings.ImageFolder, srcLoadObj.meta_id + "_cover.jpg");
            string coverPath = Path.Combine(Settings.ImageFolder, toMetaId + "_cover.jpg");
            string coverBlurredSrcPath = Path.Combine(Settings.ImageFolder, srcLoadObj.meta_id + "_coverBlurred.jpg");
            string coverBlurredPath = Path.Combine(Settings.ImageFolder, toMetaId + "_coverBlurred.jpg");
            string coverThumbSrcPath = Path.Combine(Settings.ImageFolder, srcLoadObj.meta_id + "_coverThumb.jpg");
            string coverThumbPath = Path.Combine(Settings.ImageFolder, toMetaId + "_coverThumb.jpg");
            try
            {
                // cover koopie
                if (File.Exists(coverPathTemp))
                    File.Delete(coverPathTemp);
                if (File.Exists(coverSrcPathTemp))
                    File.Copy(coverSrcPathTemp, coverPathTemp);

                // coverScaled koopie
                if (File.Exists(coverSrcPath))
                {
                    if (File.Exists(coverPath))
                        File.Delete(coverPath);
                    File.Copy(coverSrcPath, coverPath);
                }
                else
                    HelperImageLoader.CreateImage(coverPathTemp, 1280, false, toMetaId + "_cover", toMetaId);

                // coverBlurried koopie
                if (File.Exists(coverBlurredSrcPath))
                {
                    if (File.Exists(coverBlurredPath))
                        File.Delete(coverBlurredPath);
                    File.Copy(coverBlurredSrcPath, coverBlurredPath);
                }
                else
                    HelperImageLoader.CreateImage(coverPathTemp, 1280, true, toMetaId + "_coverBlurred", toMetaId);

                // coverThumb koopie
                if (File.Exists(coverThumbSrcPath))
                {
                    if (File.Exists(coverThumbPath))
                        File.Delete(coverThumbPath);
                    File.Copy(coverThumbSrcPath, coverThumbPath);
                }
                else
                    HelperImageLoader.CreateImage(coverPathTemp, 400, false, toMetaId + "_coverThumb", toMetaId);

            }
            catch (Exception ex)
            {
                // Any file error stops the remaining steps, and files already copied stay in
                // place.
                Log.Write(Log.Level.silent, "Cannot copy image of meta_id " + srcLoadObj.meta_id);
                Log.Write(ex);
                return false;
            }
            if (File.Exists(coverPathTemp))
                return true;
            else
                return false;
        }
        /// <summary>
        /// Imports the local file named by coverPath, accepting only jpg, jpeg, png, gif or bmp
        /// endings. The file is copied to &lt;id&gt;_coverOri.jpg and to manImgBck, then all three
        /// variants are rendered with onCoverTitel.
        /// </summary>
        public static bool LocalImageForMeta(MetaImageLoadObj loadObj)
        {
            if (!loadObj.coverPath.ToLower().EndsWith(".jpg") &&
                !loadObj.coverPath.ToLower().EndsWith(".jpeg") &&
                !loadObj.coverPath.ToLower().EndsWith(".png") &&
                !loadObj.coverPath.ToLower().EndsWith(".gif") &&
                !loadObj.coverPath.ToLower().EndsWith(".bmp"))
                return false;
            string coverPathTemp = Path.Combine(Settings.ImageFolder, loadObj.meta_id + "_coverOri.jpg");
            string coverPathCopyTemp = Path.Combine(Settings.ImageFolder, "manImgBck");
            string coverPathDetectetTemp = Path.Combine(coverPathCopyTemp, loadObj.meta_id + "_coverOri.jpg");
            if (!Directory.Exists(coverPathCopyTemp))
                Directory.CreateDirectory(coverPathCopyTemp);

            try
            {
                // When coverPath does not exist, nothing is copied, but the variants are still
                // regenerated from any existing <id>_coverOri.jpg. File.Delete does not throw for
                // a missing file, so a first import works.
                if (File.Exists(loadObj.coverPath))
                {
                    File.Delete(coverPathTemp);
                    File.Copy(loadObj.coverPath, coverPathTemp);
                    // When the source is already the backup file, this skip keeps it from being
                    // deleted just before it is copied.
                    if (loadObj.coverPath != coverPathDetectetTemp)
                    {
                        File.Delete(coverPathDetectetTemp);
                        File.Copy(loadObj.coverPath, coverPathDetectetTemp);
                    }
                }
                HelperImageLoader.CreateImage(coverPathTemp, 1280, false, loadObj.meta_id + "_cover", loadObj.meta_id, loadObj.onCoverTitel);
                HelperImageLoader.CreateImage(coverPathTemp, 1280, true, loadObj.meta_id + "_coverBlurred", loadObj.meta_id, loadObj.onCoverTitel);
                HelperImageLoader.CreateImage(coverPathTemp, 400, false, loadObj.meta_id + "_coverThumb", loadObj.meta_id, loadObj.onCoverTitel);
            }
            catch (Exception ex)
            {
                Log.Write(Log.Level.silent, "Cannot load image of meta_id " + loadObj.meta_id);
                Log.Write(ex);
                return false;
            }
            if (File.Exists(coverPathTemp))
                return true;
            else
                return false;
        }




        /// <summary>
        /// Returns entries that have a manImgBck backup but no live &lt;id&gt;_coverOri file in the
        /// image folder.
        /// </summary>
        public static List<MetaImageLoadObj> GetLoadObjForManImgRestore(SQLiteDatabase db)
        {
            List<MetaImageLoadObj> objList = new List<MetaImageLoadObj>();

            string backupCoverOri = "";

            Regex rg = new Regex("^[0-9]+$");
            List<string> metaIdList = new List<string>();

            if (backupCoverOri == "")
            {
                try
                {
                    // Full paths are joined with no separator and the folder prefix removed. That
                    // leaves "<sep>12_coverOri.jpg<sep>34_coverOri.png", which is split back into
                    // names below.
                    backupCoverOri = String.Join(string.Empty, Directory.GetFiles(Path.Combine(Settings.ImageFolder, "manImgBck"), "*_coverOri.*", SearchOption.TopDirectoryOnly));
                    backupCoverOri = backupCoverOri.Replace(Path.Combine(Settings.ImageFolder, "manImgBck"), "");
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            }

            try
            {
                List<string> backupCoverOriItems = new List<string>();
                backupCoverOriItems = backupCoverOri.Split(new char[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries).ToList<string>();

                foreach (string backupCoverOriItem in backupCoverOriItems)
                {
                    // The id is the text before the first underscore, and the regex keeps only
                    // all-digit ids.
                    string backupCoverOriItemMetaId = backupCoverOriItem.Substring(0, backupCoverOriItem.IndexOf('_'));

                    if (rg.IsMatch(backupCoverOriItemMetaId))
                    {
                        metaIdList.Add(backupCoverOriItemMetaId);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            List<MetaImageLoadObj> dboObjList = new List<MetaImageLoadObj>();
            // The digit strings form the IN list, and only ids still joined to Archive come back.
            DataTable dbl = db.GetDataTable(
                "SELECT m.meta_id, m.coverPath " +
                "FROM Archive AS a INNER JOIN Meta AS m ON a.meta_id = m.meta_id " +
                "WHERE m.meta_id IN (" + string.Join(",", metaIdList.ToArray()) + ")"
                );
            foreach (System.Data.DataRow dr in dbl.Rows)
            {
                MetaImageLoadObj loadObj = null;
                loadObj = new MetaImageLoadObj();
                // Setting meta_id loads DboMeta to build the title before coverPath is assigned.
                loadObj.meta_id = int.Parse(dr["meta_id"].ToString());
                loadObj.coverPath = (string)dr["coverPath"];
                dboObjList.Add(loadObj);
            }

            try
            {
                string existingFiles = String.Join(string.Empty, Directory.GetFiles(Settings.ImageFolder, "*_coverOri.*", SearchOption.TopDirectoryOnly));
                existingFiles = existingFiles.Replace(Settings.ImageFolder, "");

                foreach (MetaImageLoadObj dboObj in dboObjList)
                {
                    // The leading separator and trailing underscore keep id 12 from matching 112_
                    // or 120_ in the joined string.
                    if (!existingFiles.Contains(Path.DirectorySeparatorChar + dboObj.meta_id.ToString() + "_"))
                    {
                        objList.Add(dboObj);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            return objList;
        }
        /// <summary>
        /// Copies the manImgBck original back over the live one and renders all three variants with
        /// the title. Returns false after logging when the backup is missing or any step throws.
        /// </summary>
        public static bool RestoreManImgBackup(MetaImageLoadObj loadObj)
        {
            string CoverOriPath = Path.Combine(Settings.ImageFolder, loadObj.meta_id + "_coverOri.jpg");
            string RestoreFilePath = Path.Combine(Settings.ImageFolder, "manImgBck/" + loadObj.meta_id + "_coverOri.jpg");
            string RestoreFileCopyPath = Path.Combine(RestoreFilePath, loadObj.meta_id + "_coverOri.jpg");
            try
            {

                // The live original is deleted first because File.Copy without overwrite refuses
                // an existing target.
                if (File.Exists(CoverOriPath))
                {
                    File.Delete(CoverOriPath);
                }
                File.Copy(RestoreFilePath, CoverOriPath);
                HelperImageLoader.CreateImage(CoverOriPath, 1280, false, loadObj.meta_id + "_cover", loadObj.meta_id, loadObj.onCoverTitel);
                HelperImageLoader.CreateImage(CoverOriPath, 1280, true, loadObj.meta_id + "_coverBlurred", loadObj.meta_id, loadObj.onCoverTitel);
                HelperImageLoader.CreateImage(CoverOriPath, 400, false, loadObj.meta_id + "_coverThumb", loadObj.meta_id, loadObj.onCoverTitel);
            }
            catch (Exception ex)
            {
                Log.Write(Log.Level.silent, "Cannot load image of meta_id " + loadObj.meta_id);
                Log.Write(ex);
                return false;
            }
            if (File.Exists(CoverOriPath))
                return true;
            else
                return false;
        }
    }
}
