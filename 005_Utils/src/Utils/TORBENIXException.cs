using System;

namespace Utils
{
    /// <summary>
    /// An error named by a text id (for example "lan.LangCannotLoaded"), with the values that go
    /// with it.
    /// </summary>
    public class TORBENIXException : Exception
    {
        public TORBENIXException(string textId) : base(textId)
        {
        }

        public TORBENIXException(Exception innerException) : base(innerException.Message, innerException)
        {
        }

        public TORBENIXException(string textId, Exception innerException) : base(textId, innerException)
        {
        }

        public TORBENIXException(string textId, Exception innerException, params object[] values)
            : base(textId + " " + string.Join(", ", values), innerException)
        {
        }
    }
}
