using System;
using System.Collections.Generic;
using TORBENIX;

namespace Utils
{
    /// <summary>
    /// One viewer of one movie on one device. Identity fields are fixed when built, while the
    /// playback fields are updated as clients report.
    /// </summary>
    public class UserWatch
    {
        private DateTime _addDateTime;
        private int _userId;
        private string _userName;
        private int _archiveId;
        private string _device;
        private bool _isRenderDevice;

        public DateTime addDateTime { get { return _addDateTime; } }         // time when the user (client) increased the viewing counter
        public int user_id { get { return _userId; } }                      // the count id of the user
        public string user_name { get { return _userName; } }               // the user name
        public int archive_id { get { return _archiveId; } }                // the count id of watched movie
        public string device { get { return _device; } }                    // the device where the client is playing
        public bool isRenderDevice { get { return _isRenderDevice; } }      // boolean variable - if the client is a render device or not
        /// <summary>
        /// Both durations stay null until a client or the database sets them.
        /// </summary>
        public TimeSpan? RenderDuration { get; set; }             // if the client (media player) lets it know what the total lenght of the movie is via the SOAP interface, it is stored here
        public TimeSpan? HardcodedDuration { get; set; }          // total duration as stored in the database (might be wrong, therefore Client > Database)
        public TimeSpan LastKnownPlaybackTime { get; set; }       // if a client reports a new time via the SOAP interface, it is saved here
        public DateTime LastKnownPlaybackTime_Timestamp { get; set; } // time when the client reported a new playback time via SOAP

        public Dictionary<string,string> GetMoviePlayParameter { get; private set; }

        /// <summary>
        /// external IP of the client - the IP which the TORBENIX-MSC server sees on incoming requests (not localNetwork_LocalIPOfClient)
        /// </summary>
        public string UserIp { get; set; }

        /// <summary>
        /// create new instance
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="userName"></param>
        /// <param name="archiveId"></param>
        /// <param name="deviceMac"></param>
        /// <param name="isRenderDev"></param>
        /// <param name="addingDateTime"></param>
        /// <param name="userIp"></param>
        /// <param name="parameter"></param>
        public UserWatch(int userId, string userName, int archiveId, string deviceMac, bool isRenderDev, DateTime addingDateTime, string userIp, Dictionary<string, string> parameter)
        {
            //save user params in class
            _userId = userId;
            _userName = userName;
            _archiveId = archiveId;
            // The device id given as deviceMac is kept as device.
            _device = deviceMac;
            _isRenderDevice = isRenderDev;
            _addDateTime = addingDateTime;
            // Starts at construction time in local time, not at addingDateTime, so a new entry
            // counts as just reported.
            LastKnownPlaybackTime_Timestamp = DateTime.Now;
            UserIp = userIp;
            // The caller's dictionary itself is kept, so later changes made by the caller show up
            // here.
            GetMoviePlayParameter = parameter;
        }


    }
}
