namespace SevenZip
{
    /// <summary>
    /// Provides the fields that specify properties of LZMA decompression.
    /// </summary>
    public interface ISetDecoderProperties
    {
        /// <summary>
        /// Sets decoder properties
        /// </summary>
        /// <param name="properties">
        /// properties values
        /// </param>
        void SetDecoderProperties(byte[] properties);
    }
}
