/*
 * Copies audio and other track lists two ways, by XML serialization and by Clone, and compares the
 * copies' text, subtype fields and lookups by PID. It then writes a PID-keyed TrackDictionary
 * through DataContractSerializer and reads it back, and finally sorts and compares tracks. Derived
 * track types are passed to both serializers as known types, so the copies come back as the same
 * subclasses.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using TORBENIX.DetectRecordings.Projects;
using Xunit;

namespace BackEnd.Tests.TS
{
    public class TrackTests
    {
        static T RoundTrip<T>(T value, params Type[] types)
        {
            // The extra types let XmlSerializer write and read the derived track classes held in a
            // list of a base type.
            var serializer = new XmlSerializer(typeof(T), types);
            var text = new StringWriter();
            serializer.Serialize(text, value);
            return (T)serializer.Deserialize(new StringReader(text.ToString()));
        }

        [Fact]
        public void DescribesSerialisesClonesAndSortsTracks()
        {
            var audios = new AudioTrackList {
                new Ac3AudioTrack { PID = 0x103, TrackType = TrackType.Ac3Audio, LanguageCode = "deu", Mode = 7, EAC3 = true, Ac3LfMode = Ac3AudioTrack.LfMode.On },
                new MpegAudioTrack { PID = 0x101, TrackType = TrackType.MpegAudio, Layer = 2, MpegID = 1, Format = MpegAudioTrack.Mp2Format.JointStereo },
                new AudioTrack { PID = 0x102, LanguageCode = "eng", Bitrate = 192000 } };
            var others = new OtherTrackList {
                new SubtitleTrack { PID = 0x201, LanguageCode = "deu", DvbSub_composition_page_id = 2 },
                new TeletextTrack { PID = 0x202, LanguageCode = "fra", SubtitlePage = 150 },
                new OtherTrack { PID = 0x203, LanguageCode = "ita", HasPts = true } };
            // Known types for both serializers; the DataContract one is given the base AudioTrack
            // and OtherTrack as well.
            Type[] types = { typeof(Ac3AudioTrack), typeof(MpegAudioTrack), typeof(SubtitleTrack), typeof(TeletextTrack) };

            // Each copy is checked the same way, so the XML round trip and Clone must both match
            // the original.
            foreach (AudioTrackList copy in new[] { RoundTrip(audios, types), (AudioTrackList)audios.Clone() })
            {
                Assert.Equal(audios.Select(a => a.ToString()), copy.Select(a => a.ToString()));
                // Mode 7 comes back as the DD32 channel mode.
                Assert.Equal(Ac3AudioTrack.Ac3Mode.DD32, ((Ac3AudioTrack)copy[0]).Ac3ChannelMode);
                Assert.Equal(Ac3AudioTrack.LfMode.On, ((Ac3AudioTrack)copy[0]).Ac3LfMode);
                Assert.Equal(192000, copy.Get(0x102).Bitrate);
            }
            // Clone copies the elements, not just the list.
            Assert.NotSame(audios[0], ((AudioTrackList)audios.Clone())[0]);
            foreach (OtherTrackList copy in new[] { RoundTrip(others, types), (OtherTrackList)others.Clone() })
            {
                Assert.Equal(others.Select(o => o.GetType()), copy.Select(o => o.GetType()));
                Assert.Equal(new[] { "deu", "fra", "ita" }, copy.Select(o => o.LanguageCode));
                Assert.Equal(2, ((SubtitleTrack)copy[0]).DvbSub_composition_page_id);
                Assert.Equal(150, ((TeletextTrack)copy[1]).SubtitlePage);
                Assert.True(copy.Get(0x203).HasPts);
            }

            var tracks = new TrackDictionary();
            // Tracks keyed by PID; the six PIDs are distinct.
            foreach (Track track in audios.Cast<Track>().Concat(others)) tracks[track.PID] = track;
            var contract = new DataContractSerializer(typeof(TrackDictionary), types.Concat(new[] { typeof(AudioTrack), typeof(OtherTrack) }));
            var stream = new MemoryStream();
            contract.WriteObject(stream, tracks);
            stream.Position = 0;
            var read = (TrackDictionary)contract.ReadObject(stream);
            // Keys and the text of each track survive the DataContract round trip.
            Assert.Equal(tracks.Keys, read.Keys);
            Assert.Equal(tracks.Values.Select(t => t.ToString()), read.Values.Select(t => t.ToString()));

            audios.SortByPID();
            Assert.Equal(new[] { 0x101, 0x102, 0x103 }, audios.Select(a => a.PID));
            // Any track sorts after null.
            Assert.Equal(1, audios[0].CompareTo(null));
            Assert.True(audios[2].CompareTo(audios[0]) > 0);
            // Comparing an audio track with a subtitle track throws ApplicationException instead
            // of ordering them.
            Assert.Throws<ApplicationException>(() => audios[0].CompareTo(others[0]));
        }
    }
}
