using System;
using System.Runtime.Serialization;

namespace TORBENIX.DetectRecordings.TS
{
    /// <summary>
    /// Exception type for a transport stream read where no sync byte is found. The protected
    /// constructor allows the exception to be serialized, for example across remoting.
    /// </summary>
    public class TsReaderNoSyncByteException : Exception
    {
        public TsReaderNoSyncByteException() : base() { }
        public TsReaderNoSyncByteException(string message) : base(message) { }
        public TsReaderNoSyncByteException(string message, System.Exception inner) : base(message, inner) { }

        // A constructor is needed for serialization when an
        // exception propagates from a remoting server to the client. 
        protected TsReaderNoSyncByteException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        { }
    }
}
