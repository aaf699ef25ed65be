namespace SevenZip
{
    /// <summary>
    /// Provides the fields that specify properties of LZMA compression.
    /// </summary>
    public interface ISetCoderProperties
    {
        /// <summary>
        /// Sets coder properties
        /// </summary>
        /// <param name="propIDs">
        /// property IDs <seealso cref="CoderPropID"/>
        /// </param>
        /// <param name="properties">
        /// properties values
        /// </param>
        void SetCoderProperties(CoderPropID[] propIDs, object[] properties);
    }
}
