/*
 * A subtitle track that adds a composition page id to OtherTrack and overrides Clone and ToString
 * to include it or leave it out.
 */
using System;
using System.Xml.Serialization;

using PvLogiciels.dotNetProtector;

namespace TORBENIX.DetectRecordings.Projects
{
    [ObfuscationAttribute( Exclude = true, Feature = "xml-member-accessors" )]
    public class SubtitleTrack : OtherTrack
    {
        #region Fields

        /// <summary>
        /// Has no XmlElement attribute, but as a public read-write property it is still written as
        /// an element by XmlSerializer.
        /// </summary>
        public int DvbSub_composition_page_id { get; set; }
        #endregion


        #region Methods

        public override object Clone()
        {
            SubtitleTrack track = new SubtitleTrack();

            track.TrackType = TrackType;
            track.PID = PID;
            track.StreamId = StreamId;
            track.LanguageCode = LanguageCode;
            track.OtherTrackInfo = OtherTrackInfo;
            track.HasPts = HasPts;
            track.Active = Active;
            track.DvbSub_composition_page_id = this.DvbSub_composition_page_id;

            return track;
        }

        /// <summary>
        /// Example: PID 131, OtherTrackInfo "DVB", LanguageCode "deu" and active gives "131: DVB
        /// (deu) active"; the page id is not printed.
        /// </summary>
        public override string ToString()
        {
            return String.Format( "{0}: {1} ({2}){3}", PID, OtherTrackInfo, LanguageCode, Active == true ? " active" : "" );
        }
        #endregion
    }
}
