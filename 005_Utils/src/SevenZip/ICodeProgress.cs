namespace SevenZip
{
    /// <summary>
    /// Callback progress interface
    /// </summary>
    public interface ICodeProgress
    {
        /// <summary>
        /// Set progress
        /// </summary>
        /// <param name="inSize">
        /// Size of processed input stream
        /// </param>
        /// <param name="outSize">
        /// Size of processed output stream
        /// </param>
        void SetProgress(long inSize, long outSize);
    }
}
