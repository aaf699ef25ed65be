using System.IO;

namespace SevenZip
{
    /// <summary>
    /// Writes filter properties to stream.
    /// </summary>
    public interface IWriteCoderProperties
    {
        /// <summary>
        /// Writes filter properties to stream.
        /// </summary>
        /// <param name="outStream">
        /// output Stream to write properties
        /// </param>
        void WriteCoderProperties(Stream outStream);
    }
}
