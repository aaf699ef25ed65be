/*
 * Runs a small HTTP server on a background thread. It serves files under a web root, plus
 * per-client virtual resources keyed by the client's MAC address: a recording stream, preview
 * images at several heights and a text info block. Run starts the accept loop, which gives each
 * accepted connection its own thread. That thread reads the request line and headers, dispatches
 * GET or HEAD, writes headers through sendBinarOk, sendOk or sendError, streams bytes through
 * sendfile, then closes the stream. SetRecodingForClient must be called for a MAC before its
 * virtual resources return anything but 404. While a file streams, its connection sits in
 * openConnections and the watch-time maps are updated under userWatchLock; the status and cancel
 * methods read this state.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Collections.Generic;
using TORBENIX.Basics;
using UPnP_MediaServer;
using Utils;
using GetMetaDataLib;

namespace TinyServerLib
{
    /// <summary>
    /// One instance serves every connection, each on its own thread, and holds configuration, the
    /// per-MAC recording table and the shared connection and watch-time state.
    /// </summary>
    public class TinyServerMediaServer
    {
        /// <summary>
        /// Everything needed to serve one client's virtual resources. PatPmt is used as two
        /// 188-byte packets, the first at offset 0 and the second at offset 188, so it needs at
        /// least 376 bytes.
        /// </summary>
        private class RecordingUserInfo
        {
            public byte[] PatPmt;
            public UPnP_FileFormat FileFormat = UPnP_FileFormat.TS;
            /// <summary>
            /// Paths streamed back to back as one continuous resource; only index 0 is checked for
            /// existence.
            /// </summary>
            public List<string> Recording = new List<string>();
            public string Image = string.Empty;
            public string ImageOriginal = string.Empty;
            public string UserName = string.Empty;
            public string Title = string.Empty;
            public string Description = string.Empty;
            public string Genre = string.Empty;
            public string Actors = string.Empty;
            public DateTime SetDate = DateTime.Now;
        }

        /// <summary>
        /// Per-connection state built by acceptConnection and passed to every handler; sendfile
        /// adds the same object to openConnections.
        /// </summary>
        public class ConnectionInfo
        {
            public Socket Socket = null;
            public NetworkStream NS = null;
            public StreamReader SR = null;
            /// <summary>
            /// Position across all recording files, updated only when sendfile credits watch time.
            /// </summary>
            public long CurPosition = 0;
            /// <summary>
            /// Set by doGetRecording to the summed size of the recording files.
            /// </summary>
            public long FileSize = 0;
            /// <summary>
            /// Request headers. StringDictionary stores keys in lower case, so a "Range" header is
            /// found as "range".
            /// </summary>
            public StringDictionary parameters = new StringDictionary();
            /// <summary>
            /// Result of RequestMACAddress for the remote IP; the key into clientRecoding and
            /// lastNetwortAccess.
            /// </summary>
            public String ClientMac = string.Empty;
            public string HostName = string.Empty;
            /// <summary>
            /// Stays empty unless a virtual handler copies the user name from the recording entry.
            /// </summary>
            public string UserName = string.Empty;
            /// <summary>
            /// Refreshed for every chunk sendfile writes; CleanUpOpenRecordingList drops entries
            /// idle longer than 10 seconds.
            /// </summary>
            public DateTime LastNetworkAccess = DateTime.Now;
        }

        /// <summary>
        /// Raised with code 404 when a client's recording file is missing, either at registration
        /// or when the request is served.
        /// </summary>
        public delegate void ErrorEventHandler(object sender, string user, string file, int errorCode);
        /// <summary>
        /// Static, so subscribers receive errors from every server instance.
        /// </summary>
        public static event ErrorEventHandler ErrorEvent = null;

        /// <summary>
        /// Must be non-zero before Run, as checkCanRun enforces.
        /// </summary>
        public int Port
        {
            get { return serverPort;}
            set { serverPort = value;}
        }

        /// <summary>
        /// Base directory for file requests; when empty, isInsideWebRoot uses the current directory
        /// as the root.
        /// </summary>
        public string WebRootPath
        {
            set { webRootPath = value; }
            get { return webRootPath; }
        }

        /// <summary>
        /// Served when the request path is empty.
        /// </summary>
        public string DefaultPage
        {
             set { defaultPageName = value; }
            get { return defaultPageName; }
        }

        /// <summary>
        /// Only read by template().
        /// </summary>
        public string Templates
        {
            set { templatePath = value; }
            get { return templatePath; }
        }

        /// <summary>
        /// Empty sends log output to the console instead of a file.
        /// </summary>
        public string LogFile
        {
            set { logFile = value; }
            get { return logFile; }
        }

        /// <summary>
        /// Messages below this level are dropped by log.
        /// </summary>
        public LogKind LogLevel
        {
            set { logLevel = value; }
            get { return logLevel; }
        }

        /// <summary>
        /// Value sent in the Server header.
        /// </summary>
        const string serverID = "TinyServer V0.1";

        string templatePath = string.Empty;
        string defaultPageName = "index.html";
        string webRootPath = string.Empty;
        string logFile = string.Empty;
        LogKind logLevel = LogKind.LOG_WARNING;

        /// <summary>
        /// Exit flag for loop, set by Stop and checked after each Accept returns.
        /// </summary>
        bool closeRunningThread = false;

        /// <summary>
        /// Recording data per client MAC, written by SetRecodingForClient and RemoveUserRecording
        /// and read by the connection threads.
        /// </summary>
        Dictionary<String, RecordingUserInfo> clientRecoding = new Dictionary<String, RecordingUserInfo>();

        /// <summary>
        /// Streaming time per user name, credited in steps by sendfile.
        /// </summary>
        public Dictionary<String, TimeSpan> userWatchTime = new Dictionary<string, TimeSpan>();
        /// <summary>
        /// Time of the last chunk written to each MAC.
        /// </summary>
        public Dictionary<String, DateTime> lastNetwortAccess = new Dictionary<string, DateTime>();
        /// <summary>
        /// Guards userWatchTime and lastNetwortAccess.
        /// </summary>
        private object userWatchLock = new object();

        /// <summary>
        /// Connections that are streaming or recently were; sendfile adds entries, and the cleanup
        /// and cancel methods remove them.
        /// </summary>
        public List<ConnectionInfo> openConnections = new List<ConnectionInfo>();
        private object openConLock = new object();

        /// <summary>
        /// Created on the server thread; Stop closes it so a blocked Accept throws and the thread
        /// can end.
        /// </summary>
        Socket serverSock = null;
        int serverPort = 0;

        Thread runningThread = null;
        /// <summary>
        /// True only between a successful bind and the end of the server thread.
        /// </summary>
        bool ready = false;

        /// <summary>
        /// Set by Stop and checked by sendfile after each chunk, so transfers already running also
        /// end.
        /// </summary>
        bool close_server = false;

        public TinyServerMediaServer()
        {
        }
        
        public bool Running { get { return ready; } }

        /// <summary>
        /// Throws TinyServerException when Port is 0; overrides can add further checks.
        /// </summary>
        protected virtual void checkCanRun()
        {
            if (serverPort == 0) {
                throw new TinyServerException("Configuration Error: Port not set");
            }
        }

        /// <summary>
        /// Calling this while a thread exists stops that thread first, so it also restarts the
        /// server. Both flags are reset here because Stop leaves them set.
        /// </summary>
        public void Run()
        {
            checkCanRun();
            if (runningThread != null) {
                Stop();
            }
            closeRunningThread = false;
            close_server = false;
            runningThread = new Thread(new ThreadStart(runThread));
            runningThread.IsBackground = true;
            runningThread.Start();
        }

        /// <summary>
        /// Blocks until the server thread ends. Each pass sets the exit flag, closes the listening
        /// socket so Accept throws, and waits 100 ms, repeating while the thread is alive.
        /// </summary>
        public void Stop()
        {
            close_server = true;
            if (runningThread != null) {
                try {
                    do {
                        closeRunningThread = true;
                        serverSock?.Close();
                        if (runningThread.IsAlive) {
                            runningThread.Join(100);
                        }
                    } while (runningThread.IsAlive);
                } finally {
                    // Cleared even if Join throws, so the next Run creates a fresh thread.
                    runningThread = null;
                }
            }
        }

        /// <summary>
        /// Body of the server thread. Any exception, including the one Accept throws after Stop
        /// closes the socket, is logged and ends the thread.
        /// </summary>
        private void runThread()
        {
            try {
                // IPv4 only, bound on every local interface.
                serverSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IPEndPoint ep = new IPEndPoint(IPAddress.Any, serverPort);
                serverSock.Bind(ep);
                log(LogKind.TRACE, "Web Server started port {0}", serverPort);
                ready = true;
                loop();
            } catch (Exception e) {
                log(LogKind.ERROR, "Run Exception at{0}", System.DateTime.Now.ToString());
                log(LogKind.ERROR, e.Message);
                log(LogKind.ERROR, e.StackTrace);
            } finally {
                serverSock.Close();
                ready = false;
                log(LogKind.TRACE, "Webserver::run() terminated at: {0}", DateTime.Now);
            }
        }

        /// <summary>
        /// Accepts one connection at a time. A connection accepted while shutdown is under way gets
        /// no handler because the flag is checked after Accept.
        /// </summary>
        private void loop()
        {
            do {
                log(LogKind.TRACE, "run loop");
                ConnectionInfo ci = acceptConnection();
                if (closeRunningThread)
                    break;
                // Each request gets its own unpooled thread. A handler exception is logged and the
                // stream closed, so the client sees the connection end.
                Thread T = new Thread(o => { try { ExecutCommand(o); } catch (Exception e) { log(LogKind.ERROR, "ExecutCommand Exception: {0}", e); ((ConnectionInfo)o).NS.Close(); } });
                T.Start(ci);
            } while (!closeRunningThread);
        }

        /// <summary>
        /// Handles exactly one request per connection. Closing the stream at the end also closes
        /// the socket, because acceptConnection made the stream its owner.
        /// </summary>
        private void ExecutCommand(object connectionInfo)
        {
            ConnectionInfo ci = (ConnectionInfo)connectionInfo;
            string command = getCommand(ci);
            // The whole line is decoded, so percent-escapes in the path are resolved before getUrl
            // and the virtual-name checks see it.
            command = HttpUtility.UrlDecode(command);

            Console.WriteLine("\n\nGet command: {0}\n\n", command);

            // Only GET and HEAD get a response; any other method is logged and the connection
            // closed with nothing sent.
            if (command.StartsWith("GET")) {
                // CommandArg strips the method word: "GET /index.html HTTP/1.1" becomes
                // "/index.html HTTP/1.1", which getUrl then cuts at the space.
                doGet(CommandArg(command), ci);
            } else if (command.StartsWith("HEAD")) {
                // doHead receives the full request line and strips the first five characters
                // itself.
                doHead(command, ci);
            } else {
                doUnknownCommand(command);
            }
            log(LogKind.TRACE, "done loop");
            ci.NS.Flush();
            ci.NS.Close();
        }

        /// <summary>
        /// Virtual per-client names are checked first, case-insensitively, and anything else is
        /// read from the web root. The recording name only has to be a prefix, so
        /// "virtual_recording.ts" followed by more characters still selects the recording.
        /// </summary>
        protected virtual void doGet(string argument, ConnectionInfo ci)
        {
            String arg = getUrl(argument);

            if (arg.StartsWith("/"))
                arg = arg.Substring(1);

            // A bare "/" request is served as the default page.
            if (arg.Length == 0)
                arg = defaultPageName;

            if (arg.ToLower().StartsWith("virtual_recording.ts")) {
                doGetRecording(ci);
                return;
            }
            if (arg.ToLower() == "virtual_image.jpg") {
                doGetPreviewImage(ci);
                return;
            }
            if (arg.ToLower() == "virtual_image1080.jpg") {
                doGetPreviewImage(ci, 1080);
                return;
            }
            if (arg.ToLower() == "virtual_image720.jpg") {
                doGetPreviewImage(ci, 720);
                return;
            }
            if (arg.ToLower() == "virtual_info.txt") {
                doGetInfo(ci);
                return;
            }

            // Path.Combine returns arg itself when arg is rooted, so the containment check decides
            // whether the path stays under the root.
            String fn = Path.Combine(webRootPath, arg);
            if (isInsideWebRoot(fn) && File.Exists(fn)) {
                FileInfo fileInfo = new FileInfo(fn);
                long startFileOffset = 0;
                long endFileOffset = fileInfo.Length;

                // Only the start of the Range header is used. For "bytes=1000-", IndexOf("bytes")
                // + 6 points past "bytes=", the text up to "-" is "1000", and the start offset is
                // 1000. Any end value is ignored and an unparseable start falls back to 0.
                if (ci.parameters.ContainsKey("range")) {

                    int start = ci.parameters["range"].ToLower().IndexOf("bytes") + 6;
                    try {
                        startFileOffset = long.Parse(ci.parameters["range"].Substring(start, ci.parameters["range"].IndexOf("-", start) - start));
                    } catch (Exception) {
                        startFileOffset = 0;
                    }
                }

                // .ts files and ranged requests get binary headers with length and range. Other
                // files get a text/html header without a length, so their body ends when the
                // connection closes.
                if (fn.ToLower().EndsWith(".ts") || ci.parameters.ContainsKey("range"))
                    sendBinarOk(startFileOffset, endFileOffset - startFileOffset, ci, false);
                else
                    sendOk(ci);
                // The end is the file length, so the whole remainder from the start offset is
                // sent.
                sendfile(fn, startFileOffset, endFileOffset, ci);
            } else
                sendError(404, "File Not Found", ci);
        }

        /// <summary>
        /// Adds or replaces what a client MAC receives for its virtual resources. If the cover
        /// image is missing, both image paths point to noCover.png in the configured image folder.
        /// That file is drawn once from an embedded resource at 909x1280 and saved in JPEG format.
        /// Errors in this step are swallowed and the given paths are kept.
        /// </summary>
        public void SetRecodingForClient(string clientMac, List<String> recoding, string image, string imageOri, string userName, byte[] patPmt, UPnP_MediaServer.UPnP_FileFormat fileFormat, string title, string description, string genre, string actors)
        {
            if (!clientRecoding.ContainsKey(clientMac)) {
                RecordingUserInfo rui = new RecordingUserInfo();
                clientRecoding.Add(clientMac, rui);
            }

            try {
                if (!File.Exists(image)) {
                    string noCoverImg = Path.Combine(Preferences.Settings.ImageFolder, "noCover.png");
                    if (!File.Exists(noCoverImg)) {
                        Bitmap image_noCoverImg = new Bitmap(909, 1280);
                        using (Graphics graph = Graphics.FromImage(image_noCoverImg)) {
                            Rectangle ImageSize = new Rectangle(0, 0, image_noCoverImg.Width, image_noCoverImg.Height);
                            graph.DrawImage(UPnP_MediaServer.Properties.Resources.noCover, ImageSize);
                        }
                        if (image_noCoverImg != null) {
                            Directory.CreateDirectory(Preferences.Settings.ImageFolder);
                            image_noCoverImg.Save(noCoverImg, System.Drawing.Imaging.ImageFormat.Jpeg);
                        }
                    }
                    image = noCoverImg;
                    imageOri = noCoverImg;
                }
            } catch (Exception) {
            }

            // The list and the PatPmt array are stored by reference, so sendfile later writes
            // detected PAT/PMT packets into the caller's array.
            clientRecoding[clientMac].Image = image;
            clientRecoding[clientMac].ImageOriginal = imageOri;
            clientRecoding[clientMac].Recording = recoding;
            clientRecoding[clientMac].UserName = userName;
            clientRecoding[clientMac].FileFormat = fileFormat;
            clientRecoding[clientMac].PatPmt = patPmt;
            clientRecoding[clientMac].Title = title;
            clientRecoding[clientMac].Description = description;
            clientRecoding[clientMac].Genre = genre;
            clientRecoding[clientMac].Actors = actors;
            clientRecoding[clientMac].SetDate = DateTime.Now;

            // The entry is stored even when the first file is missing: the error is logged and
            // ErrorEvent raised with 404. An empty list throws here, after the entry has already
            // been updated.
            if (!File.Exists(recoding[0])) {
                Log.Write(Log.Level.ERROR, "UPnP SetRecodingForClient - File not found! {0}", recoding[0]);
                RecordingUserInfo rui = clientRecoding[clientMac];
                ErrorEvent?.Invoke(this, rui.UserName, rui.Recording[0], 404);
            }
        }

        /// <summary>
        /// Turns a pipe-separated list into comma-separated text: "|Drama|Crime|" becomes ", Drama,
        /// Crime, " and then "Drama, Crime". Text longer than length is cut to length characters
        /// and "(...)" is added, so the result can be length plus 5 characters.
        /// </summary>
        string getLimitedStringList(string str, int length)
        {
            string ret = "";
            ret = str.Replace("|", ", ");
            // Tidies separators that had a space before the pipe: "Drama |Crime" becomes "Drama ,
            // Crime" and then "Drama, Crime".
            ret = ret.Replace(" , ", ", ");

            if (ret.Length >= 2 && ret.Substring(0, 2) == ", ")
                ret = ret.Substring(2, ret.Length - 2);

            if (ret.Length > 2 && ret.Substring(ret.Length - 2, 2) == ", ")
                ret = ret.Substring(0, ret.Length - 2);

            if (ret.Length > length) {
                ret = ret.Substring(0, length);
                ret += "(...)";
            }
            return ret;
        }

        /// <summary>
        /// Sends five newline-terminated lines: format name, title, description with line breaks
        /// turned into spaces, genres cut to 40 characters and actors cut to 1000.
        /// </summary>
        private void doGetInfo(ConnectionInfo ci)
        {
            if (clientRecoding.ContainsKey(ci.ClientMac)) {

                string genre_local = clientRecoding[ci.ClientMac].Genre.ToString();
                genre_local = getLimitedStringList(genre_local, 40);

                string actors_local = clientRecoding[ci.ClientMac].Actors.ToString();
                actors_local = getLimitedStringList(actors_local, 1000);

                string tmp = clientRecoding[ci.ClientMac].FileFormat.ToString() + "\n" +
                             clientRecoding[ci.ClientMac].Title.ToString() + "\n" +
                             clientRecoding[ci.ClientMac].Description.ToString().Replace("\r\n", " ").Replace("\n", " ") + "\n" +
                             genre_local + "\n" +
                             actors_local + "\n";
                // The character count matches the byte count because windows-1252 in sendString
                // writes one byte per character.
                sendBinarOk(0, tmp.Length, ci, false);
                sendString(tmp, ci);
            } else
                sendError(404, "File Not Found", ci);
        }

       /// <summary>
       /// Height -1 selects the stored Image file, sent unchanged.
       /// </summary>
       private void doGetPreviewImage(ConnectionInfo ci)
        {
            doGetPreviewImage(ci, -1);
        }

        /// <summary>
        /// With height -1, the Image file is streamed from disk with range support. Any other
        /// height renders ImageOriginal in memory at that height and writes the array from the
        /// range start onward.
        /// </summary>
        private void doGetPreviewImage(ConnectionInfo ci, int height)
        {
            if (height == -1) {
                if (clientRecoding.ContainsKey(ci.ClientMac) && File.Exists(clientRecoding[ci.ClientMac].Image)) {
                    long startFileOffset = 0;
                    long endFileOffset = 0;

                    FileInfo fileInfo = new FileInfo(clientRecoding[ci.ClientMac].Image);
                    endFileOffset = fileInfo.Length;

                    if (ci.parameters.ContainsKey("range")) {
                        int start2 = ci.parameters["range"].ToLower().IndexOf("bytes") + 6;
                        String subs = ci.parameters["range"].Substring(start2, ci.parameters["range"].IndexOf("-", start2) - start2);
                        try {
                            startFileOffset = long.Parse(subs);
                        } catch (Exception) {
                            Log.Write(Log.Level.ERROR, "doGetPreviewImage: parse range: '{0}' - '{1}'", subs, ci.parameters["range"]);
                            startFileOffset = 0;
                        }
                    }

                    // Attributes the transfer to the recording's user for watch time and the user
                    // activity checks.
                    ci.UserName = clientRecoding[ci.ClientMac].UserName;
                    sendBinarOk(startFileOffset, endFileOffset - startFileOffset, ci, false);

                    sendfile(clientRecoding[ci.ClientMac].Image, startFileOffset, endFileOffset, ci);
                } else
                    sendError(404, "File Not Found", ci);
            } else {
                if (clientRecoding.ContainsKey(ci.ClientMac) && File.Exists(clientRecoding[ci.ClientMac].ImageOriginal)) {
                    long startFileOffset = 0;
                    long endFileOffset = 0;

                    // The image is rebuilt on every request, and a range start indexes into this
                    // fresh array.
                    byte[] image = HelperImageLoader.CreateImageVirtually(clientRecoding[ci.ClientMac].ImageOriginal, height, false);

                    endFileOffset = image.Length;

                    if (ci.parameters.ContainsKey("range")) {
                        int start2 = ci.parameters["range"].ToLower().IndexOf("bytes") + 6;
                        String subs = ci.parameters["range"].Substring(start2, ci.parameters["range"].IndexOf("-", start2) - start2);
                        try {
                            startFileOffset = long.Parse(subs);
                        } catch (Exception) {
                            Log.Write(Log.Level.ERROR, "doGetPreviewImage: parse range: '{0}' - '{1}'", subs, ci.parameters["range"]);
                            startFileOffset = 0;
                        }
                    }

                    ci.UserName = clientRecoding[ci.ClientMac].UserName;
                    sendBinarOk(startFileOffset, endFileOffset - startFileOffset, ci, false);
                    // Written directly rather than through sendfile, so this connection never
                    // enters openConnections or the watch-time counts.
                    ci.NS.Write(image, (int)startFileOffset, image.Length - (int)startFileOffset);
                } else
                    sendError(404, "File Not Found", ci);
            }

        }

        /// <summary>
        /// Streams all of the client's recording files as one resource. The total length is the sum
        /// of the file sizes, and a range start is an offset into that concatenation. sendfile,
        /// with isRecording set, handles TS packet alignment and PAT/PMT injection. Only the first
        /// file must exist for the request to go ahead.
        /// </summary>
        private void doGetRecording(ConnectionInfo ci)
        {
            if (clientRecoding.ContainsKey(ci.ClientMac) && File.Exists(clientRecoding[ci.ClientMac].Recording[0])) {

                Log.Write(Log.Level.INFO, "UPnP - doGetRecording {0} {1}", ci.ClientMac, clientRecoding[ci.ClientMac].Recording[0]);

                long startFileOffset = 0;
                long endFileOffset = 0;

                // Files of 1000 and 500 bytes give a total of 1500; a range start of 1200 begins
                // 200 bytes into the second file.
                foreach (string rec in clientRecoding[ci.ClientMac].Recording) {
                    FileInfo fileInfo = new FileInfo(rec);
                    endFileOffset += fileInfo.Length;
                }

                ci.FileSize = endFileOffset;

                if (ci.parameters.ContainsKey("range")) {
                    int start2 = ci.parameters["range"].ToLower().IndexOf("bytes") + 6;
                    String subs = ci.parameters["range"].Substring(start2, ci.parameters["range"].IndexOf("-", start2) - start2);
                    try {
                        startFileOffset = long.Parse(subs);
                    } catch (Exception) {
                        Log.Write(Log.Level.ERROR, "doGetRecording: parse range: '{0}' - '{1}'", subs, ci.parameters["range"]);
                        startFileOffset = 0;
                    }
                }

                ci.UserName = clientRecoding[ci.ClientMac].UserName;
                sendBinarOk(startFileOffset, endFileOffset - startFileOffset, ci, true);
                sendfile(clientRecoding[ci.ClientMac].Recording, startFileOffset, endFileOffset, ci, true);
            } else {
                // ErrorEvent gets the user and first file when the MAC is registered, and
                // placeholder strings when it is not.
                sendError(404, "File Not Found", ci);
                if (ErrorEvent != null) {
                    if (clientRecoding.ContainsKey(ci.ClientMac)) {
                        RecordingUserInfo rui = clientRecoding[ci.ClientMac];
                        ErrorEvent(this, rui.UserName, rui.Recording[0], 404);
                    } else {
                        ErrorEvent(this, "unkown", "not found", 404);
                    }
                }
            }
        }

        /// <summary>
        /// Answers HEAD only for real files in the web root, with binary headers carrying the file
        /// length. Virtual names are not mapped here, so they get 404 unless a file of that name
        /// exists.
        /// </summary>
        protected virtual void doHead(string argument, ConnectionInfo ci)
        {
            Console.WriteLine("DoHead: {0}", argument);
            // Drops "HEAD " so the rest can be parsed like a GET argument.
            argument = argument.Remove(0, 5);

            String arg = getUrl(argument);

            if (arg.StartsWith("/"))
                arg = arg.Substring(1);

            if (arg.Length == 0)
                arg = defaultPageName;

            String fn = Path.Combine(webRootPath, arg);
            if (isInsideWebRoot(fn) && File.Exists(fn)) {
                FileInfo fileInfo = new FileInfo(fn);
                // The recording flag is set when the path contains virtual_recording.ts, which
                // makes sendBinarOk look up clientRecoding by this client's MAC.
                sendBinarOk(0, fileInfo.Length, ci, arg.Contains("virtual_recording.ts"));
                Console.WriteLine("DoHead: OK");
            } else
                sendError(404, "File Not Found", ci);
        }

        /// <summary>
        /// Both paths are normalized, and a separator is appended to the root so a sibling such as
        /// "web2" cannot match root "web". With root C:\web, the request "../x" resolves to C:\x
        /// and is rejected. The comparison ignores case, and a path that cannot be resolved returns
        /// false.
        /// </summary>
        private bool isInsideWebRoot(string fn)
        {
            try {
                string root = Path.GetFullPath(string.IsNullOrEmpty(webRootPath) ? "." : webRootPath);
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    root += Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(fn);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            } catch (Exception) {
                return false;
            }
        }

        protected virtual void doUnknownCommand(string command)
        {
            log(LogKind.NOTICE, "unknown request:{0}", command);
            Console.WriteLine("unknown request:{0}", command);
        }

        /// <summary>
        /// Returns the request target up to the first '?' or whitespace: "/a.ts?x=1 HTTP/1.1"
        /// becomes "/a.ts".
        /// </summary>
        protected String getUrl(String argument)
        {
            StringBuilder sb = new StringBuilder();
            CharEnumerator ce = argument.GetEnumerator();

            while (ce.MoveNext()) {
                char c = ce.Current;
                if ((c == '?') || (Char.IsWhiteSpace(c)))
                    break;
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Splits the text after the first '?' on '&amp;': "a?b=1&amp;c=2" gives "b=1" and "c=2".
        /// Without a '?', IndexOf returns -1, so the whole command is the single element.
        /// </summary>
        protected String[] urlArgs(String command)
        {
            int idx = command.IndexOf("?");
            String args = command.Substring(idx + 1);
            return args.Split('&');
        }

        /// <summary>
        /// Blocks until a client connects. It then sets up the stream owning the socket, the
        /// timeouts for NetworkTimeoutLevel 0, 1 or any other value, a line reader and the client's
        /// MAC address.
        /// </summary>
        private ConnectionInfo acceptConnection()
        {
            // Backlog of one pending connection.
            serverSock.Listen(1);

            ConnectionInfo res = new ConnectionInfo();
            res.Socket = serverSock.Accept();
            res.NS = new NetworkStream(res.Socket, FileAccess.ReadWrite, true);

            if (Preferences.Settings.NetworkTimeoutLevel == 0) {
                res.NS.ReadTimeout = 30000; //30sec
                res.NS.WriteTimeout = 30000; //30sec
            } else if (Preferences.Settings.NetworkTimeoutLevel == 1) {
                res.NS.ReadTimeout = 120000; //120sec
                res.NS.WriteTimeout = 120000; //120sec
            } else {
                res.NS.ReadTimeout = 360000; //360sec
                res.NS.WriteTimeout = 360000; //360sec
            }
            // Socket timeouts are set to the same millisecond values as the stream.
            res.Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, res.NS.ReadTimeout);
            res.Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, res.NS.WriteTimeout);

            // Used only to read the header lines.
            res.SR = new StreamReader(res.NS);
            IPEndPoint iPEndPoint = (IPEndPoint)res.Socket.RemoteEndPoint;
            res.ClientMac = UPnP_MediaServer.UPnP_MediaServer.RequestMACAddress(iPEndPoint.Address);

            return res;
        }

        /// <summary>
        /// Reads lines until a blank line or end of stream. The first line is the request line; the
        /// others are "Name: value" headers, stored trimmed. A repeated header keeps its first
        /// value, and lines with no colon or a leading colon are ignored. A read error ends reading
        /// and returns whatever request line was read, or an empty string.
        /// </summary>
        private String getCommand(ConnectionInfo ci)
        {
            ci.parameters.Clear();

            String req = "";
            String cmd = "";

            bool first = true;

            try {
                log(LogKind.TRACE, "---- Start Receive Command ----");
                while ((req = ci.SR.ReadLine()) != null && req.Length > 0) {
                    log(LogKind.TRACE, "received:'{0}'", req);
                    if (first) {
                        cmd = req;
                        first = false;
                        continue;
                    }

                    int dp = req.IndexOf(":");
                    if (dp > 0 && !ci.parameters.ContainsKey(req.Substring(0, dp).Trim()))
                        ci.parameters.Add(req.Substring(0, dp).Trim(), req.Substring(dp + 1).Trim());
                }
                log(LogKind.TRACE, "---- End Receive Command ----");
            } catch (SocketException se) {
                log(LogKind.NOTICE, "Caught Socket exception " + se);
            } catch (System.IO.IOException ioe) {
                log(LogKind.NOTICE, "Caught IO exception " + ioe);
            }

            log(LogKind.TRACE, "done reading");
            return cmd;
        }


        /// <summary>
        /// Single-file form, always sent without recording handling.
        /// </summary>
        protected void sendfile(String file, long startOffset, long endOffset, ConnectionInfo ci)
        {
            sendfile(new List<string>(new string[] { file }), startOffset, endOffset, ci, false);
        }

        /// <summary>
        /// Sends the concatenated files from startOffset onward, tracking activity as it goes.
        /// curoff holds the combined length of earlier files, and a file ending before the start is
        /// skipped whole. For TS recordings it detects 192-byte packets, fills in a missing PAT/PMT
        /// from the file head, aligns the start to a packet boundary and puts the PAT/PMT in front
        /// of chunks. An IOException is logged for that file and the loop goes on to the next file.
        /// </summary>
        protected void sendfile(List<String> files, long startOffset, long endOffset, ConnectionInfo ci, bool isRecording = false)
        {
            // Records only the first access; the loop below refreshes it.
            lock (userWatchLock) {
                if (!lastNetwortAccess.ContainsKey(ci.ClientMac))
                    lastNetwortAccess.Add(ci.ClientMac, DateTime.Now);
            }

            long curoff = 0;
            lock (openConLock) {
                // Nothing here removes the entry; the cleanup runs or the cancel methods do.
                openConnections.Add(ci);
            }
            foreach (String file in files) {
                // A missing file throws out of sendfile, skipping the remaining files; the thread
                // wrapper in loop logs it and closes the stream.
                if (!File.Exists(file))
                    throw new TinyServerException("missing file: sendfile({0})", file);

                Log.Write(Log.Level.NOTICE, "UPnP sending file '{0}' format {1}", file, isRecording ? clientRecoding[ci.ClientMac].FileFormat : UPnP_FileFormat.Unkown);

                DateTime dtStart = DateTime.Now;
                bool log_first_time = true;

                // Standard 188-byte transport stream packet, changed to 192 if timestamped packets
                // are detected.
                int internalBufferSize = 188;
                bool containsPat = false;
                bool containsPmt = false;
                // Four zero bytes written in place of the timestamp prefix before each injected
                // packet in 192-byte mode.
                byte[] emptyBuf = new byte[4];

                long maxPatPmtCnt = 0;
                long cntPatPmt = 0;

                // Reads the first 384 bytes of the file, which is exactly two 192-byte packets.
                if (isRecording && clientRecoding[ci.ClientMac].FileFormat == UPnP_FileFormat.TS) {
                    FileStream fsTS = File.OpenRead(file);
                    byte[] temp = new byte[384];
                    fsTS.Read(temp, 0, temp.Length);
                    fsTS.Close();

                    // 0x47 is the transport stream sync byte; a stored packet that starts with it
                    // counts as present.
                    if (clientRecoding[ci.ClientMac].PatPmt[0] == 0x47)
                        containsPat = true;
                    if (clientRecoding[ci.ClientMac].PatPmt[internalBufferSize] == 0x47)
                        containsPmt = true;

                    if (containsPat | containsPmt)
                        Log.Write(Utils.Log.Level.INFO, "Use Pat {0} Pmt {1}", containsPat, containsPmt);

                    // In 192-byte packets, four bytes come before the sync byte, so the first byte
                    // is not 0x47 but the fifth is.
                    if (temp[0] != 0x47 && temp[4] == 0x47) {
                        internalBufferSize = 192;
                        Log.Write(Utils.Log.Level.INFO, "Detect 192 packet size");
                    }

                    if (!containsPat) {
                        int timestamp = (internalBufferSize == 192) ? 4 : 0;

                        byte[] tmpPat = new byte[188];
                        Buffer.BlockCopy(temp, timestamp, tmpPat, 0, tmpPat.Length);

                        // The 13-bit PID is the low five bits of byte 1 followed by byte 2; PID 0
                        // marks the PAT. Bytes 0x40 0x00 give (0x40 & 0x1F) << 8 | 0 = 0.
                        int pid = (((tmpPat[1] & 0x1F) << 8) | tmpPat[2]);

                        if (pid == 0) {
                            Buffer.BlockCopy(tmpPat, 0, clientRecoding[ci.ClientMac].PatPmt, 0, tmpPat.Length);
                            containsPat = true;
                        }
                    }

                    if (!containsPmt) {
                        int timestamp = (internalBufferSize == 192) ? 4 : 0;

                        byte[] tmpPmt = new byte[188];
                        // The second packet is the PMT candidate; in 192-byte mode it is copied
                        // from bytes 196 to 383.
                        Buffer.BlockCopy(temp, timestamp + internalBufferSize, tmpPmt, 0, tmpPmt.Length);

                        // Byte 4 follows the 4-byte header and holds the pointer field; the table
                        // id sits at 5 plus the pointer, and 0x02 identifies a PMT section.
                        int pointerFiled = tmpPmt[4];

                        if (pointerFiled < 170 && tmpPmt[5 + pointerFiled] == 0x02) {
                            Buffer.BlockCopy(tmpPmt, 0, clientRecoding[ci.ClientMac].PatPmt, 188, tmpPmt.Length);
                            containsPmt = true;
                        }
                    }

                    // Number of chunks that get the PAT/PMT prefix, read from a current-user
                    // registry value with a default of 1; 0 means every chunk.
                    maxPatPmtCnt = new RegistryHelper(Registry.CurrentUser, "Software\\Zenvobex\\TORBENIX-Provider").ReadInt("maxPatPmtCnt", 1);
                }

                long tmpStartFileOffset = startOffset;
                if (containsPat | containsPmt) {
                    // Rounds down to a packet boundary: with 188-byte packets, a start of 1000
                    // becomes 5 * 188 = 940, leaving an overflow of 60.
                    startOffset = (startOffset / internalBufferSize) * internalBufferSize;
                }
                if (startOffset != tmpStartFileOffset) {
                    Log.Write(Utils.Log.Level.INFO, "Modify start offset {0} -> {1}", tmpStartFileOffset, startOffset);
                }
                long overflow = tmpStartFileOffset - startOffset;

                int bufferSize = Preferences.Settings.UPnPWebBufferSize;

                // Keeps chunks to whole packets: a setting of 65536 becomes 348 * 188 = 65424.
                if (isRecording && clientRecoding[ci.ClientMac].FileFormat == UPnP_FileFormat.TS)
                    bufferSize = (bufferSize / internalBufferSize) * internalBufferSize;

                byte[] buffer = new byte[bufferSize];

                try {
                    short continuityCounter = 0;
                    int read = -1;

                    FileStream fs = File.OpenRead(file);

                    // Seeks into the file that contains the start; files lying entirely before it
                    // are skipped.
                    if (tmpStartFileOffset < curoff + fs.Length) {
                        if (tmpStartFileOffset - curoff > 0)
                            fs.Position = (tmpStartFileOffset - curoff);

                        Log.Write(Log.Level.INFO, "Send File StartOffset: {0}", fs.Position);

                        // After rounding down, the bytes from the requested start up to the next
                        // boundary are sent as they are. Start 1000 aligns to 940, the next
                        // boundary is 1128, and 128 bytes are read and written. Later chunks then
                        // begin on packet boundaries, and overflow is cleared so only the first
                        // file does this.
                        if (overflow > 0) {
                            startOffset += internalBufferSize;
                            overflow = startOffset - tmpStartFileOffset;
                            Log.Write(Utils.Log.Level.INFO, "Write offset diff of {0}", overflow);
                            byte[] overflowBuffer = new byte[overflow];
                            fs.Read(overflowBuffer, 0, overflowBuffer.Length);
                            ci.NS.Write(overflowBuffer, 0, overflowBuffer.Length);
                            overflow = 0;
                        }

                        while ((read = fs.Read(buffer, 0, bufferSize)) > 0) {
                            DateTime adtNow = DateTime.Now;

                            ci.LastNetworkAccess = DateTime.Now;
                            lock (userWatchLock) {
                                lastNetwortAccess[ci.ClientMac] = DateTime.Now;
                            }
                            // && binds before ||, so watch time is first credited after 30 seconds
                            // and then every 10 seconds.
                            if (!log_first_time && (adtNow - dtStart).TotalSeconds > 10 || (adtNow - dtStart).TotalSeconds > 30 & log_first_time) {
                                log_first_time = false;
                                lock (userWatchLock) {
                                    // Keyed by user name; transfers with no user name are credited
                                    // under the empty string.
                                    if (userWatchTime.ContainsKey(ci.UserName)) {
                                        userWatchTime[ci.UserName] += (adtNow - dtStart);
                                    } else
                                        userWatchTime.Add(ci.UserName, (adtNow - dtStart));

                                    ci.CurPosition = curoff + fs.Position;
                                }
                                dtStart = DateTime.Now;
                            }
                            // Only logged; the connection reads nothing more from the client.
                            if (ci.NS.DataAvailable) {
                                Log.Write(Utils.Log.Level.NOTICE, "UPnP sendfile: DataAvailable Pos {0} Len {1}", fs.Position, fs.Length);
                            }

                            if (isRecording && clientRecoding[ci.ClientMac].FileFormat == UPnP_FileFormat.TS && (containsPat | containsPmt)) {
                                if (maxPatPmtCnt > cntPatPmt || maxPatPmtCnt == 0) {
                                    cntPatPmt++;

                                    // The low four bits of byte 3 in both stored packets get the
                                    // same running value modulo 16, which rises by one for each
                                    // prefixed chunk; this writes into the shared PatPmt array.
                                    setContinuityCounter(clientRecoding[ci.ClientMac].PatPmt, 0, continuityCounter);
                                    setContinuityCounter(clientRecoding[ci.ClientMac].PatPmt, 1, continuityCounter);
                                    continuityCounter++;

                                    if (containsPat) {
                                        if (internalBufferSize == 192)
                                            ci.NS.Write(emptyBuf, 0, emptyBuf.Length);
                                        ci.NS.Write(clientRecoding[ci.ClientMac].PatPmt, 0, 188);
                                    }

                                    if (containsPmt) {
                                        Log.Write(Utils.Log.Level.INFO, "Write PMT");
                                        if (internalBufferSize == 192)
                                            ci.NS.Write(emptyBuf, 0, emptyBuf.Length);
                                        ci.NS.Write(clientRecoding[ci.ClientMac].PatPmt, 188, 188);
                                    }
                                }
                            }

                            ci.NS.Write(buffer, 0, read);

                            // Checked after writing, so the last chunk may go past endOffset; a
                            // stop request ends the transfer here.
                            if (fs.Position + curoff > endOffset || close_server)
                                break;
                        }
                    } else
                        startOffset = tmpStartFileOffset;

                    // curoff grows even for skipped files, so later offsets stay aligned with the
                    // concatenation.
                    curoff += fs.Length;
                    fs.Close();
                } catch (System.IO.IOException IOex) {
                    // Two connection-closed messages, matched by their localized text, are logged
                    // briefly; every other IOException is logged in full.
                    if (IOex.Message.StartsWith("In die Übertragungsverbindung können keine Daten geschrieben werden: Eine vorhandene Verbindung wurde vom Remotehost geschlossen.")) {
                        Log.Write(Utils.Log.Level.INFO, "UPnP sending file: Remotehost closed connection");
                    } else if (IOex.Message.StartsWith("In die Übertragungsverbindung können keine Daten geschrieben werden: Eine bestehende Verbindung wurde softwaregesteuert\r\ndurch den Hostcomputer abgebrochen.")) {
                        Log.Write(Utils.Log.Level.INFO, "UPnP sending file: Host closed connection");
                    } else {
                        Log.Write(Utils.Log.Level.INFO, "UPnP sending file ex: {0}", IOex.GetType());
                        Log.Write(Utils.Log.Level.INFO, " Exception: [" + IOex.Message + "] " + IOex.StackTrace);
                        if (IOex.InnerException != null) {
                            Log.Write(Utils.Log.Level.INFO, " InnerException: [" + IOex.InnerException.Message + "] " + IOex.InnerException.StackTrace);
                        }
                    }
                } catch (Exception ex) {
                    Log.Write(Utils.Log.Level.FATAL, "UPnP sending file ex:");
                    Log.Write(ex);
                }
            }
        }

        /// <summary>
        /// Sets the low four bits of byte 3 in packet noOfPacket of a buffer of 188-byte packets
        /// and keeps the high bits. A value of 17 gives 1, so byte 0x1A becomes 0x11.
        /// </summary>
        public void setContinuityCounter(byte[] ts, int noOfPacket, short newValue)
        {
            short c_c = (short)(newValue % 16);
            ts[3 + noOfPacket * 188] = (byte)(ts[3 + noOfPacket * 188] & 0xF0);
            ts[3 + noOfPacket * 188] = (byte)(ts[3 + noOfPacket * 188] | (byte)(c_c & 0x0F));
        }

        protected void sendString(String msg, ConnectionInfo ci)
        {
            // windows-1252 encodes each character as one byte.
            Byte[] buf = Encoding.GetEncoding("windows-1252").GetBytes(msg);

            // Write failures are logged and swallowed, so callers go on writing the remaining
            // header lines.
            try {
                ci.NS.Write(buf, 0, buf.Length);
            } catch (Exception ex) {
                log(LogKind.ERROR, "sendString Exception:{0} ", ex);
            }
        }

        /// <summary>
        /// Sends headers only, with no body; the connection is closed after the handler returns.
        /// </summary>
        protected void sendError(int errno, string errString, ConnectionInfo ci)
        {
            sendString(String.Format("HTTP/1.1 {0} {1}\r\n", errno, errString), ci);
            sendString(String.Format("Date:{0}\r\n", DateTime.Now), ci);
            sendString(String.Format("Server:{0}\r\n", serverID), ci);
            sendString("Content-Type: text/html; charset=utf-8\r\n", ci);
            sendString("Connection: close\r\n\r\n", ci);
        }

        /// <summary>
        /// Sends no Content-Length, so the client reads the body until the connection closes.
        /// </summary>
        protected void sendOk(ConnectionInfo ci)
        {
            sendString("HTTP/1.1 200 OK\r\n", ci);
            sendString(String.Format("Date: {0}\r\n", DateTime.Now), ci);
            sendString(String.Format("Server: {0}\r\n", serverID), ci);
            sendString("Content-Type: text/html; charset=utf-8\r\n\r\n", ci);
        }

        /// <summary>
        /// Status is 200 when start is 0 or the "old_http" registry value is 1, and 206 otherwise.
        /// Content-Range is always sent, with start + size as the total: start 1000 and size 500
        /// give "bytes 1000-1499/1500". Recordings in MP4 format, or with any .mp4 file, get
        /// keep-alive headers and video/mp4.
        /// </summary>
        protected void sendBinarOk(long start, long size, ConnectionInfo ci, bool isRecording)
        {
            int old_http = new RegistryHelper(Registry.CurrentUser, "Software\\Zenvobex\\TORBENIX-Provider").ReadInt("old_http", 0);
            Log.Write(Log.Level.INFO, "Use Old HTTP: {0}", old_http);

            if (start == 0 || old_http == 1) {
                sendString("HTTP/1.1 200 OK\r\n", ci);
            } else {
                sendString("HTTP/1.1 206 Partial Content\r\n", ci);
                Log.Write(Log.Level.INFO, "set HTTP/1.1 206");
            }
            sendString(String.Format("Date: {0}\r\n", DateTime.Now), ci);
            sendString(String.Format("Server: {0}\r\n", serverID), ci);
            sendString(String.Format("Content-Length: {0}\r\n", size), ci);

            long startFileOffset = start;
            long endFileOffset = start + size;

            if (isRecording) {
                if (clientRecoding[ci.ClientMac].FileFormat == UPnP_FileFormat.MP4 || clientRecoding[ci.ClientMac].Recording.Any(r=>r.EndsWith(".mp4",StringComparison.InvariantCultureIgnoreCase))) {
                    sendString("Connection: Keep-Alive\r\n", ci);
                    sendString("Mime-Version: 1.0\r\n", ci);
                    sendString("Keep-Alive: timeout=60, max=300\r\n", ci);
                    sendString("Content-Type: video/mp4\r\n", ci);
                    Log.Write(Log.Level.FATAL, "Content-Type: video/mp4");
                } else
                    sendString("Content-Type: application/octet-stream\r\n", ci);
            } else
                sendString("Content-Type: application/octet-stream\r\n", ci);

            sendString(String.Format("Content-Range: bytes {0}-{1}/{2}\r\n", startFileOffset, endFileOffset - 1, endFileOffset), ci);

            sendString("\r\n", ci);
        }

        /// <summary>
        /// The enum order decides the threshold. Each message opens the log file, appends a line
        /// and closes it again.
        /// </summary>
        protected void log(LogKind level, String s)
        {
            if (level >= logLevel) {
                if (logFile.Length > 0) {
                    using (StreamWriter w = File.AppendText(logFile)) {
                        w.WriteLine(s);
                    }
                } else
                    Console.WriteLine(s);
            }
        }

        /// <summary>
        /// Formats with String.Format before the level check, so arguments are formatted even when
        /// the message is dropped.
        /// </summary>
        protected void log(LogKind level, String fmt, params Object[] args)
        {
            log(level, String.Format(fmt, args));
        }

        /// <summary>
        /// Joins the template directory and the given name.
        /// </summary>
        protected String template(String name)
        {
            return Path.Combine(templatePath, name);
        }

        /// <summary>
        /// Skips leading whitespace and the first word, then returns the rest trimmed: "GET /x
        /// HTTP/1.1" gives "/x HTTP/1.1", and a single word gives an empty string.
        /// </summary>
        protected virtual String CommandArg(String command)
        {
            int idx = 0;

            /* skip whitespace */
            while (idx < command.Length && Char.IsWhiteSpace(command, idx))
                idx++;

            /* skip non-whitespace */
            while (idx < command.Length && !Char.IsWhiteSpace(command, idx))
                idx++;

            if (idx >= command.Length)
                return String.Empty;

            return command.Substring(idx).Trim();
        }

        /// <summary>
        /// Closes every tracked socket, so each streaming thread's next write fails and is logged
        /// in sendfile. The list is then cleared.
        /// </summary>
        public void CancelAllRecordings()
        {
            lock (openConLock) {
                foreach (ConnectionInfo ci in openConnections) {
                    try {
                        ci.Socket.Close();
                    } catch (Exception) {
                    }
                }
                openConnections.Clear();
            }
        }

        /// <summary>
        /// Streaming connections refresh LastNetworkAccess on every chunk, so only connections idle
        /// for more than 10 seconds are dropped.
        /// </summary>
        private void CleanUpOpenRecordingList()
        {
            lock (openConLock) {
                List<ConnectionInfo> toRemove = new List<ConnectionInfo>();
                int timeOutSec = 10;
                foreach (ConnectionInfo ci in openConnections) {
                    if (ci.LastNetworkAccess.AddSeconds(timeOutSec) < DateTime.Now)
                        toRemove.Add(ci);
                }
                foreach (ConnectionInfo ci in toRemove) {
                    openConnections.Remove(ci);
                }
            }
        }

        /// <summary>
        /// True when any tracked connection has a different user name, including the empty name.
        /// </summary>
        public bool AreOtherUsersActive(string besideUserName)
        {
            bool userFound = false;
            CleanUpOpenRecordingList();
            lock (openConLock) {
                foreach (ConnectionInfo ci in openConnections) {
                    if (!(ci.UserName.Equals(besideUserName))) {
                        userFound = true;
                    }
                }
            }
            return userFound;
        }

        /// <summary>
        /// One name per tracked connection, so a user with several connections appears more than
        /// once.
        /// </summary>
        public List<string> ActivUsersRecordStreaming()
        {
            CleanUpOpenRecordingList();
            List<string> ret = new List<string>();
            foreach (ConnectionInfo ci in openConnections) {
                ret.Add(ci.UserName);
            }
            return ret;
        }

        /// <summary>
        /// Counts connections left after cleanup.
        /// </summary>
        public bool IsActivRecordStreaming()
        {
            CleanUpOpenRecordingList();
            return openConnections.Count > 0;
        }

        /// <summary>
        /// Matches user names exactly, case included.
        /// </summary>
        public bool IsUserActive(string userName)
        {
            bool userFound = false;
            CleanUpOpenRecordingList();
            lock (openConLock) {
                foreach (ConnectionInfo ci in openConnections) {
                    if (ci.UserName.Equals(userName)) {
                        userFound = true;
                    }
                }
            }
            return userFound;
        }

        /// <summary>
        /// Removes the first entry for this user and returns its MAC, or null if none. It returns
        /// straight after Remove, so the enumeration never continues over the changed dictionary.
        /// </summary>
        public string RemoveUserRecording(string userName)
        {
            foreach (KeyValuePair<String, RecordingUserInfo> kvp in clientRecoding) {
                if (kvp.Value.UserName.Equals(userName)) {
                    clientRecoding.Remove(kvp.Key);
                    return kvp.Key;
                }
            }
            return null;
        }

        /// <summary>
        /// Closes the sockets of all this user's connections and removes them from the list; each
        /// streaming thread's next write then fails.
        /// </summary>
        public void CancelUserRecording(string userName)
        {
            lock (openConLock) {
                List<ConnectionInfo> toRemove = new List<ConnectionInfo>();
                foreach (ConnectionInfo ci in openConnections) {
                    if (ci.UserName.Equals(userName)) {
                        try {
                            toRemove.Add(ci);
                            ci.Socket.Close();
                        } catch (Exception) {
                        }
                    }
                }
                foreach (ConnectionInfo ci in toRemove) {
                    openConnections.Remove(ci);
                }
            }
        }
    }
}
