/*
 * Holds one row of the Archive table and moves it between the database and WPF views. An instance
 * is filled by LoadFromRow, either from a DataRow or from a lookup by archive_id, and only that
 * load arms Save. Save picks a lookup by hash, metadata id or storage fields, then SaveRecord
 * either updates the matching row or inserts a new one. The flags integer is read and written one
 * decimal digit at a time by GetFlag and SetFlag. The GUI_ properties build images and a brush for
 * binding, keeping the images in static fields shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Resources;
using System.Windows.Media.Imaging;
using System.Windows.Media;

using Utils;

namespace Database
{
    public class DboArchive
    {
        /// <summary>
        /// Set to true only at the end of LoadFromRow and cleared by the first Save, so each load
        /// allows one write. Objects built with the empty constructor, or by an archive_id that
        /// found no row, keep it false, and Save writes nothing for them.
        /// </summary>
        public bool _saveEnabled = false;

        public bool _quickSave = false;
        public int archive_id;
        private string _hashHdd;
        private string _hashFile;
        private int _metaId;
        private string _possibleMetaIds;
        private int _techDuration;
        private int _techDurationByMediaInfo;
        private string _techFileformat;
        private string _techVideo;
        private string _techAudios;
        private string _techOthers;
        private int _flags;
        private string _flagComments;
        private int _flagColor;
        private string _storageType;
        private string _storagePlace;
        private string _pat;
        private string _storagePlaceSegments;
        private string _pmt;
        private long _size;
        private DateTime _importDateTime;

        public bool quickSave
        {
            get
            {
                return _quickSave;
            }
            set
            {
                _quickSave = value;
            }
        }

        /// <summary>
        /// "hash_onlyHdd" before version 2.0
        /// </summary>
        public string hashHdd
        {
            get
            {
                return _hashHdd;
            }
            set
            {
                _hashHdd = value;
            }
        }
        /// <summary>
        /// "hash_wholeFile" before version 2.0
        /// </summary>
        public string hashFile
        {
            get
            {
                return _hashFile;
            }
            set
            {
                _hashFile = value;
            }
        }
        /// <summary>
        /// "meta_id" before version 2.0
        /// </summary>
        public int meta_id
        {
            get
            {
                return _metaId;
            }
            set
            {
                _metaId = value;
            }
        }
        /// <summary>
        /// "pMetadataIds" before version 2.0
        /// </summary>
        public string possibleMetaIds
        {
            get
            {
                return _possibleMetaIds;
            }
            set
            {
                // Assigning possibleMetaIds also marks techDuration: null gives -2 and an empty
                // string gives -1, while any other value leaves it untouched. For this reason
                // techDuration has to be assigned after possibleMetaIds, or the marker overwrites
                // the real duration.
                _possibleMetaIds = value;

                if (value == null)
                    _techDuration = -2;
                else if (value == "")
                    _techDuration = -1;
            }
        }
        /// <summary>
        /// "meta_duration" before version 2.0
        /// </summary>
        public int techDuration
        {
            get
            {
                return _techDuration;
            }
            set
            {
                _techDuration = value;
            }
        }
        /// <summary>
        /// "durationMediaInfo" before version 2.0
        /// </summary>
        public int techDurationByMediaInfo
        {
            get
            {
                return _techDurationByMediaInfo;
            }
            set
            {
                _techDurationByMediaInfo = value;
            }
        }
        /// <summary>
        /// "meta_format" before version 2.0
        /// </summary>
        public string techFileformat
        {
            get
            {
                return _techFileformat;
            }
            set
            {
                _techFileformat = value;
            }
        }
        /// <summary>
        /// "meta_video" before version 2.0
        /// </summary>
        public string techVideo
        {
            get
            {
                return _techVideo;
            }
            set
            {
                _techVideo = value;
            }
        }
        /// <summary>
        /// "meta_audios" before version 2.0
        /// </summary>
        public string techAudios
        {
            get
            {
                return _techAudios;
            }
            set
            {
                _techAudios = value;
            }
        }
        /// <summary>
        /// "meta_others" before version 2.0
        /// </summary>
        public string techOthers
        {
            get
            {
                return _techOthers;
            }
            set
            {
                _techOthers = value;
            }
        }
        public enum StatusEnum
        {
            NEUTRAL = 0,
            DELETED = 1
        }
        /// <summary>
        /// The backing field starts at 0, which is NEUTRAL. LoadFromRow casts the stored integer,
        /// so a stored value other than 0 or 1 becomes an unnamed StatusEnum value.
        /// </summary>
        public StatusEnum _status = 0;
        public StatusEnum status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
            }
        }
        /// <summary>
        /// The flags are kept as decimal digits, one per FLAG position, with position 0 as the
        /// rightmost digit (the ones). GetFlag and SetFlag read and write single digits of flags.ToString().
        /// </summary>
        public int flags
        {
            get
            {
                return _flags;
            }
            set
            {
                _flags = value;
            }
        }
        /// <summary>
        /// Each member is a digit position in flags, counted from the right, not a bit mask. Red,
        /// yellow and green use positions 1 to 3, the same numbers GUI_flagPath maps to those
        /// colours for flagColor, but the two values are stored separately.
        /// </summary>
        public enum FLAG
        {
            IsUnlimitedInDemo = 0,
            IsFlaggedRed = 1,
            IsFlaggedYellow = 2,
            IsFlaggedGreen = 3,
        };
        public string flagComments
        {
            get
            {
                return _flagComments;
            }
            set
            {
                _flagComments = value;
            }
        }
        /// <summary>
        /// Loaded from curr_flag_color, with a database NULL read as 0, which GUI_flagPath shows as
        /// no image.
        /// </summary>
        public int flagColor
        {
            get
            {
                return _flagColor;
            }
            set
            {
                _flagColor = value;
            }
        }
        public string storageType
        {
            get
            {
                return _storageType;
            }
            set
            {
                _storageType = value;
            }
        }
        public string storagePlace
        {
            get
            {
                return _storagePlace;
            }
            set
            {
                _storagePlace = value;
            }
        }
        public string storagePlaceSegments
        {
            get
            {
                return _storagePlaceSegments;
            }
            set
            {
                _storagePlaceSegments = value;
            }
        }
        public string pat
        {
            get
            {
                return _pat;
            }
            set
            {
                _pat = value;
            }
        }
        public string pmt
        {
            get
            {
                return _pmt;
            }
            set
            {
                _pmt = value;
            }
        }
        public long size
        {
            get
            {
                return _size;
            }
            set
            {
                _size = value;
            }
        }
        public DateTime importDateTime
        {
            get
            {
                return _importDateTime;
            }
            set
            {
                _importDateTime = value;
            }
        }

        /// <summary>
        /// These fields are static, so all instances share one image object per kind. GUI_is3D
        /// builds its image once, while GUI_flagPath replaces the matching field on every read.
        /// </summary>
        private static BitmapImage _is3DImage;
        private static BitmapImage _bgForDeletedImage;
        private static BitmapImage _flagRedImage;
        private static BitmapImage _flagYellowImage;
        private static BitmapImage _flagGreenImage;
        private static BitmapImage _flagNoneImage;

        /// <summary>
        /// When false, the images built below are decoded at a height of 16 pixels; when true, they
        /// keep their own size.
        /// </summary>
        public bool GUI_showImages { get; set; }
        public BitmapImage GUI_is3D
        {
            get
            {
                // The image is built on the first read only, so the GUI_showImages value of
                // whichever instance is read first fixes the decode height for all instances.
                if (DboArchive._is3DImage == null)
                {
                    DboArchive._is3DImage = new BitmapImage();

                    // UriSource and DecodePixelHeight take effect only when set between BeginInit
                    // and EndInit. The relative pack URI points at a resource compiled into an
                    // assembly.
                    DboArchive._is3DImage.BeginInit();
                    DboArchive._is3DImage.UriSource = new Uri("/DvdCatalog;component/Img/threeD.png", UriKind.Relative);

                    if (false == this.GUI_showImages)
                        DboArchive._is3DImage.DecodePixelHeight = 16;

                    DboArchive._is3DImage.EndInit();
                }
                return DboArchive._is3DImage;
            }
        }
        public SolidColorBrush GUI_bgForDeleted
        {
            get
            {
                // A new brush is created on each read.
                return new SolidColorBrush(System.Windows.Media.Colors.Gainsboro);
            }
        }
        public BitmapImage GUI_flagPath
        {
            get
            {
                // flagColor 0 means no flag and yields null; 1, 2 and 3 give the red, yellow and
                // green status images. Any other value, negative ones included, falls to the
                // transparent image. Each read builds a new BitmapImage and stores it in the
                // static field for that colour.
                switch (flagColor)
                {
                    case 0:
                        return null;
                    case 1:
                        DboArchive._flagRedImage = new BitmapImage();

                        DboArchive._flagRedImage.BeginInit();
                        DboArchive._flagRedImage.UriSource = new Uri("/DvdCatalog;component/Img/status_bad.png", UriKind.Relative);

                        if (false == this.GUI_showImages)
                            DboArchive._flagRedImage.DecodePixelHeight = 16;

                        DboArchive._flagRedImage.EndInit();
                        return DboArchive._flagRedImage;
                    case 2:
                        DboArchive._flagYellowImage = new BitmapImage();

                        DboArchive._flagYellowImage.BeginInit();
                        DboArchive._flagYellowImage.UriSource = new Uri("/DvdCatalog;component/Img/status_ratherGood.png", UriKind.Relative);

                        if (false == this.GUI_showImages)
                            DboArchive._flagYellowImage.DecodePixelHeight = 16;

                        DboArchive._flagYellowImage.EndInit();
                        return DboArchive._flagYellowImage;
                    case 3:
                        DboArchive._flagGreenImage = new BitmapImage();

                        DboArchive._flagGreenImage.BeginInit();
                        DboArchive._flagGreenImage.UriSource = new Uri("/DvdCatalog;component/Img/status_good.png", UriKind.Relative);

                        if (false == this.GUI_showImages)
                            DboArchive._flagGreenImage.DecodePixelHeight = 16;

                        DboArchive._flagGreenImage.EndInit();
                        return DboArchive._flagGreenImage;
                    default:
                        DboArchive._flagNoneImage = new BitmapImage();

                        DboArchive._flagNoneImage.BeginInit();
                        DboArchive._flagNoneImage.UriSource = new Uri("/DvdCatalog;component/Img/flag_transparency.png", UriKind.Relative);

                        if (false == this.GUI_showImages)
                            DboArchive._flagNoneImage.DecodePixelHeight = 16;

                        DboArchive._flagNoneImage.EndInit();
                        return DboArchive._flagNoneImage;
                }
            }
        }


        /// <summary>
        /// Leaves _saveEnabled false, so Save on an object built this way writes nothing.
        /// </summary>
        public DboArchive()
        {
        }

        public DboArchive(System.Data.DataRow row)
        {
            LoadFromRow(row);
        }

        /// <summary>
        /// Reads the row with this archive_id and loads only the first one. If ReadTable returns
        /// null or no row, the fields keep their defaults and Save stays disabled.
        /// </summary>
        public DboArchive(int _archive_id)
        {
            string sqlStr =
                "SELECT * FROM Archive" +
                " WHERE archive_id = '" + _archive_id + "'";

            System.Data.DataTable dt = SQL_Core.ReadTable(sqlStr);
            if (dt == null)
            {
                return;
            }

            foreach (System.Data.DataRow row in dt.Rows)
            {
                LoadFromRow(row);
                break;
            }
        }

        /// <summary>
        /// Copies each column into the matching property. Convert.ToInt32, ToInt64 and ToDateTime
        /// throw on a database NULL, so those columns must hold values, except curr_flag_color,
        /// which is checked first. Convert.ToString turns a NULL into an empty string.
        /// </summary>
        private void LoadFromRow(System.Data.DataRow row)
        {
            archive_id = Convert.ToInt32(row["archive_id"]);
            hashHdd = Convert.ToString(row["hash_onlyHdd"]);
            hashFile = Convert.ToString(row["hash_wholeFile"]);
            meta_id = Convert.ToInt32(row["meta_id"]);
            // Must stay ahead of the techDuration line, so the stored duration replaces the -1 the
            // setter writes for an empty value.
            possibleMetaIds = Convert.ToString(row["pMetadataIds"]);
            techDuration = Convert.ToInt32(row["meta_duration"]);
            techDurationByMediaInfo = Convert.ToInt32(row["durationMediaInfo"]);
            techFileformat = Convert.ToString(row["meta_format"]);
            techVideo = Convert.ToString(row["meta_video"]);
            techAudios = Convert.ToString(row["meta_audios"]);
            techOthers = Convert.ToString(row["meta_others"]);
            status = (DboArchive.StatusEnum)Convert.ToInt32(row["status"]);
            flags = Convert.ToInt32(row["flags"]);
            flagComments = Convert.ToString(row["flagComment"]);

            if (row["curr_flag_color"] == DBNull.Value)
            {
                flagColor = 0;
            }
            else
            {
                flagColor = Convert.ToInt32(row["curr_flag_color"]);
            }

            storageType = Convert.ToString(row["store_typ"]);
            storagePlace = Convert.ToString(row["store_place"]);
            storagePlaceSegments = Convert.ToString(row["store_place_seg"]);
            pat = Convert.ToString(row["pat"]);
            pmt = Convert.ToString(row["pmt"]);
            size = Convert.ToInt64(row["size"]);
            importDateTime = Convert.ToDateTime(row["import_time"]);
            // Arms a single Save for this loaded object.
            _saveEnabled = true;
        }

        /// <summary>
        /// Reads the digit at position _flag from the right of flags.ToString(). For example, flags
        /// 1010 gives "1010": IsFlaggedRed (1) reads split[4 - 1 - 1], the '1' at index 2, so true,
        /// and IsUnlimitedInDemo (0) reads the last '0', so false. A position past the leftmost
        /// digit, or any digit other than '1', yields false.
        /// </summary>
        public bool GetFlag(FLAG _flag)
        {
            try
            {
                bool value = false;

                char[] split = flags.ToString().ToCharArray();

                // GetUpperBound(0) is Length - 1, so positions 0 through Length - 1 are read and
                // longer positions skip straight to false.
                if ((int)_flag <= split.GetUpperBound(0))
                {
                    char _char = split[split.Length - 1 - (int)_flag];

                    if (_char == '1')
                    {
                        value = true;
                    }
                    else if (_char == '0')
                    {
                        value = false;
                    }
                }

                return value;
            }
            catch (System.Exception exc)
            {
                // Any failure is rethrown as ApplicationException, with the original kept as the
                // inner exception.
                throw new System.ApplicationException("DboArchive.GetFlag failed. " + exc.Message, exc);
            }
        }

        /// <summary>
        /// Writes '1' or '0' at position _flag from the right and parses the result back into
        /// flags. For example, flags 10 with IsFlaggedGreen set to true pads "10" to "0010", writes
        /// '1' at index 0 and stores 1010.
        /// </summary>
        public void SetFlag(FLAG _flag, bool _bool)
        {
            try
            {
                string flagString = this.flags.ToString();

                // Pads on the left until the index exists. For example, flags 1 and index 2 gives
                // iDiff 1, then "0" plus "01", which is "001", and index 2 (counted from the right)
                // is now addressable.
                if (flagString.Length <= (int)_flag)
                {
                    System.Text.StringBuilder chars = new System.Text.StringBuilder();
                    int iDiff = (int)_flag - flagString.Length;
                    for (int n = 1; n <= iDiff; ++n)
                    {
                        chars.Append("0");
                    }
                    chars.Append("0" + flagString);
                    flagString = chars.ToString();
                }

                char[] split = flagString.ToCharArray();

                if (_bool)
                {
                    split[split.Length - 1 - (int)_flag] = '1';
                }
                else
                {
                    split[split.Length - 1 - (int)_flag] = '0';
                }

                // Leading zeros are lost when the string is parsed, which drops only unset flags.
                // A string longer than Int32 allows makes Convert throw, and that is rethrown as
                // ApplicationException.
                this.flags = Convert.ToInt32(new string(split));
            }
            catch (System.Exception exc)
            {
                throw new System.ApplicationException("DboArchive.SetFlag failed. " + exc.Message, exc);
            }
        }
        /// <summary>
        /// Turns storagePlace into a display root. When a drive from Utils.IO.GetDriveList matches
        /// the root of storagePlace, the result is that drive's letter followed by storageType;
        /// otherwise it is the fixed text for an unlabeled drive.
        /// </summary>
        public string GetCurrentPath()
        {
            bool isUncPath;
            char delimiter = IO.PathDelimiter(storagePlace, out isUncPath);
            string value = IO.GetRootPath(storagePlace, isUncPath);

            List<DriveInfoObj> list = Utils.IO.GetDriveList();

            bool isFound = false;
            // The loop does not stop at a match, so the last matching drive wins. Because value is
            // replaced on a match, later drives are tested against the new text instead of the
            // original root.
            foreach (DriveInfoObj obj in list)
            {
                // Only the first 5 characters are searched for the drive letter. The length check
                // allows a root of at most 3 characters when the delimiter is a single character.
                if (value.Contains(obj.label) &&
                    value.Substring(0, Math.Min(5, value.Length)).Contains(obj.driveLetter) &&
                    value.Length <= delimiter.ToString().Length * 3)
                {
                    value = obj.driveLetter + storageType;
                    isFound = true;
                }
            }

            if (isFound == false)
            {
                value = "<An unlabeled drive>";
            }

            return value;
        }
        /// <summary>
        /// Splits storagePlace on the delimiter from IO.PathDelimiter and replaces the first
        /// segment with drive text, matched as in GetCurrentPath but always tested against the
        /// unchanged rootPath. For example, segments "root", "Movies" and "a.mkv" become the drive
        /// text followed by "Movies" and "a.mkv".
        /// </summary>
        public List<string> GetCurrentPathList()
        {
            bool isUncPath;
            char delimiter = IO.PathDelimiter(storagePlace, out isUncPath);
            string rootPath = IO.GetRootPath(storagePlace, isUncPath);

            string[] delimiters = { delimiter.ToString() };
            // RemoveEmptyEntries drops the empty pieces left by leading or doubled delimiters, so
            // index 0 is the first non-empty segment; the loop below starts at 1 to skip it.
            string[] pathSegsTemp = storagePlace.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
            string currentPath = null;

            List<DriveInfoObj> list = Utils.IO.GetDriveList();

            foreach (DriveInfoObj obj in list)
            {
                if (rootPath.Contains(obj.label) &&
                    rootPath.Substring(0, Math.Min(5, rootPath.Length)).Contains(obj.driveLetter) &&
                    rootPath.Length <= delimiter.ToString().Length * 3 )
                {
                    currentPath = obj.driveLetter + storageType;
                }
            }
            if (currentPath == null)
            {
                currentPath = "<An unlabeled drive>";
            }

            List<string> returnSeg = new List<string>();
            returnSeg.Add(currentPath);
            for (int i = 1; i < pathSegsTemp.Length; ++i)
            {
                returnSeg.Add(pathSegsTemp[i]);
            }

            return returnSeg;
        }
        /// <summary>
        /// MemberwiseClone makes a shallow copy of every instance field, including _saveEnabled. A
        /// clone of a loaded object that has not saved yet can therefore save once itself.
        /// </summary>
        public DboArchive Clone()
        {
            return (DboArchive)this.MemberwiseClone();
        }
        /// <summary>
        /// Compares archive_id and every stored column value; _saveEnabled, quickSave and
        /// GUI_showImages are left out. Strings are compared by value with ==. Because of the
        /// GetType check, an object of a derived type never equals a plain DboArchive.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            DboArchive obj_ = (DboArchive)obj;

            if (archive_id == obj_.archive_id &&
                hashHdd == obj_.hashHdd &&
                hashFile == obj_.hashFile &&
                meta_id == obj_.meta_id &&
                possibleMetaIds == obj_.possibleMetaIds &&
                techDuration == obj_.techDuration &&
                techDurationByMediaInfo == obj_.techDurationByMediaInfo &&
                techFileformat == obj_.techFileformat &&
                techVideo == obj_.techVideo &&
                techAudios == obj_.techAudios &&
                techOthers == obj_.techOthers &&
                status == obj_.status &&
                flags == obj_.flags &&
                flagComments == obj_.flagComments &&
                flagColor == obj_.flagColor &&
                storageType == obj_.storageType &&
                storagePlace == obj_.storagePlace &&
                storagePlaceSegments == obj_.storagePlaceSegments &&
                pat == obj_.pat &&
                pmt == obj_.pmt &&
                size == obj_.size &&
                importDateTime == obj_.importDateTime)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// When meta_id is 0, it empties both hashes and possibleMetaIds, sets both durations to -1
        /// and sets the four technical strings to "0". Any other meta_id leaves everything as it
        /// is. Emptying possibleMetaIds already sets techDuration to -1 through its setter, which
        /// the next line repeats.
        /// </summary>
        private void ResetIfNoMetadata()
        {
            hashHdd = meta_id == 0 ? "" : hashHdd;
            hashFile = meta_id == 0 ? "" : hashFile;
            possibleMetaIds = meta_id == 0 ? "" : possibleMetaIds;
            techDuration = meta_id == 0 ? -1 : techDuration;
            techDurationByMediaInfo = meta_id == 0 ? -1 : techDurationByMediaInfo;
            techFileformat = meta_id == 0 ? "0" : techFileformat;
            techVideo = meta_id == 0 ? "0" : techVideo;
            techAudios = meta_id == 0 ? "0" : techAudios;
            techOthers = meta_id == 0 ? "0" : techOthers;
        }

        /// <summary>
        /// Removes the Archive row and its ArchiveMetadataHistory rows for this archive_id, running
        /// each statement through SQL_Core.ReadTable. The return value is true whatever those calls
        /// produce.
        /// </summary>
        public bool Delete()
        {
            System.Collections.Generic.List<string> strings = new System.Collections.Generic.List<string>();

            strings.Add("DELETE FROM Archive" +
                " WHERE archive_id = '" + this.archive_id.ToString() + "'");
            strings.Add("DELETE FROM ArchiveMetadataHistory" +
                " WHERE archive_id = '" + this.archive_id.ToString() + "'");

            foreach (string str in strings)
            {
                SQL_Core.ReadTable(str);
            }

            return true;
        }
        /// <summary>
        /// Doubles single quotes so a value can sit inside a '...' SQL literal; for example, it's
        /// becomes it''s. Null stays null, and the string concatenation then puts nothing between
        /// the quotes.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        /// <summary>
        /// Runs the lookup _sqlinfo and inserts when it gives no usable first row: a null result, a
        /// "no data" result, or one whose result starts with the database error text. Otherwise it
        /// updates the row whose archive_id the first result holds. Dates are written with
        /// dateFormat, and the update also increments updateCounter.
        /// </summary>
        private int SaveRecord(string _sqlinfo, string dateFormat)
        {
            int nReturn = 0;

            List<Dictionary<string, string>> read = SQL_Core.ReadQuery(_sqlinfo);

            if (read == null || read[0]["result"] == "no data" || read[0]["result"].StartsWith("Error when accessing database."))
            {
                archive_id = nReturn = SQL_Core.ExecuteQuery("INSERT INTO Archive (hash_onlyHdd, hash_wholeFile, meta_id, pMetadataIds, meta_duration, durationMediaInfo, meta_format, meta_video, meta_audios, meta_others, status, flags, flagComment, curr_flag_color, store_typ, store_place, store_place_seg, pat, pmt, size, import_time) "
                        + " VALUES ('" + SqlEscape(_hashHdd) + "', '" + SqlEscape(_hashFile) + "', '" + _metaId + "', '" + SqlEscape(_possibleMetaIds) + "', '" + _techDuration + "', '" + _techDurationByMediaInfo + "', '" + SqlEscape(_techFileformat) + "', '" + SqlEscape(_techVideo) + "', '" + SqlEscape(_techAudios) + "', '" + SqlEscape(_techOthers) + "', '" + (int)_status + "', '" + _flags + "', '" + SqlEscape(_flagComments) + "', '" + _flagColor + "', '" + SqlEscape(_storageType) + "', '" + SqlEscape(_storagePlace) + "', '" + SqlEscape(_storagePlaceSegments) + "', '" + SqlEscape(_pat) + "', '" + SqlEscape(_pmt) + "', '" + _size + "', '" + _importDateTime.ToString(dateFormat) + "'); SELECT LAST_INSERT_ROWID()");
            }
            else
            {
                // The id comes from the matched row, not from this object, so the row updated is
                // the one the lookup found.
                archive_id = Convert.ToInt32(read[0]["archive_id"]);
                nReturn = SQL_Core.ExecuteQuery("UPDATE Archive SET hash_onlyHdd='" + SqlEscape(_hashHdd) + "', hash_wholeFile='" + SqlEscape(_hashFile) + "', meta_id='" + _metaId + "', pMetadataIds='" + SqlEscape(_possibleMetaIds) + "', meta_duration='" + _techDuration + "', durationMediaInfo='" + _techDurationByMediaInfo + "', meta_format='" + SqlEscape(_techFileformat) + "', meta_video='" + SqlEscape(_techVideo) + "', meta_audios='" + SqlEscape(_techAudios) + "', meta_others='" + SqlEscape(_techOthers) + "', status='" + (int)_status + "', flags='" + _flags + "', flagComment='" + SqlEscape(_flagComments) + "', curr_flag_color='" + _flagColor + "', store_typ='" + SqlEscape(_storageType) + "', store_place='" + SqlEscape(_storagePlace) + "', store_place_seg='" + SqlEscape(_storagePlaceSegments) + "', pat='" + SqlEscape(_pat) + "', pmt='" + SqlEscape(_pmt) + "', size='" + _size + "', import_time='" + _importDateTime.ToString(dateFormat) + "', updateCounter=updateCounter+1 WHERE archive_id = '" + read[0]["archive_id"] + "'");
            }

            return nReturn;
        }
        /// <summary>
        /// Writes this entry at most once after loading and returns archive_id. For a new insert,
        /// archive_id is taken from the LAST_INSERT_ROWID result.
        /// </summary>
        public int Save()
        {
            // A disabled object sets archive_id to 0 and returns 0 without any query. A second
            // Save after one load takes this path too.
            if (!_saveEnabled)
            {
                archive_id = 0;
                return archive_id;
            }
            else
            {
                _saveEnabled = false;
            }

            // A non-empty pat replaces _storagePlace before any lookup, so both the store_place
            // lookup and the written store_place use it.
            if (!string.IsNullOrEmpty(pat))
                _storagePlace = pat;

            try
            {
                // Default lookup: rows with the same hash_onlyHdd, storage type and place
                // segments.
                string sqlString =
                   "SELECT * FROM Archive" +
                   " WHERE hash_onlyHdd = '" + SqlEscape(_hashHdd) + "'" +
                   " AND store_typ = '" + SqlEscape(_storageType) + "'" +
                   " AND store_place_seg = '" + SqlEscape(_storagePlaceSegments) + "'"; ;
                const string sqlFormat = "yyyy-MM-dd HH:mm:ss"; // E.g 2014-07-09 11:41:07
                int returnValue;

                // Runs before the branch below. With meta_id 0, the hashes and possibleMetaIds are
                // already empty, so the default lookup matches on an empty hash_onlyHdd. The
                // pMetadataIds lookup is then reached only when meta_id is negative and
                // possibleMetaIds is not an empty string.
                ResetIfNoMetadata();

                // A positive meta_id matches on whole-file hash, meta_id, size and store_place
                // instead.
                if (meta_id > 0)
                {
                    sqlString =
                        "SELECT * FROM Archive" +
                        " WHERE hash_wholeFile = '" + SqlEscape(_hashFile) + "'" +
                        " AND meta_id = '" + _metaId + "'" + // Possible due to UPDATE to metadata that already saved
                        " AND size = '" + _size + "'" +
                        " AND store_place = '" + SqlEscape(_storagePlace) + "'";
                }
                else if (possibleMetaIds != "")
                {
                    sqlString =
                        "SELECT * FROM Archive" +
                        " WHERE pMetadataIds = '" + SqlEscape(_possibleMetaIds) + "'" +
                        " AND store_typ = '" + SqlEscape(_storageType) + "'" +
                        " AND store_place_seg = '" + SqlEscape(_storagePlaceSegments) + "'";
                }

                // SaveRecord sets archive_id on both the insert and the update path, and that
                // value is what the next line returns.
                returnValue = SaveRecord(sqlString, sqlFormat);

                return archive_id;
            }
            catch (System.Exception systemException)
            {
                throw new System.ApplicationException("DboArchive.Save failed. " + systemException.Message, systemException);
            }
        }
    }
}
