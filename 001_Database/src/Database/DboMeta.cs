using System;

namespace Database
{
  /// <summary>
  /// Record for one catalogued title; meta_id links it to per-user DboUserMeta rows.
  /// </summary>
  public class DboMeta
  {
    public bool _saveEnabled;
    public bool _quickSave;
    public int meta_id;
    private string _metaSrc;
    private string _metaSrc_id;
    private string _metaSrc_id2;
    private DateTime _metaUpdateTime;
    private string _name;
    private string _nameSub;
    private int _seriesSeasonNo;
    private int _seriesEpisodeNo;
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

    public bool GUI_showCover { get; set; }

    /// <summary>
    /// Members carry explicit values, so existing numbers must stay fixed if they are stored or
    /// compared as integers.
    /// </summary>
    public enum ImageType
    {
      CoverOriginal = 0,
      Cover = 1,
      CoverBlurred = 2,
      CoverThumb = 3,
      FanartOriginal = 4,
    }

    /// <summary>
    /// Nested enum shares its name with the _type field's concept but the field holds a string, not
    /// this enum.
    /// </summary>
    public enum Type
    {
      movie = 0,
      series = 1,
      movieSeries = 2,
    }
  }
}
