namespace MediaInfoLib
{
    /// <summary>
    /// kind of stream analyzed
    /// </summary>
    public enum StreamKind
    {
        /// <summary>
        /// Members take values 0 to 6 in declaration order; appending keeps existing numbers.
        /// </summary>
        General, Video, Audio,Text, Other, Image, Menu
    };
}
