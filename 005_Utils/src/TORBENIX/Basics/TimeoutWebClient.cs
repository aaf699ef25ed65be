using System;
using System.Net;

namespace TORBENIX.Basics
{
    /// <summary>
    /// WebClient whose every request gets TimeOut in milliseconds; until it is set, the 100 seconds
    /// a WebRequest has by default.
    /// </summary>
    public class TimeoutWebClient : WebClient
    {
        private int _timeOut = 100000;
        public int TimeOut
        {
            get { return _timeOut; }
            set { _timeOut = value; }
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var result = base.GetWebRequest(address);
            if(result != null)
                result.Timeout = TimeOut;
            return result;
        }
    }
}
