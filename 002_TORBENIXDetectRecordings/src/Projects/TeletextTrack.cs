/*
 * A teletext track that adds a subtitle page number to OtherTrack. Clone copies the page along
 * with the base fields, and ToString shows it after a P.
 */
using System;
using System.Xml.Serialization;
using PvLogiciels.dotNetProtector;

namespace TORBENIX.DetectRecordings.Projects
{
    [ObfuscationAttribute( Exclude = true, Feature = "xml-member-accessors" )]
    public class TeletextTrack : OtherTrack
    {
        #region Fields

        /// <summary>
        /// Stays 0 until set.
        /// </summary>
        int m_subtitlePage = 0;

        #endregion

        #region Methods

        public override object Clone()
        {
            TeletextTrack track = new TeletextTrack();

            track.TrackType = TrackType;
            track.PID = PID;
            track.StreamId = StreamId;
            track.LanguageCode = LanguageCode;
            track.OtherTrackInfo = OtherTrackInfo;
            track.HasPts = HasPts;
            track.Active = Active;
            track.SubtitlePage = SubtitlePage;

            return track;
        }
        #endregion

        #region Properties

        [XmlElement]
        public int SubtitlePage { get { return m_subtitlePage; } set { m_subtitlePage = value; } }
        #endregion

        public override string ToString()
        {
            // Example: PID 140, SubtitlePage 150, LanguageCode "deu" and not active gives "140:
            // Teletext P150 (deu)"; OtherTrackInfo is not printed.
            return String.Format("{0}: Teletext P{1} ({2}){3}", PID, SubtitlePage, LanguageCode, Active == true ? " active" : "");
        }
	}
}
