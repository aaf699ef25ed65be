/*
 * Holds the properties shared by audio tracks on top of the PID, stream id and type from Track:
 * bitrate, sampling rate, an integer mode, delay, language, a format text and activity, selection
 * and conversion flags. Each subclass supplies its own Clone that repeats these copies. Selected
 * is excluded from XML, so after deserialization it is false.
 */
using System;
using System.Xml.Serialization;

using PvLogiciels.dotNetProtector;

namespace TORBENIX.DetectRecordings.Projects
{
    [ObfuscationAttribute( Exclude = true, Feature = "xml-member-accessors" )]
    public class AudioTrack : Track
    {
        /// <summary>
        /// A public field rather than a property; the ToString methods print it as the format
        /// description.
        /// </summary>
        public string FormatText;

        #region Fields

        bool m_selected;
        bool m_active = false;

        int m_delay;
        int m_bitrate;
        int m_samplingrate;
        int m_mode;

        string m_languageCode;
        #endregion


        #region Methods

        public AudioTrack()
        {
            ConvertToAc3 = false;
        }
        #endregion


        #region Properties

        [XmlElement]
        public int Bitrate { get { return m_bitrate; } set { m_bitrate = value; } }
        [XmlElement]
        public int Samplingrate { get { return m_samplingrate; } set { m_samplingrate = value; } }
        [XmlElement]
        public int Mode { get { return m_mode; } set { m_mode = value; } }
        [XmlElement]
        public int Delay { get { return m_delay; } set { m_delay = value; } }

        /// <summary>
        /// gets/sets active-mode
        /// </summary>
        [XmlElement]
        public bool Active { get { return m_active; } set { m_active = value; } }

        /// <summary>
        /// Not serialized, but Clone still copies it, so a clone keeps the in-memory selection.
        /// </summary>
        [XmlIgnore]
        public bool Selected { get { return m_selected; } set { m_selected = value; } }


        [XmlElement]
        public string LanguageCode { get { return m_languageCode; } set { m_languageCode = value; } }
        [XmlElement]
        public bool ConvertToAc3 { get; set; }

        #endregion

        /// <summary>
        /// Copies every field into a plain AudioTrack; subclasses override this so that a list
        /// clone keeps their runtime type. AudioTrack does not override CompareTo, so comparing
        /// plain instances reaches Track.CompareTo, which throws.
        /// </summary>
        public override object Clone()
        {
            AudioTrack audioTrack = new AudioTrack();

            audioTrack.TrackType = TrackType;
            audioTrack.Bitrate = Bitrate;
            audioTrack.Samplingrate = Samplingrate;
            audioTrack.LanguageCode = LanguageCode;
            audioTrack.Mode = Mode;
            audioTrack.PID = PID;
            audioTrack.StreamId = StreamId;
            audioTrack.Delay = Delay;
            audioTrack.Active = Active;
            audioTrack.Selected = Selected;
            audioTrack.FormatText = FormatText;
            audioTrack.ConvertToAc3 = ConvertToAc3;

            return audioTrack;
        }

        public override string ToString()
        {
            return String.Format( "{0}: {1} ({2}){3}{4}", PID, FormatText, LanguageCode, Active == true ? " active" : "", Selected == true ? " selected" : "" );
        }
    }
}
