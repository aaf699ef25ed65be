/*
 * Holds one row of the Meta table as private fields behind public properties, with enums for image
 * and entry kinds. The id constructor reads the row through the shared SQLiteDatabase instance and
 * converts each column. Save writes every field back as text and chooses between insert and update
 * by meta_id. meta_id links the two: it stays 0 until a load finds a row or an insert succeeds, so
 * the next Save on the same object updates that row.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Database
{
  public class DboMeta
  {
    public bool _saveEnabled;
    public bool _quickSave;
    /// <summary>
    /// Row key, 0 for an object not yet in the table; Save fills it after a successful insert.
    /// </summary>
    public int meta_id;
    private string _metaSrc;
    private string _metaSrc_id;
    private string _metaSrc_id2;
    private DateTime _metaUpdateTime;
    private string _name;
    private string _nameSub;
    private int _seriesSeasonNo;
    private int _seriesEpisodeNo;
    /// <summary>
    /// Raw text of the entry kind; the type getter parses it on each read, so any name read from
    /// the table is kept until the setter overwrites it.
    /// </summary>
    private string _type;
    private string _description;
    private string _actors;
    private string _directors;
    private string _writers;
    private string _genres;
    private string _coverPath;
    private DateTime _coverUpdateTime;
    private DateTime _published;
    private int _fsk;
    private int _durationPreset;
    private string _videos;
    private int _averageVote;

    /// <summary>
    /// Not part of the table: neither the loading constructor nor Save touches it.
    /// </summary>
    public bool GUI_showCover { get; set; }

    public bool quickSave { get { return _quickSave; } set { _quickSave = value; } }
    public string metaSrc { get { return _metaSrc; } set { _metaSrc = value; } }
    public string metaSrc_id { get { return _metaSrc_id; } set { _metaSrc_id = value; } }
    public DateTime metaUpdateTime { get { return _metaUpdateTime; } set { _metaUpdateTime = value; } }
    public string name { get { return _name; } set { _name = value; } }
    public string nameSub { get { return _nameSub; } set { _nameSub = value; } }
    public int seriesSeasonNo { get { return _seriesSeasonNo; } set { _seriesSeasonNo = value; } }
    public int seriesEpisodeNo { get { return _seriesEpisodeNo; } set { _seriesEpisodeNo = value; } }
    /// <summary>
    /// Stored as the enum name in _type; an empty or unknown name reads as movie.
    /// </summary>
    public Type type
    {
      get { Type t; return Enum.TryParse(_type, out t) ? t : Type.movie; }
      set { _type = value.ToString(); }
    }
    public string description { get { return _description; } set { _description = value; } }
    public string actors { get { return _actors; } set { _actors = value; } }
    public string directors { get { return _directors; } set { _directors = value; } }
    public string writers { get { return _writers; } set { _writers = value; } }
    public string genres { get { return _genres; } set { _genres = value; } }
    public string coverPath { get { return _coverPath; } set { _coverPath = value; } }
    public DateTime coverUpdateTime { get { return _coverUpdateTime; } set { _coverUpdateTime = value; } }
    public DateTime published { get { return _published; } set { _published = value; } }
    public int fsk { get { return _fsk; } set { _fsk = value; } }
    public int durationPreset { get { return _durationPreset; } set { _durationPreset = value; } }
    public string videos { get { return _videos; } set { _videos = value; } }
    public int averageVote { get { return _averageVote; } set { _averageVote = value; } }

    public DboMeta()
    {
      // These string fields start empty rather than null, so a new object's properties return
      // empty text.
      _metaSrc = _metaSrc_id = _name = _nameSub = _description = _actors = _directors = _writers = _genres = _coverPath = _videos = "";
    }

    /// <summary>
    /// Loads the Meta row with this meta_id. If no row matches, the object keeps its defaults,
    /// including meta_id 0, so Save would insert a new row.
    /// </summary>
    public DboMeta(int _meta_id) : this()
    {
      // The id goes in as the @id parameter instead of being pasted into the SQL text.
      DataTable dt = SQLiteDatabase.SqlInstance().GetDataTable("SELECT * FROM Meta WHERE meta_id = @id;", new Dictionary<string, object> { { "@id", _meta_id } });
      foreach (DataRow row in dt.Rows)
      {
        meta_id = Convert.ToInt32(row["meta_id"]);
        _metaSrc = Convert.ToString(row["metaSrc"]);
        _metaSrc_id = Convert.ToString(row["metaSrc_id"]);
        _metaSrc_id2 = Convert.ToString(row["metaSrc_id2"]);
        _metaUpdateTime = Convert.ToDateTime(row["metaUpdateTime"]);
        _name = Convert.ToString(row["name"]);
        _nameSub = Convert.ToString(row["nameSub"]);
        _seriesSeasonNo = Convert.ToInt32(row["seriesSeasonNo"]);
        _seriesEpisodeNo = Convert.ToInt32(row["seriesEpisodeNo"]);
        _type = Convert.ToString(row["type"]);
        _description = Convert.ToString(row["description"]);
        _actors = Convert.ToString(row["actors"]);
        _directors = Convert.ToString(row["directors"]);
        _writers = Convert.ToString(row["writers"]);
        _genres = Convert.ToString(row["genres"]);
        _coverPath = Convert.ToString(row["coverPath"]);
        _coverUpdateTime = Convert.ToDateTime(row["coverUpdateTime"]);
        _published = Convert.ToDateTime(row["published"]);
        _fsk = Convert.ToInt32(row["fsk"]);
        _durationPreset = Convert.ToInt32(row["durationPreset"]);
        _videos = Convert.ToString(row["videos"]);
        _averageVote = Convert.ToInt32(row["averageVote"]);
        // Only the first matching row is copied; the break ends the loop after it.
        break;
      }
    }

    /// <summary>
    /// A meta_id of 0 or less inserts a row and takes the new id from last_insert_rowid;
    /// otherwise it updates the row by id. Returns true when a row was written.
    /// </summary>
    public bool Save()
    {
      // A fixed pattern with zero-padded fields and a 24-hour clock, so stored times don't depend
      // on the current culture.
      const string sqlFormat = "yyyy-MM-dd HH:mm:ss";
      // Maps column names to values; numbers and dates are turned into text here, and meta_id is
      // left out because it only selects or receives the row key.
      Dictionary<string, string> strs = new Dictionary<string, string>()
      {
        { "metaSrc", _metaSrc }, { "metaSrc_id", _metaSrc_id }, { "metaSrc_id2", _metaSrc_id2 },
        { "metaUpdateTime", _metaUpdateTime.ToString(sqlFormat) }, { "name", _name }, { "nameSub", _nameSub },
        { "seriesSeasonNo", _seriesSeasonNo.ToString() }, { "seriesEpisodeNo", _seriesEpisodeNo.ToString() },
        { "type", _type }, { "description", _description }, { "actors", _actors }, { "directors", _directors },
        { "writers", _writers }, { "genres", _genres }, { "coverPath", _coverPath },
        { "coverUpdateTime", _coverUpdateTime.ToString(sqlFormat) }, { "published", _published.ToString(sqlFormat) },
        { "fsk", _fsk.ToString() }, { "durationPreset", _durationPreset.ToString() }, { "videos", _videos },
        { "averageVote", _averageVote.ToString() }
      };
      SQLiteDatabase db = SQLiteDatabase.SqlInstance();
      // A positive id means the row already exists, so the condition targets it by key.
      if (meta_id > 0)
      {
        return db.Update("Meta", strs, $"meta_id = {meta_id}");
      }
      bool flag = db.Insert("Meta", strs);
      if (flag)
      {
        // Read right after the insert so it gives this row's new id; storing it makes the next
        // Save update instead of inserting again.
        meta_id = int.Parse(db.ExecuteScalar("SELECT last_insert_rowid()"));
      }
      return flag;
    }

    public enum ImageType
    {
      CoverOriginal = 0,
      Cover = 1,
      CoverBlurred = 2,
      CoverThumb = 3,
      FanartOriginal = 4,
    }

    /// <summary>
    /// The type property stores members by name, and Enum.TryParse is case-sensitive by default, so
    /// "MovieSeries" reads as 5, not 2. Renaming a member would make old rows read as movie.
    /// </summary>
    public enum Type
    {
      movie = 0,
      series = 1,
      movieSeries = 2,
      SingleMovie = 3,
      EpisodeSeries = 4,
      MovieSeries = 5,
      episode = 6,
    }
  }
}
