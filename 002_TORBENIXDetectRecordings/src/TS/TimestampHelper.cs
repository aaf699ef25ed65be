/*
 * Finds places in a recording where video PTS or PCR values drop below the previous one and offers
 * timestamps corrected across those drops. The constructor runs both scans through the TSreader
 * and stores each drop as a WraparoundReport keyed by the start of the block being scanned. The
 * PTS scan stops at the video track's last key frame with a PTS, and after that point CheckPts
 * adds reports as timestamps are read. GetCorrectedPts and GetCorrectedPcr add up the drops from
 * their own dictionary, and the position lookups search the PTS reports.
 */
using System.Collections.Generic;
using TORBENIX.DetectRecordings.Basics;
using TORBENIX.DetectRecordings.Projects;
using System.Linq;

namespace TORBENIX.DetectRecordings.TS
{
    /// <summary>
    /// Helps calculating correct PTS.
    /// </summary>
    public class TimestampHelper
    {
        private TSreader TsReader;
        /// <summary>
        /// Set once, by the first video PTS the scan meets.
        /// </summary>
        private Timestamp videoTimestamp_diffZero;
        private VideoTrack videoTrack;
        private Dictionary<long, WraparoundReport> wraparoundReportsPts;
        private Dictionary<long, WraparoundReport> wraparoundReportsPcr;
        private bool wraparoundsDetected;

        public TimestampHelper(TSreader reader, VideoTrack videoTrack)
        {
            this.videoTrack = videoTrack;
            this.TsReader = reader;

            // Detection runs here, so both report dictionaries exist before any Get method or
            // CheckPts is called.
            DetectWraparounds();
        }

        private void DetectWraparounds()
        {
            wraparoundReportsPts = new Dictionary<long, WraparoundReport>();
            wraparoundReportsPcr = new Dictionary<long, WraparoundReport>();

            DetectWraparoundsPts();
            DetectWraparoundsPcr();

            wraparoundsDetected = true;
        }
        private void DetectWraparoundsPts()
        {
            long begin = 0;
            Timestamp lastTs = null;

            // Scans only up to the last video key frame that carries a PTS. Later packets are
            // checked by CheckPts as the reader hands them out.
            while (begin < videoTrack.LastKeyFrameWithPTS)
            {
                long end = TsReader.GetMPacketAsTransportPacket(begin,
                        delegate (TransportPacket tp)
                        {
                            // Only PES packets with stream id 224 (0xE0, the first MPEG video
                            // stream) that carry a PTS take part.
                            if (tp.HasPES && (tp.Pes.StreamID == 224) && (tp.Pes.PtsNoCorrection != null))
                            {
                                Timestamp newTs = tp.Pes.PtsNoCorrection;

                                if (videoTimestamp_diffZero == null)
                                {
                                    videoTimestamp_diffZero = newTs;
                                }
                                else if ((lastTs != null) && newTs.IsSmallerThen(lastTs))
                                {
                                    // The key is the block start begin, not the packet's own
                                    // position, so two drops in one block keep only the later
                                    // report.
                                    wraparoundReportsPts[begin] = new WraparoundReport(lastTs, newTs);
                                }

                                lastTs = newTs;
                            }
                            return false;
                        }, TSreader.TsMPacketCount * 10, false);

                // A negative end ends the loop by jumping to the limit; otherwise scanning resumes
                // one packet length after end.
                begin = (end >= 0) ? end + TsReader.GetPacketLength() : videoTrack.LastKeyFrameWithPTS;
            }
        }
        private void DetectWraparoundsPcr()
        {

            long begin = 0;
            long fileLength = TsReader.GetFileLength();
            Timestamp lastTs = null;

            // Detect PCR-Wraparounds
            while (begin < fileLength)
            {
                long end = TsReader.GetMPacketAsTransportPacket(begin,
                        delegate (TransportPacket tp)
                        {
                            if (tp.PCR_Flag && (tp.PcrNoCorrection != null))
                            {
                                Timestamp newTs = tp.PcrNoCorrection;

                                // PCRs of all PIDs are compared in file order, so a decrease from
                                // any PCR to the next one counts.
                                if ((lastTs != null) && newTs.IsSmallerThen(lastTs))
                                {
                                    wraparoundReportsPcr[begin] = new WraparoundReport(lastTs, newTs);
                                }

                                lastTs = newTs;
                            }
                            return false;
                        }, TSreader.TsMPacketCount * 10, false);

                begin = (end >= 0) ? end + TsReader.GetPacketLength() : fileLength;
            }
        }


        /// <summary>
        /// Last PTS seen for each PID, with the position it was read at; only CheckPts reads and
        /// writes it.
        /// </summary>
        private Dictionary<long, PositionTimestamp> lastPts = new Dictionary<long, PositionTimestamp>();

        /// <summary>
        /// Called by the reader for each PTS it hands out, with the position of its packet. The
        /// scan stops at the last key frame with a PTS, so further on a PTS below the last one of
        /// its PID, read at an earlier packet, is reported as a wraparound at its packet; reading
        /// again from the start reports none.
        /// </summary>
        public void CheckPts(Timestamp pts, long pid, long pos)
        {
            PositionTimestamp last;
            // Example: PID 224 was last seen at position 5000 with value 900; a value of 100 at
            // 6000, past the last key frame, adds a report at 6000. Each call then replaces the
            // stored entry, whether it reported or not.
            if (pos > videoTrack.LastKeyFrameWithPTS && lastPts.TryGetValue(pid, out last) && last.Position < pos && pts.IsSmallerThen(last.Time))
            {
                wraparoundReportsPts[pos] = new WraparoundReport(last.Time, pts);
            }
            lastPts[pid] = new PositionTimestamp(pos, pts);
        }

        public Timestamp GetCorrectedPts(Timestamp timestamp, long postion)
        {
            // Only a position that is itself a report key is corrected; any other position returns
            // the timestamp unchanged.
            if (!wraparoundReportsPts.ContainsKey(postion))
            {
                return timestamp;
            }

            // Each wraparound up to this position adds its own offset.
            return timestamp + wraparoundReportsPts.Where(r => r.Key <= postion)
                .Aggregate((Timestamp)0, (diff, r) => diff + (r.Value.LastTs - r.Value.NewTs));
        }

        private long GetAbsolutValue(long a)
        {
            if (a < 0)
                return -a;
            else
                return a;
        }


        /// <summary>
        /// Takes the first key above the position in the dictionary's enumeration order, which is
        /// not sorted; returns 0 when none matches.
        /// </summary>
        public long GetNextWraparoundPos(long currentPosition)
        {
            return ((from k in wraparoundReportsPts select k.Key).FirstOrDefault(currentPos => (currentPosition < currentPos)));
        }

        public long GetPrevWraparoundPos(long currentPosition)
        {
            // Sorts the keys descending and takes the largest below the position, or 0 if there is
            // none, which looks the same as a report at position 0.
            return ((from k in wraparoundReportsPts orderby k.Key descending select k.Key).FirstOrDefault(currentPos => (currentPos < currentPosition)));
        }


        public Timestamp GetCorrectedPcr(Timestamp timestamp, long postion)
        {
            // Same lookup and summing as GetCorrectedPts, but over the PCR reports.
            if (!wraparoundReportsPcr.ContainsKey(postion))
            {
                return timestamp;
            }

            // The PCR wraparounds give their own offset, apart from the PTS ones.
            return timestamp + wraparoundReportsPcr.Where(r => r.Key <= postion)
                .Aggregate((Timestamp)0, (diff, r) => diff + (r.Value.LastTs - r.Value.NewTs));
        }

        /// <summary>
        /// A PTS together with the position of its packet.
        /// </summary>
        private struct PositionTimestamp
        {
            public long Position;
            public Timestamp Time;

            public PositionTimestamp(long _pos, Timestamp _timesampt)
            {
                Position = _pos;
                Time = _timesampt;
            }
        }

        /// <summary>
        /// The timestamps just before and after a drop; for each report at or before a position,
        /// the Get methods add LastTs minus NewTs.
        /// </summary>
        private struct WraparoundReport
        {
            public Timestamp LastTs;
            public Timestamp NewTs;

            public WraparoundReport(Timestamp _lastTs, Timestamp _newTs)
            {
                LastTs = _lastTs;
                NewTs = _newTs;
            }
        }
    }
}
