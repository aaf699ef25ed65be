using System;
using System.Net;

namespace TORBENIX.Basics
{
    /// <summary>
    /// WebClient whose every request gets TimeOut in milliseconds, even while it is still 0.
    /// </summary>
    public class TimeoutWebClient : WebClient
    {
        private int _timeOut;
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
