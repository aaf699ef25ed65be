namespace SevenZip
{
    /// <summary>
    /// List of coder property IDs 
    /// <seealso cref="ISetCoderProperties"/>
    /// <seealso cref="ISetDecoderProperties"/>
    /// </summary>
    /// <remarks>Defines used to specify configuration.</remarks>
    /// <seealso cref="CoderPropID"/>
    public enum CoderPropID
    {
        /// <summary>
        /// dictionary size
        /// </summary>
        DictionarySize = 1024,
        /// <summary>
        /// memory usage
        /// </summary>
        UsedMemorySize,
        /// <summary>
        /// order
        /// </summary>
        Order,
        /// <summary>
        /// number of position state in "literal context + position state"
        /// </summary>
        PosStateBits = 1088,
        /// <summary>
        /// number of literal context bits in "literal context + position state"
        /// </summary>
        LitContextBits,
        /// <summary>
        /// number of bits that is not in "literal context"
        /// </summary>
        LitPosBits,
        /// <summary>
        /// number of bytes to compare with (for speed)
        /// </summary>
        NumFastBytes = 1104,
        /// <summary>
        /// match finder type identifier ("HC4" or "BT4")
        /// </summary>
        MatchFinder,
        /// <summary>
        /// number of sequental passes of compression algorithm
        /// </summary>
        NumPasses = 1120,
        /// <summary>
        /// compression algorithm (1 - normal, 2 - fast)
        /// </summary>
        Algorithm = 1136,
        /// <summary>
        /// use multithreading functions if it's possible
        /// </summary>
        MultiThread = 1152,
        /// <summary>
        /// string with 1 or 0 value to save end marker or not
        /// </summary>
        EndMarker = 1168
    }
}
