/*
 * Describes an Ac3 audio track: it adds a channel layout derived from the inherited integer Mode,
 * a low-frequency mode and an EAC3 flag to the AudioTrack fields. Clone builds a new instance and
 * copies every base and Ac3 property by hand, so any property added here or to AudioTrack must
 * also be added to this copy. CompareTo orders tracks by PID.
 */
using System;
using System.Xml.Serialization;
using PvLogiciels.dotNetProtector;

namespace TORBENIX.DetectRecordings.Projects
{
    [ObfuscationAttribute( Exclude = true, Feature = "xml-member-accessors" )]
    public class Ac3AudioTrack : AudioTrack
    {
        #region Fields

        /// <summary>
        /// Maps Mode to a layout: 0 and 2 both give DD20, 1 gives DD10, and 3 to 7 give DD30, DD21,
        /// DD31, DD22 and DD32. Any other value, negative or above 7, falls through to DD20, and
        /// DD11 is never returned. There is no setter, so the layout changes only through Mode.
        /// </summary>
        [XmlElement]
        public Ac3AudioTrack.Ac3Mode Ac3ChannelMode
        {
            get
            {
                switch ( Mode )
                {
                    case 0:
                        return Ac3Mode.DD20;
                    case 1:
                        return Ac3Mode.DD10;
                    case 2:
                        return Ac3Mode.DD20;
                    case 3:
                        return Ac3Mode.DD30;
                    case 4:
                        return Ac3Mode.DD21;
                    case 5:
                        return Ac3Mode.DD31;
                    case 6:
                        return Ac3Mode.DD22;
                    case 7:
                        return Ac3Mode.DD32;
                }

                return Ac3Mode.DD20;
            }
        }

        [XmlElement]
        public Ac3AudioTrack.LfMode Ac3LfMode { get; set; }

        [XmlElement]
        public bool EAC3 { get; set; }

        #endregion


        #region Methods

        public Ac3AudioTrack()
        {
            Ac3LfMode = LfMode.Off;
            EAC3 = false;
        }

        public override object Clone()
        {
            Ac3AudioTrack audioTrack = new Ac3AudioTrack();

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
            audioTrack.Ac3LfMode = Ac3LfMode;
            audioTrack.EAC3 = EAC3;
            audioTrack.FormatText = FormatText;
            audioTrack.ConvertToAc3 = ConvertToAc3;

            return audioTrack;
        }

        /// <summary>
        /// Orders by PID alone. A null argument returns 1, so null sorts before this track, and any
        /// object that is not an AudioTrack throws ApplicationException. Example: PID 0x100 against
        /// 0x101 gives a negative result.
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
        /// Example: PID 129, FormatText "AC3 2.0", LanguageCode "deu", active and not selected
        /// gives "129: AC3 2.0 (deu) active".
        /// </summary>
        public override string ToString()
        {
            return String.Format( "{0}: {1} ({2}){3}{4}", PID, FormatText, LanguageCode, Active == true ? " active" : "", Selected == true ? " selected" : "" );
        }
        #endregion


        #region  Enums

        public enum Ac3Mode
        {
            [XmlEnum( "DD11" )]
            DD11,
            [XmlEnum( "DD10" )]
            DD10,

            [XmlEnum( "DD20" )]
            DD20,

            [XmlEnum( "DD30" )]
            DD30,
            [XmlEnum( "DD21" )]
            DD21,
            [XmlEnum( "DD31" )]
            DD31,
            [XmlEnum( "DD22" )]
            DD22,
            [XmlEnum( "DD32" )]
            DD32
        }

        /// <summary>
        /// Written to XML as SubOn and SubOff; Off is 0, so it is also the value of a field that
        /// was never set.
        /// </summary>
        public enum LfMode
        {
            [XmlEnum( "SubOn" )]
            On = 0x1,

            [XmlEnum( "SubOff" )]
            Off = 0x0
        }
        #endregion
    }
}
