/*
 * Describes a non-audio track: it adds a format text, a language, a PTS flag and an active flag to
 * the Track fields, and SubtitleTrack and TeletextTrack build on it. OtherTrackInfo is excluded
 * from XML, so after deserialization it is null, while LanguageCode, HasPts and Active come back.
 */
using System.Xml.Serialization;

using PvLogiciels.dotNetProtector;

namespace TORBENIX.DetectRecordings.Projects
{
    [ObfuscationAttribute( Exclude = true, Feature = "xml-member-accessors" )]
    public class OtherTrack : Track
    {
        #region Fields

        string m_format;
        bool m_active = false;
        bool m_hasPts = false;
        #endregion

        #region Constructor

        public OtherTrack()
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// Copies OtherTrackInfo as well, so a clone keeps it even though XML does not. CompareTo
        /// is not overridden, so it reaches Track.CompareTo and throws.
        /// </summary>
        public override object Clone()
        {
            OtherTrack track = new OtherTrack();

            track.TrackType = TrackType;
            track.PID = PID;
            track.StreamId = StreamId;
            track.LanguageCode = LanguageCode;
            track.OtherTrackInfo = OtherTrackInfo;
            track.HasPts = HasPts;
            track.Active = Active;

            return track;
        }
        #endregion

        #region Properties

        /// <summary>
        /// gets/sets active-mode
        /// </summary>
        [XmlElement]
        public bool Active { get { return m_active; } set { m_active = value; } }
        /// <summary>
        /// gets/sets timestamps
        /// </summary>
        [XmlElement]
        public bool HasPts { get { return m_hasPts; } set { m_hasPts = value; } }

        [XmlElement]
        public string LanguageCode { get; set; }

        [XmlIgnore]
        public string OtherTrackInfo { get { return m_format; } set { m_format = value; } }
		#endregion
	}
}
