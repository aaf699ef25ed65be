namespace TORBENIX.DetectRecordings.TS
{
    // see ISO/IEC 13818-1

    /// <summary>
    /// The 3-byte header of a PSI section: table_id, then flags and the 12-bit section_length.
    /// </summary>
    public static class PsiHeader
    {
        /// <summary>
        /// section_length of the section whose table_id is at offset: the bytes after the header.
        /// </summary>
        public static int CalcLength(byte[] data, int offset)
        {
            return ((data[offset + 1] & 0x0F) << 8) + data[offset + 2];
        }
    }

    /// <summary>
    /// One descriptor of a PSI section: tag, length byte and body; length counts all three.
    /// </summary>
    public class Descriptor
    {
        public int length;

        public Descriptor(byte[] data, int offset)
        {
            length = data[offset + 1] + 2;
        }
    }

    /// <summary>
    /// The ISO 639 language descriptor (tag 0x0A) of an elementary stream.
    /// </summary>
    public class LanguageDescriptor
    {
    }
}
