using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml.Serialization;

using PvLogiciels.dotNetProtector;

namespace TORBENIX.DetectRecordings.Projects
{
    /// <summary>
    /// The video track of a recording: the files it is stored in, where the reader stops, its
    /// fingerprint data and the external metadata source it is linked to.
    /// </summary>
    [ObfuscationAttribute( Exclude = true, Feature = "xml-member-accessors" )]
    public class VideoTrack : Track
    {
        #region Properties

        /// <summary>
        /// The files of the recording; a split recording is read in file-name order.
        /// </summary>
        [XmlElement]
        public StringCollection FileSegments { get; set; } = new StringCollection();
        /// <summary>
        /// PID of the PMT; 0 takes it from the PAT.
        /// </summary>
        [XmlElement]
        public long Pmt { get; set; }
        [XmlElement]
        public long LastFilePos { get; set; }
        /// <summary>
        /// Position of the last key frame with a PTS; the PTS wraparound scan stops there.
        /// </summary>
        [XmlElement]
        public long LastKeyFrameWithPTS { get; set; }
        [XmlElement]
        public long LastKeyFrameByte { get; set; }
        [XmlElement]
        public long FileLength { get; set; }

        [XmlElement]
        public long Hash { get; set; }
        [XmlElement]
        public string FingerPrint { get; set; }
        [XmlElement]
        public long IntputDataInTSPackages { get; set; }
        [XmlElement]
        public int ReferentialTagCounter { get; set; }
        [XmlElement]
        public int SampleDuration { get; set; }
        [XmlElement]
        public int SampleSize { get; set; }
        [XmlElement]
        public int Version { get; set; }
        /// <summary>
        /// One track per fingerprint block.
        /// </summary>
        [XmlElement]
        public List<VideoTrack> videoTrackList { get; set; } = new List<VideoTrack>();

        [XmlElement]
        public string ExternalDataSrc { get; set; }
        [XmlElement]
        public string ExternalDataId { get; set; }
        [XmlElement]
        public int ExternalDataSeasonId { get; set; }
        [XmlElement]
        public int ExternalDataEpisodeId { get; set; }
        #endregion
    }
}
