using System.Linq;

namespace MediaInfoLib
{
    /// <summary>
    /// status types available from the status bit field
    /// </summary>
    public enum Status
    { 
        /// <summary>
        /// Each status is one bit, so several can be set in one field.
        /// </summary>
        None = 0x00,
        Accepted = 0x01,
        Filled = 0x02,
        Updated = 0x04,
        Finalized = 0x08
    };
}
