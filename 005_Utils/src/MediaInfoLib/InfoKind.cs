namespace MediaInfoLib
{
    /// <summary>
    /// kind of information available
    /// </summary>
    public enum InfoKind
    {
        /// <summary>
        /// Members take values 0 to 7 in declaration order, so reordering changes their numbers.
        /// </summary>
        Name,
        Text,
        Measure,
        Options,
        NameText,
        MeasureText,
        Info,
        HowTo
    };
}
