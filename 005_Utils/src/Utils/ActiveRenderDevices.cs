using System;
using System.Collections.Generic;

namespace Utils
{
    /// <summary>
    /// List&lt;T&gt; is not synchronized; LockWatchList sits beside it for guarding access to
    /// userWatchList.
    /// </summary>
    public static class ActiveRenderDevices
    {
        /// <summary>
        /// static lock
        /// </summary>
        public static Object LockWatchList = new Object();

        /// <summary>
        /// watch list (free 5 counter for movies)
        /// </summary>
        public static List<UserWatch> userWatchList = new List<UserWatch>();
    }
}
