/*
 * Reads transport stream packets from a recording that may be split over several files, treating
 * the files as one byte range. Position maps an absolute offset onto the readers and their sizes,
 * and the readFromFile helpers join reads that cross into the next file. ReadNextTpBuffered reads
 * through a large buffer, ReadNextTP reads unbuffered and resynchronizes on damaged data, and
 * ReadPrevTP reads backwards without moving the position. Every valid packet that starts a payload
 * unit with a PTS is reported to the timestamp helper.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Threading;

using TORBENIX.DetectRecordings.Basics;
using TORBENIX.DetectRecordings.Projects;
using PvLogiciels.dotNetProtector;

namespace TORBENIX.DetectRecordings.TS
{
    [ObfuscationAttribute( Exclude = true, Feature = "xml-member-accessors" )]
    public partial class TSreader
    {
        /// <summary>
        /// One reader per file, in the order Position counts them; m_fileSizes holds their lengths
        /// at the same indices.
        /// </summary>
        private List<BinaryReader> m_readers;
        /// <summary>
        /// Index of the reader in use; Position, ReadNextTP and the crossing reads in readFromFile
        /// change it.
        /// </summary>
        private int m_fileOffset = 0;
        private List<long> m_fileSizes;
        private TrackDictionary m_currentTrackInfo;
        /// <summary>
        /// The M2TS_Mode setter seeks back to this offset only when it is zero or more.
        /// </summary>
        private long m_firstSyncBytePosition;
        private List<long> m_pIDfilter;
        private PMT m_pmtInfo;
        private bool m_hasPAT;
        private bool m_hasPMT;
        private bool m_m2ts_mode;
        private bool m_containsTinyFiles;
        private long m_fileSizeHD;
        private long m_filePosHD;
        /// <summary>
        /// Sum of the lengths of all opened files; FileSize returns the separate m_fileSizeHD
        /// instead.
        /// </summary>
        private long m_fileSize;
        private Dictionary<long, byte> m_pid_pesStreamId;
        private TimestampHelper m_tsHelper;
        private Timestamp m_ptsOffsetBegin;
        private Timestamp m_ptsOffsetEnd;
        private string m_lastErrorMessage;
        private ReaderWriterLockSlim m_dataFifoRW;
        private readonly object m_dataFifoRW_lock = new object();
        private bool m_dataFifoRW_initialized;

        private Timestamp PtsOffsetBegin { get { return m_ptsOffsetBegin; } }
        private Timestamp PtsOffsetEnd { get { return m_ptsOffsetEnd; } }

        /// <summary>
        /// The video track goes into the dictionary first because getPmtPid reads the PMT PID from
        /// there. If openTsFile fails, the constructor stops before searching. Otherwise
        /// m_lastErrorMessage is "no PMT found" when searchPMT fails or leaves m_pmtInfo null, and
        /// null on success.
        /// </summary>
        public TSreader( VideoTrack videoTrack )
        {
            m_currentTrackInfo = new TrackDictionary();
            m_currentTrackInfo[videoTrack.PID] = videoTrack;
            m_pid_pesStreamId = new Dictionary<long, byte>();
            init();

            //open TS file
            if ( openTsFile( videoTrack ) == false )
                return;

            //PMT Info
            long pmtPid = getPmtPid();
            if ( searchPMT( pmtPid ) == false || m_pmtInfo == null )
            {
                m_lastErrorMessage = "no PMT found";
            }
            else
            {
                m_lastErrorMessage = null;
            }
        }

        /// <summary>
        /// Returns the Pmt of the first video track with a nonzero value, and 0 when there is no
        /// dictionary, no video track or only zero values; dictionary order decides which track
        /// wins.
        /// </summary>
        private long getPmtPid()
        {
            if ( m_currentTrackInfo == null )
                return 0;

            long pmtPid = 0;

            foreach ( Track track in m_currentTrackInfo.Values )
            {
                VideoTrack videoTrack = track as VideoTrack;
                if ( videoTrack != null )
                {
                    pmtPid = videoTrack.Pmt;
                }

                if ( pmtPid != 0 )
                    break;
            }

            return pmtPid;
        }

        public TimestampHelper TimestampHelper { get { return m_tsHelper; } }
        public long FirstSyncByte { get { return m_firstSyncBytePosition; } }
        /// <summary>
        /// Returns m_fileSizeHD, which SetFileSize assigns, not the summed m_fileSize.
        /// </summary>
        public long FileSize { get { return m_fileSizeHD; } }
        public void SetFileSize( long size )
        {
            m_fileSizeHD = size;
        }

        [ObfuscationAttribute( Exclude = true, Feature = "xml-member-accessors" )]
        public bool ContainsTinyFiles()
        {
            return m_containsTinyFiles;
        }

        /// <summary>
        /// Reads through m_pmtInfo, so it throws NullReferenceException when no PMT was found.
        /// </summary>
        public long PcrPID { get { return m_pmtInfo.PCR_PID; } }

        public PMT PmtInfo
        {
            get { return m_pmtInfo; }
            set { m_pmtInfo = value; }
        }

        public bool HasPAT
        {
            get { return m_hasPAT; }
            set { m_hasPAT = value; }
        }

        public bool HasPMT
        {
            get { return m_hasPMT; }
            set { m_hasPMT = value; }
        }

        public Dictionary<long, byte> PidPesStreamId
        {
            get { return m_pid_pesStreamId; }
            set { m_pid_pesStreamId = value; }
        }

        /// <summary>
        /// Scans from offset 0 for the first packet that starts a payload unit and carries a PTS,
        /// then restores the old position and packet buffer. Returns -1 when none is found.
        /// </summary>
        private long findFirstTimestamp()
        {
            long posBefore = Position;
            long posFirstTimestamp = -1;
            // the scan fills a buffer of its own; the caller's buffered reading goes on afterwards
            byte[] buffer = m_tp_buffer;
            int bufferPos = m_tp_buffer_pos, nofTpInBuffer = m_nofTpInBuffer;
            long bufferStartPos = m_tpBufferStartPos;
            m_tp_buffer = null;
            // Position 0 is the start of the first file, so the scan covers all the split files in
            // order.
            Position = 0;

            while ( true )
            {
                // Packets read here also pass through the PTS check in ReadNextTpBuffered, so the
                // timestamp helper sees them during the scan.
                TransportPacket tp = ReadNextTpBuffered();

                if ( tp == null )
                    break;

                if ( tp.PayloadUnitStartIndicator && tp.Pts != null )
                {
                    posFirstTimestamp = tp.OffsetInBytes;
                    break;
                }
            }

            // The stream position must be restored together with the buffer fields, because those
            // fields assume the file is where their last refill left it.
            Position = posBefore;
            m_tp_buffer = buffer; m_tp_buffer_pos = bufferPos; m_nofTpInBuffer = nofTpInBuffer; m_tpBufferStartPos = bufferStartPos;
            return posFirstTimestamp;
        }

        [ObfuscationAttribute( Exclude = true, Feature = "xml-member-accessors" )]
        public TrackDictionary GetCurrentTracks()
        {
            return m_currentTrackInfo;
        }

        public bool M2TS_Mode
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return m_m2ts_mode; }
            [System.Diagnostics.DebuggerStepThrough]
            set
            {
                // Setting the same mode again returns here and leaves the read position where it
                // is.
                if ( m_m2ts_mode == value )
                    return;

                m_m2ts_mode = value;

                // A new packet size breaks the current alignment, so the reader goes back to the
                // first sync byte and calls locateTpStart from there.
                if ( m_firstSyncBytePosition >= 0 )
                {
                    Position = m_firstSyncBytePosition;
                    locateTpStart();
                }
            }
        }
        /// <summary>
        /// 192 bytes in M2TS mode, which is 188 plus a 4-byte prefix, and 188 otherwise.
        /// </summary>
        public int TsPaketSize
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return m_m2ts_mode ? 192 : 188; }
        }

        public long Position
        {
            // Adds the sizes of all earlier files to the current reader's position. Example: with
            // sizes 1000 and 2000, reader 1 at 300 gives 1300.
            get
            {
                long absolutePos = m_readers[m_fileOffset].BaseStream.Position;
                for ( int i = 0; i < m_fileOffset; i++ )
                    absolutePos += m_fileSizes[i];
                return absolutePos;
            }
            // Subtracts file sizes until the value falls inside one file. A value at or past the
            // total size stays in the last file, so the end can be restored as well.
            set
            {
                // Example with sizes 1000 and 2000: 1300 becomes reader 1 at 300, exactly 1000
                // becomes reader 1 at 0, and 3500 becomes reader 1 at 2500. With no files the loop
                // never runs and nothing changes.
                for ( int i = 0; i < m_fileSizes.Count; i++ )
                {
                    if ( value >= m_fileSizes[i] && i + 1 < m_fileSizes.Count )
                    {
                        value -= m_fileSizes[i];
                    }
                    else
                    {
                        m_fileOffset = i;
                        m_readers[m_fileOffset].BaseStream.Position = value;
                        return;
                    }
                }
            }
        }

        public List<long> PIDfilter
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return m_pIDfilter; }
            [System.Diagnostics.DebuggerStepThrough]
            set { m_pIDfilter = value; }
        }

        /// <summary>
        /// False once Position has reached the track's LastFilePos, so a LastFilePos of 0 stops at
        /// once.
        /// </summary>
        private bool ContinueSearch( VideoTrack a )
        {
            if ( Position >= a.LastFilePos )
                return false;

            return true;
        }

        /// <summary>
        /// True only when both PAT and PMT were seen, LastFilePos is positive and Position has
        /// reached it.
        /// </summary>
        private bool AbortRescan( VideoTrack a )
        {
            if ( m_hasPAT && m_hasPMT && a.LastFilePos > 0 && Position >= a.LastFilePos )
            {
                return true;
            }

            return false;
        }

        public void Close()
        {
            foreach ( BinaryReader br in m_readers )
            {
                br.Close();
                br.Dispose();
            }
        }

        /// <summary>
        /// True only in the last file, and only when more than zero but fewer than one packet's
        /// bytes remain after the stream position. Example in 188 mode: length 1000 and position
        /// 900 leave 100 bytes, so the result is true. It looks at the file stream, not at the
        /// buffered packet index.
        /// </summary>
        private bool hasIncompleteTpData()
        {
            if ( m_fileOffset + 1 < m_readers.Count )
                return false;

            long diff = m_readers[m_fileOffset].BaseStream.Length - m_readers[m_fileOffset].BaseStream.Position;

            if ( diff == 0 )
                return false;

            if ( diff >= TsPaketSize )
                return false;

            return true;
        }

        private byte[] TpBuffer { get { return m_tp_buffer; } }
        /// <summary>
        /// Holds the byte count of the last refill, which ReadNextTpBuffered compares with
        /// m_tp_buffer_pos times TsPaketSize.
        /// </summary>
        private int m_nofTpInBuffer = 0;
        /// <summary>
        /// Absolute offset of the buffer's first byte, taken from Position before each refill.
        /// </summary>
        private long m_tpBufferStartPos = 0;
        /// <summary>
        /// Capacity in packets, read only when the buffer is allocated: 0xffff packets are
        /// 12,320,580 bytes in 188 mode and 12,582,720 bytes in M2TS mode.
        /// </summary>
        public int TpBufferSize = 0xffff;
        byte[] m_tp_buffer;
        private int m_tp_buffer_pos = 0;

        /// <summary>
        /// Absolute offset of the next buffered packet. Example: buffer start 37600, index 3 and
        /// 188 mode give 37600 + 564 = 38164.
        /// </summary>
        public long BufferedFilePos { get { return m_tpBufferStartPos + (long)(m_tp_buffer_pos * TsPaketSize); } }

        /// <summary>
        /// Hands out packets from m_tp_buffer and refills it from Position when the buffer is
        /// missing or used up. Each refill reads a whole buffer, so Position afterwards points past
        /// the buffer, not at the packet returned.
        /// </summary>
        public TransportPacket ReadNextTpBuffered()
        {
            while ( true )
            {
                // A refill happens once the next packet would start at or beyond the bytes
                // actually read. Example: a last refill of 500 bytes in 188 mode yields packets at
                // 0, 188 and 376, and the third is completed with the zero bytes that readFromFile
                // cleared.
                if ( m_tp_buffer == null || m_tp_buffer_pos * TsPaketSize >= m_nofTpInBuffer )
                {
                    if ( m_tp_buffer == null )
                        m_tp_buffer = new byte[TsPaketSize * TpBufferSize];

                    m_tpBufferStartPos = Position;
                    m_nofTpInBuffer = readFromFile( TpBuffer );
                    // Fewer bytes than one packet marks the end of the data, which is reported as
                    // null.
                    if ( m_nofTpInBuffer < TsPaketSize )
                    {
                        return null;
                    }

                    m_tp_buffer_pos = 0;
                }

                TransportPacket tp = new TransportPacket( ref m_tp_buffer, m_tp_buffer_pos, this.PIDfilter,
                    m_tpBufferStartPos + (long)(m_tp_buffer_pos * TsPaketSize), m_m2ts_mode );
                m_tp_buffer_pos++;

                // Damaged packets are skipped a whole packet at a time, with no byte-wise resync.
                // Only a sync error with a partial packet left at the end of the last file ends
                // the read with null.
                if ( tp.AdaptationError || tp.TransportError || tp.SyncPointError == true )
                {
                    if ( tp.SyncPointError == true && hasIncompleteTpData() )
                    {
                        return null;
                    }

                    continue;
                }

                if ( tp.HasPts )
                {
                    // Only packets that start a payload unit and carry payload, bit 0 of the
                    // adaptation field control, go to the timestamp helper.
                    if ( tp.PayloadUnitStartIndicator && (tp.AdaptationFieldControl & 0x01) == 0x01 )
                    {
                        m_tsHelper.CheckPts( tp.PtsValue, tp.PID, tp.OffsetInBytes );
                    }
                }

                return tp;
            }
        }

        /// <summary>
        /// Reads one packet at a time straight from the readers into a 192-byte array, moves to the
        /// next file after a short read, and recovers from damaged data by seeking. Returns null at
        /// the end of the last file.
        /// </summary>
        public TransportPacket ReadNextTP()
        {
            while ( true )
            {
                TransportPacket tp;

                byte[] data = new byte[192];
                int paketSize;
                // M2TS packets fill all 192 bytes, while 188-byte packets are read from index 4,
                // so the packet proper starts at index 4 in both modes.
                if ( m_m2ts_mode )
                {
                    paketSize = m_readers[m_fileOffset].Read( data, 0, 192 );
                    if ( paketSize < 192 )
                    {
                        // A short read drops the partial bytes at the end of a file, and the next
                        // attempt starts at byte 0 of the following file.
                        if ( m_fileOffset + 1 >= m_readers.Count )
                            return null;
                        m_fileOffset++;
                        m_readers[m_fileOffset].BaseStream.Position = 0;
                        continue;
                    }
                }
                else
                {
                    paketSize = m_readers[m_fileOffset].Read( data, 4, 188 );
                    if ( paketSize < 188 )
                    {
                        if ( m_fileOffset + 1 >= m_readers.Count )
                            return null;
                        m_fileOffset++;
                        m_readers[m_fileOffset].BaseStream.Position = 0;
                        continue;
                    }
                }

                // Position is now just past the packet, so one packet size back is where the
                // packet began.
                long currentOffsetInBytes = Position - TsPaketSize;

                tp = new TransportPacket( ref data, 0, PIDfilter, currentOffsetInBytes );

                //jump back in case of tp syncpoint errors (just for corrupt ts files)
                if ( tp.SyncPointError == true )
                {
                    //find next sync byte inside the packet
                    int syncBytePos = -1;

                    // Index 4 holds the byte that failed as a sync byte in both modes, so the
                    // search starts at 5.
                    for ( int i = 5; i < 192; i++ )
                    {
                        if ( data[i] == 0x47 )
                        {
                            syncBytePos = i;
                            break;
                        }
                    }

                    if ( syncBytePos != -1 )
                    {
                        // Steps back so the next read starts at the found sync byte, or 4 bytes
                        // before it in M2TS mode to cover the prefix. Example in 188 mode: a sync
                        // byte at index 50 came from packet start + 46 while the stream is at
                        // start + 188, so Position moves back 192 - 50 = 142.
                        Position -= 192 - syncBytePos + (m_m2ts_mode ? 4 : 0);
                    }
                    else if ( m_m2ts_mode )
                    {
                        // the next read's 4-byte prefix is not searched, so it starts 4 bytes
                        // earlier and the search goes on without a gap
                        Position -= 4;
                    }

                    continue;
                }

                // Other damage, including an adaptation field or payload length that cannot fit in
                // a packet, steps back one byte less than a packet, so the next read starts one
                // byte later.
                if ( tp.CorruptTp == true || tp.AdaptationError == true || tp.TransportError == true ||
                    tp.AdaptionFieldLenght + 4 > TsPaketSize || (tp.Payload_Data_length > TsPaketSize - 4) )
                {
                    Position -= TsPaketSize - 1;
                    continue;
                }

                if ( tp.HasPts )
                {
                    if ( tp.PayloadUnitStartIndicator && (tp.AdaptationFieldControl & 0x01) == 0x01 )
                    {
                        m_tsHelper.CheckPts( tp.PtsValue, tp.PID, tp.OffsetInBytes );
                    }
                }

                return tp;
            }
        }

        /// <summary>
        /// Returns the packet before the one that ends at Position, and always restores Position,
        /// so two calls without moving return the same packet. Example in 188 mode: Position 1880
        /// reads bytes 1504 to 1691, the packet before the one at 1692.
        /// </summary>
        public TransportPacket ReadPrevTP()
        {
            long oldPos = Position;

            //read 2nd to last packet
            long readPos = oldPos - 2 * TsPaketSize;

            while ( true )
            {
                TransportPacket tp;

                // Stepping back can pass the start of the first file, which ends the search with
                // null.
                if ( readPos < 0 )
                {
                    Position = oldPos;
                    return null;
                }

                Position = readPos;

                byte[] data = new byte[192];
                int paketSize;

                if ( m_m2ts_mode )
                {
                    // Unlike the reads in ReadNextTP, readFromFile joins a packet that straddles
                    // two files.
                    paketSize = readFromFile( data );
                    if ( paketSize < 192 )
                    {
                        Position = oldPos;
                        return null;
                    }
                }
                else
                {
                    paketSize = readFromFile( data, 4 );
                    if ( paketSize < 188 )
                    {
                        Position = oldPos;
                        return null;
                    }
                }

                long currentOffsetInBytes = readPos;

                tp = new TransportPacket( ref data, 0, PIDfilter, currentOffsetInBytes );

                //step back byte by byte in case of tp errors (just for corrupt ts files)
                if ( tp.SyncPointError == true || tp.CorruptTp == true || tp.AdaptationError == true || tp.TransportError == true ||
                    tp.AdaptionFieldLenght + 4 > TsPaketSize || (tp.Payload_Data_length > TsPaketSize - 4) )
                {
                    // Any damage moves the start one byte earlier and retries, so the search walks
                    // backwards byte by byte until it finds a valid packet or passes offset 0.
                    readPos--;
                    continue;
                }

                if ( tp.HasPts )
                {
                    // A packet read backwards is reported to the timestamp helper just like one
                    // read forwards.
                    if ( tp.PayloadUnitStartIndicator && (tp.AdaptationFieldControl & 0x01) == 0x01 )
                    {
                        m_tsHelper.CheckPts( tp.PtsValue, tp.PID, tp.OffsetInBytes );
                    }
                }

                //reset position for tp.readTransportPacket()
                Position = oldPos;

                return tp;
            }
        }

        /// <summary>
        /// Opens each existing file from the list as one part of the recording and skips missing
        /// paths. The parts are ordered by full path with the dictionary's default string
        /// comparison, and a path listed twice is opened only once.
        /// </summary>
        private void addSplittedTsFilesFromDirectory( StringCollection tsFiles )
        {
            SortedDictionary<String, long> sortedEntries = new SortedDictionary<String, long>();

            foreach ( String tsFilePath in tsFiles )
            {
                FileInfo fi = new FileInfo( tsFilePath );

                if ( fi.Exists == false )
                    continue;

                sortedEntries[fi.FullName] = fi.Length;
            }

            foreach ( String tsFilename in sortedEntries.Keys )
            {
                // FileShare.ReadWrite lets other processes keep the files open for writing. The
                // sizes are recorded when a file is opened, and Position maps offsets with those
                // lengths.
                FileStream stream = new FileStream( tsFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1 << 17,
                    FileOptions.SequentialScan | FileOptions.RandomAccess );

                m_readers.Add( new BinaryReader( stream ) );
                m_fileSize += stream.Length;
                m_fileSizes.Add( stream.Length );
            }
        }

        /// <summary>
        /// Creates the lock once, checking the flag again inside the lock so that two threads
        /// cannot both create it.
        /// </summary>
        private void init()
        {
            if ( m_dataFifoRW_initialized == false )
            {
                lock ( m_dataFifoRW_lock )
                {
                    if ( m_dataFifoRW_initialized == false )
                    {
                        m_dataFifoRW = new ReaderWriterLockSlim();
                        m_dataFifoRW_initialized = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns count bytes from the current position, joining the end of the current file with
        /// the start of the next. In the last file a short read clears the whole array, so the
        /// caller gets all zeros rather than partial data.
        /// </summary>
        private byte[] readFromFile( int count )
        {
            byte[] b = new byte[count];

            if ( m_fileOffset + 1 >= m_readers.Count )
            {
                int r = m_readers[m_fileOffset].Read( b, 0, count );

                if ( r < count )
                    Array.Clear( b, 0, count );

                return b;
            }

            long tmp = m_readers[m_fileOffset].BaseStream.Length - m_readers[m_fileOffset].BaseStream.Position;

            // A join takes what is left in this file plus the rest from the next file's start,
            // then switches to that file; one read spans at most two files.
            if ( count > tmp )
            {
                Console.WriteLine( "split ts" );
                byte[] b1 = new byte[tmp];
                m_readers[m_fileOffset].Read( b1, 0, (int)tmp );
                b1.CopyTo( b, 0 );

                byte[] b2 = new byte[count - b1.Length];
                m_readers[m_fileOffset + 1].BaseStream.Position = 0;
                m_readers[m_fileOffset + 1].Read( b2, 0, (int)(count - b1.Length) );
                b2.CopyTo( b, b1.Length );
                m_fileOffset++;
            }
            else
            {
                m_readers[m_fileOffset].Read( b, 0, count );
            }

            return b;
        }

        /// <summary>
        /// Fills the whole buffer and returns the number of bytes read, zeroing the bytes after a
        /// short read in the last file. Example: 100 bytes left in a middle file and a 188-byte
        /// buffer give 100 bytes from this file and 88 from the start of the next, and m_fileOffset
        /// moves on.
        /// </summary>
        private int readFromFile( byte[] buffer )
        {
            int readByteCount;

            if ( m_fileOffset + 1 >= m_readers.Count )
            {
                readByteCount = m_readers[m_fileOffset].Read( buffer, 0, buffer.Length );

                if ( readByteCount < buffer.Length )
                    Array.Clear( buffer, readByteCount, buffer.Length - readByteCount );

                return readByteCount;
            }

            long tmp = m_readers[m_fileOffset].BaseStream.Length - m_readers[m_fileOffset].BaseStream.Position;

            if ( buffer.Length > tmp )
            {
                Console.WriteLine( "split ts" );
                byte[] b1 = new byte[tmp];
                int b1lenght = m_readers[m_fileOffset].Read( b1, 0, (int)tmp );

                Array.Copy( b1, buffer, b1lenght );

                byte[] b2 = new byte[buffer.Length - b1.Length];
                m_readers[m_fileOffset + 1].BaseStream.Position = 0;
                int b2lenght = m_readers[m_fileOffset + 1].Read( b2, 0, (int)(buffer.Length - b1.Length) );

                Array.Copy( b2, 0, buffer, b1lenght, b2lenght );
                readByteCount = b1lenght + b2lenght;
                m_fileOffset++;
            }
            else
            {
                readByteCount = m_readers[m_fileOffset].Read( buffer, 0, buffer.Length );
            }

            return readByteCount;
        }

        /// <summary>
        /// Works like the overload above but writes from offset onward; ReadPrevTP passes 4 so that
        /// 188-byte packets land after the prefix slot.
        /// </summary>
        private int readFromFile( byte[] buffer, int offset )
        {
            int readByteCount;

            if ( m_fileOffset + 1 >= m_readers.Count )
            {
                readByteCount = m_readers[m_fileOffset].Read( buffer, offset, buffer.Length - offset );

                if ( readByteCount < buffer.Length - offset )
                    Array.Clear( buffer, offset + readByteCount, buffer.Length - offset - readByteCount );

                return readByteCount;
            }

            long tmp = m_readers[m_fileOffset].BaseStream.Length - m_readers[m_fileOffset].BaseStream.Position;

            if ( buffer.Length - offset > tmp )
            {
                Console.WriteLine( "split ts" );
                byte[] b1 = new byte[tmp];
                int b1lenght = m_readers[m_fileOffset].Read( b1, 0, (int)tmp );

                Array.Copy( b1, 0, buffer, offset, b1lenght );

                byte[] b2 = new byte[buffer.Length - offset - b1.Length];
                m_readers[m_fileOffset + 1].BaseStream.Position = 0;
                int b2lenght = m_readers[m_fileOffset + 1].Read( b2, 0, b2.Length );

                Array.Copy( b2, 0, buffer, offset + b1lenght, b2lenght );
                readByteCount = b1lenght + b2lenght;
                m_fileOffset++;
            }
            else
            {
                readByteCount = m_readers[m_fileOffset].Read( buffer, offset, buffer.Length - offset );
            }

            return readByteCount;
        }

        /// <summary>
        /// Reads up to 4 MiB (4,194,304 bytes) from the first reader at its current position and
        /// advances that reader; near the end of the file fewer bytes come back.
        /// </summary>
        public byte[] GetFileHeader()
        {
            return m_readers[0].ReadBytes( 4 * 1024 * 1024 );
        }
    }
}
