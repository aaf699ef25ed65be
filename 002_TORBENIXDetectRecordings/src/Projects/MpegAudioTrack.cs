/*
 * Describes an MPEG audio track: it adds an Mp2Format channel format, the layer, the MPEG id and a
 * CRC flag to AudioTrack. Clone copies the base and MPEG properties by hand, CompareTo orders by
 * PID, and ToString prints the id, layer and format on one line.
 */
using System;
using System.Xml.Serialization;

using PvLogiciels.dotNetProtector;

namespace TORBENIX.DetectRecordings.Projects
{
    [ObfuscationAttribute( Exclude = true, Feature = "xml-member-accessors" )]
    public class MpegAudioTrack : AudioTrack
	{
        private static readonly string[] m_modeString = {"Mono", "Single", "Joint", "Dual", "Stereo"};

        #region Fields

        /// <summary>
        /// Separate from the inherited integer Mode; nothing in this class derives one from the
        /// other.
        /// </summary>
        [XmlElement]
        public Mp2Format Format { get; set; }

        [XmlElement]
        public int Layer { get; set; }

        [XmlElement]
        public int MpegID { get; set; }

        [XmlElement]
        public bool CRC { get; set; }

        #endregion

        #region Constructor

        public MpegAudioTrack()
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// Every base property must be repeated here alongside Format, Layer, MpegID and CRC, or a
        /// cloned list would lose it.
        /// </summary>
        public override object Clone()
        {
            MpegAudioTrack audioTrack = new MpegAudioTrack();

            audioTrack.TrackType = TrackType;
            audioTrack.Bitrate = Bitrate;
            audioTrack.Samplingrate = Samplingrate;
            audioTrack.Format = Format;
            audioTrack.LanguageCode = LanguageCode;
            audioTrack.Mode = Mode;
            audioTrack.PID = PID;
            audioTrack.StreamId = StreamId;
            audioTrack.Delay = Delay;
            audioTrack.Active = Active;
            audioTrack.Selected = Selected;
            audioTrack.FormatText = FormatText;
            audioTrack.ConvertToAc3 = ConvertToAc3;

            audioTrack.Layer = Layer;
            audioTrack.MpegID = MpegID;
            audioTrack.CRC = CRC;

            return audioTrack;
        }

        /// <summary>
        /// Orders the same way as Ac3AudioTrack: by PID only. A null argument yields 1, and a
        /// non-AudioTrack throws ApplicationException.
        /// </summary>
        public override int CompareTo( object obj )
        {
            if ( obj == null )
                return 1;

            AudioTrack audioTrack = obj as AudioTrack;
            if ( audioTrack == null )
                throw new System.ApplicationException( "audiotrack.CompareTo(obj):obj != AudioTrack" );

            return PID.CompareTo( audioTrack.PID );
        }

        /// <summary>
        /// Example: PID 130, MpegID 1, Layer 2, Format Stereo, LanguageCode "eng" and active gives
        /// "130: MPEG1.2 Stereo (eng) active"; FormatText is not printed here.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0}: MPEG{1}.{2} {3} ({4}){5}{6}", PID, MpegID, Layer, Format, LanguageCode, 
							Active == true ? " active" : "", 
							Selected == true ? " selected" : "");
        }
		#endregion

        #region Enums

        /// <summary>
        /// The numbers 0 to 4 are set explicitly, and XML uses the names shown, such as
        /// JointStereo.
        /// </summary>
        public enum Mp2Format
        {
            [XmlEnum("Mono")]
            Mono = 0,
            [XmlEnum("SingleChannel")]
            SingleChannel = 1,
            [XmlEnum("JointStereo")]
            JointStereo = 2,
            [XmlEnum("DualChannel")]
            DualChannel = 3,
            [XmlEnum("Stereo")]
            Stereo = 4,
        }
        #endregion
    }
}
