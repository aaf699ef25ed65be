/*
 * Ties together an HTTP server that streams recordings, a UPnP server device that announces them,
 * and a UPnP renderer control point that drives playback devices. Recording calls go to the HTTP
 * server first and then to the UPnP device. Renderer and control calls take a MAC string and
 * resolve it by running an ARP lookup on each known device's first root host address and comparing
 * the text. A network scan pings the host numbers 1 to 254 in the last byte of the local address
 * on several threads, then merges the replies with the UPnP device list into _foundIPs. The local
 * address is looked up once and cached, and both the scan and the MAC lookup rely on it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Linq;
using System.Net.NetworkInformation;
using Utils;
using TinyServerLib;
using OpenSource.DeviceBuilder;
using System.Windows.Forms;
using ManagedUPnP;
using System.Threading;
using UPnP_MediaServer.UPnPRender;
using System.Runtime.InteropServices;

namespace UPnP_MediaServer
{
    public partial class UPnP_MediaServer
    {
        /// <summary>
        /// Carries a device's display name, its MAC text and its IP address.
        /// </summary>
        public delegate void FoundHsUPnPPlayerEvent(string name, string mac, IPAddress ip);

        /// <summary>
        /// Besides serving files, this server is the source of connection progress, last access
        /// times, watch times and active-user queries.
        /// </summary>
        private TinyServerMediaServer _httpServer;
        public TinyServerMediaServer HttpServer { get { return _httpServer; } }
        private UPnPServerDevice _upnpServer;
        private UPnPRenderService2 _upnpRender = null;

        /// <summary>
        /// Keyed by IP address. Each value holds two entries: the display name at index 0 and the
        /// MAC text from RequestMACAddress at index 1. The ping threads add to it under a lock on
        /// the dictionary itself, and ScanForNetworkDevices then swaps in a newly built instance.
        /// </summary>
        private Dictionary<IPAddress, string[]> _foundIPs = new Dictionary<IPAddress, string[]>();
        /// <summary>
        /// Returns the current instance, not a copy. A caller that keeps it will see it cleared and
        /// refilled with raw ping results when the next scan starts, because that scan calls Clear
        /// on this same instance before swapping in the new one.
        /// </summary>
        public Dictionary<IPAddress, string[]> FoundDevices
        {
            get
            {
                return _foundIPs;
            }
        }

        public static bool CheckWindowsFirewall(IWin32Window dialogOwner)
        {
            return WindowsFirewall.CheckUPnPFirewallRules(dialogOwner);
        }

        /// <summary>
        /// Addresses per ping thread. With 10, the scan starts 254 / 10 + 1 = 26 threads. Block 0
        /// covers 1 to 9, because the start is raised to 1, and block 25 covers 250 to 254, because
        /// the stop is capped at 255.
        /// </summary>
        private int _ipScanInThread = 10;

        private IPAddress _localIPAddress;
        private bool _ipThreadStillRunning;

        /// <summary>
        /// Windows ARP request for an IPv4 destination. It fills pMacAddr and updates PhyAddrLen
        /// with the hardware address length. RequestMACAddress uses only that buffer and length.
        /// </summary>
        [DllImport("iphlpapi.dll", EntryPoint = "SendARP")]
        static extern int SendARP(int DestIP, int SrcIP, [Out] byte[] pMacAddr, ref int PhyAddrLen);

        public UPnP_MediaServer(int portHttpServer)
        {
            // The HTTP server's start has its own try, so the UPnP device and the renderer control
            // are still set up when it fails; if a later step fails, the fields after it stay null.
            try
            {
                _httpServer = new TinyServerMediaServer();
                _httpServer.Port = portHttpServer;
                try
                {
                    _httpServer.Run();
                }
                catch (Exception exc)
                {
                    Log.Write("UPnP_MediaServer http server ex:");
                    Log.Write(exc);
                }

                // The UPnP device is announced with the HTTP server's port. Reading LocalIPAddress
                // here runs the first adapter lookup and caches its result for the later scan and
                // MAC lookups.
                _upnpServer = new UPnPServerDevice(portHttpServer, LocalIPAddress);
                _upnpServer.Start();

                _upnpRender = new UPnPRenderService2();
                // Subscribes mdsServices_StatusNotifyAction to status notifications from the
                // renderer's discovery services.
                _upnpRender.mdsServices.StatusNotifyAction += new AutoEventedDiscoveryServices<Service>.StatusNotifyActionEventHandler(mdsServices_StatusNotifyAction);
            }
            catch (Exception exc)
            {
                Log.Write("UPnP_MediaServer ctor ex:");
                Log.Write(exc);
            }
        }

        /// <summary>
        /// Unlike the other public methods, this one has no try, so an exception from ReScan
        /// reaches the caller.
        /// </summary>
        public bool ReScanUPnP()
        {
            return _upnpRender.ReScan();
        }

        public event FoundHsUPnPPlayerEvent FoundHsUPnPPlayer;
        /// <summary>
        /// Runs one ARP lookup per renderer service on every read and keeps the order of
        /// _upnpRender.RenderDevices. A failed lookup adds an empty string to the list.
        /// </summary>
        public List<string> RenderDevices
        {
            get
            {
                List<string> macs = new List<string>();
                foreach(Service srv in _upnpRender.RenderDevices)
                {
                    macs.Add(RequestMACAddress(srv.Device.RootHostAddresses[0]));
                }
                return macs;
            }
        }

        /// <summary>
        /// Builds the MAC list the same way from the control devices. These are the services that
        /// the volume and mute methods search.
        /// </summary>
        public List<string> ControlDevices
        {
            get
            {
                List<string> macs = new List<string>();
                foreach (Service srv in _upnpRender.ControlDevices)
                {
                    macs.Add(RequestMACAddress(srv.Device.RootHostAddresses[0]));
                }
                return macs;
            }
        }

        /// <summary>
        /// Registers the recording with the HTTP server and then with the UPnP content directory.
        /// The log line reads multipleFileRecoding[0], so a null or empty list throws before either
        /// registration and is only logged.
        /// </summary>
        public void SetRecording(string clientMac, string name, List<string> multipleFileRecoding, string image, string imageOri, string userName, byte[] patPmt, UPnP_FileFormat fileFormat, string title, string description, string genre, string actors)
        {
            try
            {
                Log.Write(Log.Level.info,"UPnP SetRecording {0} name {1} rec[0] {2} file segments {3} file format {4}", clientMac.ToString(), name, multipleFileRecoding[0], multipleFileRecoding.Count, fileFormat);
                _httpServer.SetRecodingForClient(clientMac, multipleFileRecoding, image, imageOri, userName, patPmt, fileFormat, title, description, genre, actors);
                _upnpServer.SetRecording(clientMac, name, multipleFileRecoding, fileFormat);
            }
            catch (Exception exc)
            {
                Log.Write("UPnP SetRecording ex");
                Log.Write(exc);
            }
        }

        public void PlayRecordingOnRenderer(string renderDeviceMac, TimeSpan position)
        {
            try
            {
                // No break ends the search below. When two devices resolve to the same MAC, the
                // last one in the list becomes the target.
                Log.Write(Log.Level.info,"UPnP PlayRecordingOnRenderer {0} {1}", renderDeviceMac.ToString(), position.ToString());

                Service target = null;
                foreach(Service dev in _upnpRender.RenderDevices)
                {
                    if((RequestMACAddress(dev.Device.RootHostAddresses[0])).Equals(renderDeviceMac))
                    {
                        target = dev;
                    }
                }

                if (target != null)
                {
                    // The URL is GetRecordingUrl plus "_", the current tick count and ".ts". If
                    // the base is U, the result reads U_<ticks>.ts and differs on each call. The
                    // metadata is requested for object "1" with BROWSEMETADATA, keyed by the
                    // target's MAC, which is looked up a second time here.
                    _upnpRender.PlayRecordingOnRenderer(target, String.Format("{0}_{1}.ts", _upnpServer.GetRecordingUrl(), DateTime.Now.Ticks), _upnpServer.GetMetaDesc(RequestMACAddress(target.Device.RootHostAddresses[0]), "1", OpenSource.DeviceBuilder.DvContentDirectoryService.Enum_A_ARG_TYPE_BrowseFlag.BROWSEMETADATA), position);
                }
                else Log.Write(Log.Level.warn,"UPnP PlayRecordingOnRenderer no target device with MAC {0} => no auto playback", renderDeviceMac);
            }
            catch (Exception exc)
            {
                Log.Write("UPnP PlayRecordingOnRenderer ex");
                Log.Write(exc);
            }
        }

        /// <summary>
        /// Uses the same lookup, URL and metadata steps as PlayRecordingOnRenderer, but hands them
        /// to the renderer's PlayNextRecordingOnRenderer.
        /// </summary>
        public void PlayNextRecordingOnRenderer(string renderDeviceMac, TimeSpan position)
        {
            try
            {
                Log.Write(Log.Level.info, "UPnP PlayNextRecordingOnRenderer {0} {1}", renderDeviceMac.ToString(), position.ToString());

                Service target = null;
                foreach (Service dev in _upnpRender.RenderDevices)
                {
                    if ((RequestMACAddress(dev.Device.RootHostAddresses[0])).Equals(renderDeviceMac))
                    {
                        target = dev;
                    }
                }

                if (target != null)
                {
                    _upnpRender.PlayNextRecordingOnRenderer(target, String.Format("{0}_{1}.ts", _upnpServer.GetRecordingUrl(), DateTime.Now.Ticks), _upnpServer.GetMetaDesc(RequestMACAddress(target.Device.RootHostAddresses[0]), "1", OpenSource.DeviceBuilder.DvContentDirectoryService.Enum_A_ARG_TYPE_BrowseFlag.BROWSEMETADATA), position);
                }
                else Log.Write(Log.Level.warn,"UPnP PlayNextRecordingOnRenderer no target device with MAC {0} => no auto playback", renderDeviceMac);
            }
            catch (Exception exc)
            {
                Log.Write("UPnP PlayNextRecordingOnRenderer ex");
                Log.Write(exc);
            }
        }

        /// <summary>
        /// Searches ControlDevices rather than RenderDevices. There is no null check, so when no
        /// MAC matches, a null target is passed on and the outcome depends on _upnpRender.
        /// </summary>
        public void SendControlVolumeUp(string renderDeviceMac)
        {
            try
            {
                Service target = null;
                foreach (Service dev in _upnpRender.ControlDevices)
                {
                    if ((RequestMACAddress(dev.Device.RootHostAddresses[0])).Equals(renderDeviceMac))
                    {
                        target = dev;
                    }
                }
                _upnpRender.SendControlVolumeUp(target);
            }
            catch (Exception exc)
            {
                Log.Write("UPnP SendControlVolumeUp ex");
                Log.Write(exc);
            }
        }

        /// <summary>
        /// Uses the same ControlDevices search as volume up. An unmatched MAC also passes a null
        /// target.
        /// </summary>
        public void SendControlVolumeDown(string renderDeviceMac)
        {
            try
            {
                Service target = null;
                foreach (Service dev in _upnpRender.ControlDevices)
                {
                    if ((RequestMACAddress(dev.Device.RootHostAddresses[0])).Equals(renderDeviceMac))
                    {
                        target = dev;
                    }
                }
                _upnpRender.SendControlVolumeDown(target);
            }
            catch (Exception exc)
            {
                Log.Write("UPnP SendControlVolumeDown ex");
                Log.Write(exc);
            }
        }

        /// <summary>
        /// Mute follows the ControlDevices pattern as well, with the last match winning.
        /// </summary>
        public void SendControlMute(string renderDeviceMac)
        {
            try
            {
                Service target = null;
                foreach (Service dev in _upnpRender.ControlDevices)
                {
                    if ((RequestMACAddress(dev.Device.RootHostAddresses[0])).Equals(renderDeviceMac))
                    {
                        target = dev;
                    }
                }
                _upnpRender.SendControlMute(target);
            }
            catch (Exception exc)
            {
                Log.Write("UPnP SendControlMute ex");
                Log.Write(exc);
            }
        }

        /// <summary>
        /// Seek, play, pause and stop search RenderDevices and pass the target on even when it is
        /// null. The seconds value is forwarded unchanged.
        /// </summary>
        public void SendControlSeekPosition(string renderDeviceMac, int seconds)
        {
            try
            {
                Service target = null;
                foreach (Service dev in _upnpRender.RenderDevices)
                {
                    if ((RequestMACAddress(dev.Device.RootHostAddresses[0])).Equals(renderDeviceMac))
                    {
                        target = dev;
                    }
                }
                _upnpRender.SendControlSeekPosition(target, seconds);
            }
            catch (Exception exc)
            {
                Log.Write("UPnP SendControlSeekPosition ex");
                Log.Write(exc);
            }
        }

        public void SendControlPlay(string renderDeviceMac)
        {
            try
            {
                Service target = null;
                foreach (Service dev in _upnpRender.RenderDevices)
                {
                    if ((RequestMACAddress(dev.Device.RootHostAddresses[0])).Equals(renderDeviceMac))
                    {
                        target = dev;
                    }
                }
                _upnpRender.SendControlPlay(target);
            }
            catch (Exception exc)
            {
                Log.Write("UPnP SendControlPlay ex");
                Log.Write(exc);
            }
        }

        public void SendControlPause(string renderDeviceMac)
        {
            try
            {
                Service target = null;
                foreach (Service dev in _upnpRender.RenderDevices)
                {
                    if ((RequestMACAddress(dev.Device.RootHostAddresses[0])).Equals(renderDeviceMac))
                    {
                        target = dev;
                    }
                }
                _upnpRender.SendControlPause(target);
            }
            catch (Exception exc)
            {
                Log.Write("UPnP SendControlPause ex");
                Log.Write(exc);
            }
        }

        public void SendControlStop(string renderDeviceMac)
        {
            try
            {
                Service target = null;
                foreach (Service dev in _upnpRender.RenderDevices)
                {
                    if ((RequestMACAddress(dev.Device.RootHostAddresses[0])).Equals(renderDeviceMac))
                    {
                        target = dev;
                    }
                }
                _upnpRender.SendControlStop(target);
            }
            catch (Exception exc)
            {
                Log.Write("UPnP SendControlStop ex");
                Log.Write(exc);
            }
        }

        /// <summary>
        /// Returns null both when no renderer matches the MAC and when the query throws, so a null
        /// result does not tell these cases apart.
        /// </summary>
        public TimeSpan? GetPlaybackPosition(string renderDeviceMac)
        {
            try
            {
                Service target = null;
                foreach (Service dev in _upnpRender.RenderDevices)
                {
                    if ((RequestMACAddress(dev.Device.RootHostAddresses[0])).Equals(renderDeviceMac))
                    {
                        target = dev;
                    }
                }
                if (target != null)
                {
                    return _upnpRender.GetPlaybackPosition(target);
                }
            }
            catch (Exception exc)
            {
                Log.Write("UPnP GetPlaybackPosition ex");
                Log.Write(exc);
            }
            return null;
        }

        /// <summary>
        /// Has the same null rules as GetPlaybackPosition, applied to the renderer's reported
        /// duration.
        /// </summary>
        public TimeSpan? GetPlaybackDuration(string renderDeviceMac)
        {
            try
            {
                Service target = null;
                foreach (Service dev in _upnpRender.RenderDevices)
                {
                    if ((RequestMACAddress(dev.Device.RootHostAddresses[0])).Equals(renderDeviceMac))
                    {
                        target = dev;
                    }
                }
                if (target != null)
                {
                    return _upnpRender.GetPlaybackDuration(target);
                }
            }
            catch (Exception exc)
            {
                Log.Write("UPnP GetPlaybackDuration ex");
                Log.Write(exc);
            }
            return null;
        }

        /// <summary>
        /// Gives a fraction from 0 to 1, not a percent, for the first open connection whose
        /// ClientMac matches. For example, 50,000,000 bytes served of 200,000,000 gives 0.25. Float
        /// division never throws: a FileSize of 0 gives Infinity, or NaN when CurPosition is also
        /// 0. An unknown MAC gives 0.
        /// </summary>
        public float GetPlaybackPercent(string deivceMac)
        {
            foreach(TinyServerMediaServer.ConnectionInfo ci in _httpServer.openConnections)
            {
                if(ci.ClientMac.Equals(deivceMac))
                {
                    return ((float)(ci.CurPosition) / (float)(ci.FileSize));
                }
            }
            return 0;
        }

        /// <summary>
        /// True only when the MAC has an access time that is more than 5 seconds old. An access 6
        /// seconds ago gives 6 &gt; 5, which is true, while exactly 5 seconds gives false. A MAC
        /// that was never seen also gives false.
        /// </summary>
        public bool DevicePlaybackEnded(string deviceMac)
        {
            if (_httpServer.lastNetwortAccess.ContainsKey(deviceMac))
            {
                return (DateTime.Now - _httpServer.lastNetwortAccess[deviceMac]).TotalSeconds > 5;
            }
            return false;
        }

        /// <summary>
        /// Gives the HTTP server's watch-time dictionary, or a new empty one if reading it throws.
        /// </summary>
        public Dictionary<string, TimeSpan> UserWatchTime()
        {
            try
            {
                return _httpServer.userWatchTime;
            }
            catch (Exception exc)
            {
                Log.Write("UPnP UserWatchTime ex");
                Log.Write(exc);
            }
            return new Dictionary<string, TimeSpan>();
        }

        /// <summary>
        /// The query methods from here down share one fallback: if the HTTP server throws, they log
        /// the exception and answer with an empty list or false.
        /// </summary>
        public List<string> ActiveUsersRecordStreaming()
        {
            try
            {
                return _httpServer.ActivUsersRecordStreaming();
            }
            catch (Exception exc)
            {
                Log.Write("UPnP ActiveUsersRecordStreaming ex");
                Log.Write(exc);
            }
            return new List<string>();
        }

        public bool IsActivRecordStreaming()
        {
            try
            {
                return _httpServer.IsActivRecordStreaming();
            }
            catch (Exception exc)
            {
                Log.Write("UPnP IsActivRecordStreaming ex");
                Log.Write(exc);
            }
            return false;
        }

        public bool AreOtherUsersRecordingActive(string besideUserName)
        {
            try
            {
                return _httpServer.AreOtherUsersActive(besideUserName);
            }
            catch (Exception exc)
            {
                Log.Write("UPnP AreOtherUsersRecordingActive ex");
                Log.Write(exc);
            }
            return false;
        }

        public bool IsUserRecordingActive(string userName)
        {
            try
            {
                return _httpServer.IsUserActive(userName);
            }
            catch (Exception exc)
            {
                Log.Write("UPnP IsUserRecordingActive ex");
                Log.Write(exc);
            }
            return false;
        }

        public void CancelUserRecording(string userName)
        {
            try
            {
                // The recording is cancelled before it is removed, and the UPnP entry is removed
                // only if a client key came back.
                _httpServer.CancelUserRecording(userName);
                string dirToRemove = _httpServer.RemoveUserRecording(userName);
                if (!string.IsNullOrEmpty(dirToRemove))
                {
                    _upnpServer.RemoveRecording(dirToRemove);
                }
            }
            catch (Exception exc)
            {
                Log.Write("UPnP CancelUserRecording ex");
                Log.Write(exc);
            }
        }

        /// <summary>
        /// Only the HTTP server is told. No UPnP content entries are removed here, unlike in
        /// CancelUserRecording.
        /// </summary>
        public void CancelAllRecordings()
        {
            try
            {
                _httpServer.CancelAllRecordings();
            }
            catch (Exception exc)
            {
                Log.Write("UPnP CancelAllRecordings ex");
                Log.Write(exc);
            }
        }

        /// <summary>
        /// Stops the HTTP server before the UPnP device. If the first Stop throws, the UPnP device
        /// is not stopped. The renderer control point is not stopped in this method.
        /// </summary>
        public void StopSever()
        {
            try
            {
                _httpServer.Stop();
                _upnpServer.Stop();
            }
            catch (Exception exc)
            {
                Log.Write("UPnP StopSever ex");
                Log.Write(exc);
            }
        }

        public static IPAddress GetDefaultLocalIP()
        {
            try
            {
                // Compared as text against only the first gateway address of each adapter.
                IPAddress nullAddress = IPAddress.Loopback;
                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    Log.Write(adapter.ToString());
                    if (adapter.OperationalStatus == OperationalStatus.Up)
                        if (adapter.GetIPProperties().GatewayAddresses.Count > 0)
                            if (adapter.GetIPProperties().GatewayAddresses[0].Address.ToString() != nullAddress.ToString())
                            {
                                Log.Write(" => running");
                                if ((adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211) ||
                                    (adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet))
                                {
                                    Log.Write(" => LAN or WLAN");
                                    if (!(adapter.Description.ToLower().Contains("virtualbox") || adapter.Description.ToLower().Contains("vmware")))
                                        foreach (UnicastIPAddressInformation unicastIPAddressInformation in adapter.GetIPProperties().UnicastAddresses)
                                        {
                                            if (unicastIPAddressInformation.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                                            {
                                                Log.Write(" => InterNetwork");
                                                return unicastIPAddressInformation.Address;
                                            }
                                        }
                                }
                            }
                }
            }
            catch (Exception exc)
            {
                Log.Write("UPnP GetDefaultLocalIP ex");
                Log.Write(exc);
            }
            return null;
        }

        public IPAddress LocalIPAddress
        {
            get
            {
                if (_localIPAddress == null)
                {
                    _localIPAddress = GetDefaultLocalIP();
                    if (_localIPAddress != null)
                    {
                        Log.Write(Log.Level.info,"LocalIPAddress {0}", _localIPAddress.ToString());
                    }
                    else
                    {
                        Log.Write(Log.Level.warn,"LocalIPAddress is null => set to 127.0.0.1");
                        _localIPAddress = new IPAddress(new byte[] { 127, 0, 0, 1 });
                    }
                }
                return _localIPAddress;
            }
        }

        public bool ScanForNetworkDevices()
        {
            try
            {
                // The flag keeps a second call from clearing _foundIPs while ping threads are
                // still filling it. It is reset at the end of the scan, also when an exception is
                // caught below.
                if (_ipThreadStillRunning)
                {
                    return false;
                }
                _ipThreadStillRunning = true;

                _foundIPs.Clear();

                List<Thread> ipThread = new List<Thread>();
                // Integer division gives 254 / 10 = 25, and one more thread covers the remainder,
                // which makes 26 threads for 10 addresses each.
                int numberOfThreads = (254 / _ipScanInThread) + 1;
                for (int i = 0; i < numberOfThreads; i++)
                {
                    Thread thread = new Thread(new ParameterizedThreadStart(SingleThreadPing));
                    thread.Start(i);
                    ipThread.Add(thread);
                }
                // Polls without sleeping until every ping thread has ended. threadAlive becomes
                // true only in a pass where none of the threads is still alive.
                bool threadAlive = true;
                do
                {
                    threadAlive = true;
                    foreach (Thread thread in ipThread)
                    {
                        if (thread.IsAlive)
                            threadAlive = false;
                    }
                } while (!threadAlive);

                // The merged result is built separately and replaces _foundIPs only at the end.
                // Until then, readers see the raw ping entries named "unkown".
                Dictionary<IPAddress, string[]> foundIPsTmp = new Dictionary<IPAddress, string[]>();

                // add Upnp information where available
                // check the others
                foreach (IPAddress addr in _foundIPs.Keys)
                {
                    // A pinged address that matches a UPnP device's first root host address takes
                    // that device's friendly name. When several devices share the address, only
                    // the first one's name is kept.
                    bool upnpKnownDevice = false;
                    if (_upnpRender != null)
                    {
                        lock (UPnPRenderService2.LockAllDevices)
                        {
                            // unfortunatly the upnp data does not provide a mac address we must read it later again
                            // so we should make Ips unique
                            foreach (ManagedUPnP.Device upnpDev in _upnpRender.AllDevices)
                            {
                                if (upnpDev.RootHostAddresses[0] != null)
                                {
                                    if (addr.Equals(upnpDev.RootHostAddresses[0]))
                                    {
                                        // there is no mac address given from UPnP
                                        if (!foundIPsTmp.ContainsKey(addr))
                                        {
                                            string[] value = new string[2];
                                            value[0] = upnpDev.FriendlyName;
                                            value[1] = RequestMACAddress(addr);
                                            foundIPsTmp.Add(addr, value);
                                        }
                                        upnpKnownDevice = true;
                                    }
                                }
                            }
                        }
                    }
                    // Only an address no UPnP device claimed gets a reverse DNS lookup. If the
                    // lookup throws, the name is "??". Either way the MAC is looked up again.
                    try
                    {
                        // if no upnp data use the serial dns name
                        if (!upnpKnownDevice)
                        {
                            string[] value = new string[2];
                            value[0] = Dns.GetHostEntry(addr).HostName;
                            value[1] = RequestMACAddress(addr);
                            foundIPsTmp.Add(addr, value);
                        }
                    }
                    catch (Exception)
                    {
                        // no name is found
                        string[] value = new string[2];
                        value[0] = "??";
                        value[1] = RequestMACAddress(addr);
                        foundIPsTmp.Add(addr, value);
                    }
                }

                // add all UPnP devices that are not pingable and show them with the name
                if (_upnpRender != null)
                {
                    lock (UPnPRenderService2.LockAllDevices)
                    {
                        foreach (ManagedUPnP.Device upnpDev in _upnpRender.AllDevices)
                        {
                            IPAddress useAddr = upnpDev.RootHostAddresses[0];
                            if (useAddr != null)
                            {
                                // correct normalisiert loopback address
                                if (useAddr.ToString() == "127.0.0.1")
                                {
                                    useAddr = LocalIPAddress;
                                }
                                string mac = RequestMACAddress(useAddr);
                                // there is no MAC address given in the UPnP device => we need to request it by IP
                                if (!foundIPsTmp.ContainsKey(upnpDev.RootHostAddresses[0]))
                                {
                                    string[] value = new string[2];
                                    value[0] = upnpDev.FriendlyName;
                                    value[1] = mac;

                                    foundIPsTmp.Add(upnpDev.RootHostAddresses[0], value);
                                    Console.WriteLine("IP UPnP only: {0} name: {1}", upnpDev.RootHostAddresses[0].ToString(), value[0]);
                                }
                            }
                        }
                    }
                }

                // The flag is cleared only after the new dictionary is in place, so a scan that
                // starts next clears the instance the caller sees now.
                _foundIPs = foundIPsTmp;
                _ipThreadStillRunning = false;
                return true;
            }
            catch (Exception exc)
            {
                Log.Write("UPnP ScanForNetworkDevices ex");
                Log.Write(exc);
                _ipThreadStillRunning = false;
            }
            return false;
        }

        void SingleThreadPing(object block)
        {
            try
            {
                int blockNumber = (int)block;
                int startIp = Math.Max(blockNumber * _ipScanInThread, 1);
                int stopIp = Math.Min(((blockNumber + 1) * _ipScanInThread), 255);
                Ping ping = new Ping();
                byte[] addr = LocalIPAddress.GetAddressBytes();
                for (int ipNumber = startIp; ipNumber < stopIp; ipNumber++)
                {
                    try
                    {
                        addr[3] = (byte)ipNumber;
                        IPAddress currentAddr = new IPAddress(addr);
                        PingReply reply = ping.Send(currentAddr, 100);
                        if (reply.Status == IPStatus.Success)
                        {
                            // duplicate test is not nessary becaus the dicationary ensures, no duplicates exist
                            string mac = RequestMACAddress(currentAddr);

                            string[] value = new string[2];
                            value[0] = "unkown";
                            value[1] = mac;

                            // Locks the same dictionary object the other threads add to. Within
                            // one scan each address is pinged by exactly one thread, so Add never
                            // sees a duplicate key.
                            lock (_foundIPs)
                            {
                                _foundIPs.Add(currentAddr, value);
                            }
                        }
                    }
                    catch (Exception)
                    { }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// The == test compares object references, so it matches only the IPAddress.Loopback
        /// instance itself and not another IPAddress holding 127.0.0.1.
        /// </summary>
        public static string RequestMACAddress(IPAddress addr)
        {
            if(IPAddress.Loopback == addr)
            {
                addr = GetDefaultLocalIP();
            }
            byte[] macAddr = new byte[6];
            int macAddrLen = macAddr.Length;
            try
            {
                // For IPv4, the Address property gives the bytes in network order, which is the
                // form SendARP expects. An IPv6 or null address throws here and results in
                // String.Empty.
                SendARP((int)addr.Address, 0, macAddr, ref macAddrLen);
                // Produces uppercase hex pairs joined by hyphens, for example 00-1A-2B-3C-4D-5E.
                // Callers compare MACs with Equals against this exact text, so the case and
                // separators must match.
                return BitConverter.ToString(macAddr, 0, macAddrLen);
            }
            catch (Exception)
            {
                return String.Empty;
            }
        }
    }
}
