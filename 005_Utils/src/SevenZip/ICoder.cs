using System.IO;

namespace SevenZip
{
    /// <summary>
    /// The ICoder interface
    /// </summary>
    public interface ICoder
    {
        /// <summary>
        /// Codes streams.
        /// </summary>
        /// <param name="inStream">
        /// input Stream.
        /// </param>
        /// <param name="outStream">
        /// output Stream.
        /// </param>
        /// <param name="inSize">
        /// input Size. 
        /// -1 if  unknown.
        /// </param>
        /// <param name="outSize">
        /// output Size.
        /// -1 if  unknown.
        /// </param>
        /// <param name="progress">
        /// callback progress reference.
        /// <seealso cref="ICodeProgress"/>
        /// </param>
        void Code(Stream inStream,
                  Stream outStream,
                  long inSize,
                  long outSize,
                  ICodeProgress progress);
    }
}
