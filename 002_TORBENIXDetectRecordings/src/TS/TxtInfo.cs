/*
 * Tests whether a packet's buffer holds only zero bytes: IsTxt is true when the 179 bytes (188
 * minus 9) from BufferStart are all 0, and false from the first nonzero byte.
 */
using TORBENIX.DetectRecordings.Projects;
using PvLogiciels.dotNetProtector;

namespace TORBENIX.DetectRecordings.TS
{
    [ObfuscationAttribute( Exclude = true, Feature = "xml-member-accessors" )]
    public class TxtInfo
    {
        bool m_txtFile;

        public TxtInfo( TransportPacket tp )
        {
            m_txtFile = true;

            for ( int i = 0; i < 188 - 9; i++ )
            {
                if ( tp.BufferData[tp.BufferStart + i] > 0 )
                {
                    m_txtFile = false;
                    break;
                }
            }
        }

        public bool IsTxt
        {
            get { return m_txtFile; }
        }
    }
}
