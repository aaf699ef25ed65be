namespace MediaInfoLib
{
    /// <summary>
    /// tell if it is possible to show an information depending on the compiled options
    /// </summary>
    public enum InfoOptions
    {
        /// <summary>
        /// Members take values 0 to 3 in declaration order; append new ones at the end.
        /// </summary>
        ShowInInform, Support, ShowInSupported, TypeOfValue
    };
}
