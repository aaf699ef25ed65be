/*
 * Discovers UPnP services with ManagedUPnP's AutoEventedDiscoveryServices and sends AVTransport
 * and rendering-control actions to a chosen Service. The constructor wires the discovery
 * callbacks, starts a thread that reports an error if discovery is not running after five seconds,
 * and begins an asynchronous scan; ReScan restarts that scan. The play methods add the service to
 * _renderDevicesPlayId on first use, and the transport controls and queries read the instance id
 * from there. Queries return null when not playing and a seventeen-hour TimeSpan when a call
 * throws, and SendControlSeekPosition skips that value.
 */
using System;
using System.Collections.Generic;
using Utils;
using System.Windows.Forms;
using System.Threading;
using ManagedUPnP;
using OpenSource.UPnP;
namespace UPnP_MediaServer.UPnPRender
{
    partial class UPnPRenderService2
    {
        private List<Device> _allDevices = new List<Device>();
        private List<Service> _renderDevices = new List<Service>();
        private List<Service> _controlDevices = new List<Service>();
        /// <summary>
        /// Instance id per service. The play methods add entries with value 0, and nothing here
        /// changes or removes them.
        /// </summary>
        private Dictionary<Service, int> _renderDevicesPlayId = new Dictionary<Service, int>();
        /// <summary>
        /// The discovery engine. Its callbacks below accept every service and use the Service
        /// itself as the created object.
        /// </summary>
        public AutoEventedDiscoveryServices<Service> mdsServices;

        public List<Service> ControlDevices
        {
            get { return _controlDevices; }
        }

        public List<Service> RenderDevices
        {
            get { return _renderDevices; }
        }

        public List<Device> AllDevices
        {
            get { return _allDevices; }
        }


        public static Object LockAllDevices = new Object();

        /// <summary>
        /// Returns the result of ReStartAsync, which begins a new asynchronous discovery pass.
        /// </summary>
        public bool ReScan()
        {
            return mdsServices.ReStartAsync();
        }

        public UPnPRenderService2()
        {
            mdsServices = new AutoEventedDiscoveryServices<Service>(null);
            mdsServices.ResolveNetworkInterfaces = true;
            mdsServices.CanCreateServiceFor += new AutoEventedDiscoveryServices<Service>.CanCreateServiceForEventHandler(dsServices_CanCreateServiceFor);
            mdsServices.CreateServiceFor += new AutoEventedDiscoveryServices<Service>.CreateServiceForEventHandler(dsServices_CreateServiceFor);
            mdsServices.StatusNotifyAction += new AutoEventedDiscoveryServices<Service>.StatusNotifyActionEventHandler(dsServices_StatusNotifyAction);
            

            // The check runs on its own thread so the constructor returns at once. It sleeps five
            // seconds before reading AsyncRunning, which lets the ReStartAsync call below begin.
            Thread t = new Thread(WorkThreadMdsServicesRunCheck);
            t.Start();
            

            mdsServices.ReStartAsync();
        }

        /// <summary>
        /// If discovery is not running after the wait, this shows a modal error box on this worker
        /// thread and logs an error. Nothing is retried.
        /// </summary>
        private void WorkThreadMdsServicesRunCheck()
        {
            Thread.Sleep(5000);
            if (mdsServices.AsyncRunning == false)
            {
                MessageBox.Show("UPnP wird für diese Anwendung blockiert. Starten Sie bitte den Rechner neu. Sollte das Problem weiterhin bestehen, prüfen Sie die Einstellungen Ihrer Sicherheitssoftware.",
                "Blockade", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Log.Write(Log.Level.error, "mdsServices - could not be started - no upnp functionality");
            }
        }

        /// <summary>
        /// Stops the service only if it was played before and reports playing, then sets the URI.
        /// Devices whose friendly name starts with the checked prefix get Seek before Play. Other
        /// devices get Play first; for positions above one second they then wait for the playing
        /// state and for a reported position of at least one second before Seek.
        /// </summary>
        public void PlayRecordingOnRenderer(Service renderDevice, string url, string metaData, TimeSpan position)
        {
            Log.Write(Log.Level.info, "PlayRecordingOnRenderer");
            
            try
            {
                Service svc = renderDevice;
                if (svc.Id.StartsWith("urn:upnp-org:serviceId:AVTransport"))
                {
                    Log.Write(Log.Level.info, "PlayRecordingOnRenderer service ok");
                    if (_renderDevicesPlayId.ContainsKey(renderDevice))
                    {
                        // InvokeAction returns only output values, so element 0 of
                        // GetTransportInfo is CurrentTransportState.
                        if (((string)((object[])svc.InvokeAction("GetTransportInfo", new object[] { (uint)_renderDevicesPlayId[renderDevice] }))[0]).ToLower().StartsWith("playing"))
                        {
                            Log.Write(Log.Level.info, "PlayRecordingOnRenderer Stop");
                            svc.InvokeAction("Stop", new object[] { (uint)_renderDevicesPlayId[renderDevice] });
                        }
                    }
                    else
                    {
                        _renderDevicesPlayId.Add(renderDevice, 0);
                    }
                    Thread.Sleep(75);


                    Log.Write(Log.Level.info, "PlayRecordingOnRenderer set URI");
                    svc.InvokeAction("SetAVTransportURI", new object[] { (uint)_renderDevicesPlayId[renderDevice], url, metaData });
                    Thread.Sleep(75);

                    if (svc.Device.FriendlyName.StartsWith("HS UPnP Player "))
                    {
                        if (position.TotalSeconds > 0)
                        {
                            Log.Write(Log.Level.info, "PlayRecordingOnRenderer seek");
                            svc.InvokeAction("Seek", new object[] { (uint)_renderDevicesPlayId[renderDevice], "REL_TIME", position.ToString() });
                            Thread.Sleep(75);
                        }
                        Log.Write(Log.Level.info, "PlayRecordingOnRenderer Play");
                        svc.InvokeAction("Play", new object[] { (uint)_renderDevicesPlayId[renderDevice], "1" });
                    }
                    else
                    {
                        Log.Write(Log.Level.info, "PlayRecordingOnRenderer Play");
                        svc.InvokeAction("Play", new object[] { (uint)_renderDevicesPlayId[renderDevice], "1" });
                        Thread.Sleep(75);

                        // Positions of one second or less, such as 0.8 s, start from the beginning
                        // with no Seek.
                        if (position.TotalSeconds > 1)
                        {
                            // Up to 15 checks 150 ms apart, about 2.25 s in all. If the state
                            // never reads playing, the code carries on anyway.
                            for (int x = 0; x < 15; x++)
                            {
                                Log.Write(Log.Level.info, "PlayRecordingOnRenderer TransportInfo");
                                if (((string)((object[])svc.InvokeAction("GetTransportInfo", new object[] { (uint)_renderDevicesPlayId[renderDevice] }))[0]).ToLower().StartsWith("playing"))
                                {
                                    break;
                                }
                                Thread.Sleep(150);
                            }
                            TimeSpan posx = new TimeSpan(0);
                            int wdog = 0;
                            // Waits for the reported position to reach one second. wdog caps the
                            // wait at 51 GetPlaybackPosition calls with 100 ms pauses. A null
                            // result keeps the last value, and the seventeen-hour failure value
                            // ends the wait at once.
                            do
                            {
                                TimeSpan? ltime = GetPlaybackPosition(renderDevice);
                                if (ltime != null)
                                {
                                    posx = (TimeSpan)ltime;
                                }
                                wdog++;
                                if (wdog > 50) break;
                                Thread.Sleep(100);
                            } while (posx < new TimeSpan(0, 0, 1));
                            // Sent whether or not the wait succeeded; a position of 00:05:00 gives
                            // the target "00:05:00".
                            svc.InvokeAction("Seek", new object[] { (uint)_renderDevicesPlayId[renderDevice], "REL_TIME", position.ToString() });

                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Render ex {0}", e);
            }
        }

        /// <summary>
        /// Queues the next item with SetNextAVTransportURI and then starts it, using the same seek
        /// handling as PlayRecordingOnRenderer. Unlike that method, a known renderer is not stopped
        /// first.
        /// </summary>
        public void PlayNextRecordingOnRenderer(Service renderDevice, string url, string metaData, TimeSpan position)
        {
            Log.Write(Log.Level.info, "PlayNextRecordingOnRenderer");

            try
            {
                Service svc = renderDevice;
                if (svc.Id.StartsWith("urn:upnp-org:serviceId:AVTransport"))
                {
                    Log.Write(Log.Level.info, "PlayNextRecordingOnRenderer service ok");
                    if (!_renderDevicesPlayId.ContainsKey(renderDevice))
                    {
                        _renderDevicesPlayId.Add(renderDevice, 0);
                    }
                    Thread.Sleep(75);

                    // Read once and reused for every call below.
                    uint playId = (uint)_renderDevicesPlayId[renderDevice];

                    Log.Write(Log.Level.info, "PlayNextRecordingOnRenderer set URI");
                    svc.InvokeAction("SetNextAVTransportURI", new object[] { playId, url, metaData });
                    Thread.Sleep(75);

                    bool ownPlayer = svc.Device.FriendlyName.StartsWith("HS UPnP Player ");
                    if (ownPlayer && position.TotalSeconds > 0)
                    {
                        Log.Write(Log.Level.info, "PlayNextRecordingOnRenderer seek");
                        svc.InvokeAction("Seek", new object[] { playId, "REL_TIME", position.ToString() });
                        Thread.Sleep(75);
                    }

                    Log.Write(Log.Level.info, "PlayNextRecordingOnRenderer Play");
                    svc.InvokeAction("Play", new object[] { playId, "1" });
                    // Prefixed devices stop after Play. Others go on with the same wait-and-seek
                    // steps as PlayRecordingOnRenderer.
                    if (ownPlayer)
                    {
                        return;
                    }
                    Thread.Sleep(75);

                    if (position.TotalSeconds > 1)
                    {
                        int tries = 0;
                        while (tries < 15)
                        {
                            Log.Write(Log.Level.info, "PlayNextRecordingOnRenderer TransportInfo");
                            string state = (string)((object[])svc.InvokeAction("GetTransportInfo", new object[] { playId }))[0];
                            if (state.ToLower().StartsWith("playing"))
                            {
                                break;
                            }
                            Thread.Sleep(150);
                            tries++;
                        }

                        TimeSpan posx = new TimeSpan(0);
                        int wdog = 0;
                        // Same bounds as the do-while in PlayRecordingOnRenderer: at most 51
                        // position reads, ending early once the position is one second or more.
                        while (true)
                        {
                            TimeSpan? ltime = GetPlaybackPosition(renderDevice);
                            if (ltime.HasValue)
                            {
                                posx = ltime.Value;
                            }
                            wdog++;
                            if (wdog > 50) break;
                            Thread.Sleep(100);
                            if (posx >= new TimeSpan(0, 0, 1)) break;
                        }
                        svc.InvokeAction("Seek", new object[] { playId, "REL_TIME", position.ToString() });
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Render ex {0}", e);
            }
        }

        public void PlayRecordingOnRendererOrg(Service renderDevice, string url, string metaData, TimeSpan position)
        {
        }

        /// <summary>
        /// Uses instance 0 and channel "Master" rather than the stored id. If element 0 of
        /// GetVolume does not parse, val stays 0 and SetVolume gets 1; a reply of 20 becomes 21.
        /// Exceptions are ignored.
        /// </summary>
        public void SendControlVolumeUp(Service renderDevice)
        {
            int val = 0;
            try
            {
                        object[] parms = renderDevice.InvokeAction("GetVolume", new object[] { 0, "Master" });
                        if ((parms != null) && (parms.Length > 0))
                        {
                            int.TryParse(parms[0].ToString(), out val);
                            renderDevice.InvokeAction("SetVolume", new object[] { 0, "Master", val + 1 });
                        }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// One lower than the current volume, so a volume of 0 is sent as -1. Device errors are
        /// swallowed.
        /// </summary>
        public void SendControlVolumeDown(Service renderDevice)
        {
            int val = 0;
            try
            {
                        object[] parms = renderDevice.InvokeAction("GetVolume", new object[] { 0, "Master" });
                        if ((parms!=null) && (parms.Length > 0))
                        {
                            int.TryParse(parms[0].ToString(), out val);
                            renderDevice.InvokeAction("SetVolume", new object[] { 0, "Master", val - 1 });
                        }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// bool.TryParse accepts only "True" or "False", in any case. Any other reply, such as "1",
        /// leaves val false, so SetMute is sent true.
        /// </summary>
        public void SendControlMute(Service renderDevice)
        {
            bool val;
            try
            {
                        object[] parms = renderDevice.InvokeAction("GetMute", new object[] { 0, "Master" });
                        if ((parms!=null) && (parms.Length > 0))
                        {
                            bool.TryParse(parms[0].ToString(), out val);
                            renderDevice.InvokeAction("SetMute", new object[] { 0, "Master", !val });
                        }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Seeks relative to the current position by the given seconds; a negative value moves
        /// backwards, to the start at most.
        /// </summary>
        public void SendControlSeekPosition(Service renderDevice, int seconds)
        {
            try
            {
                        TimeSpan? ltime = GetPlaybackPosition(renderDevice);
                        if (ltime != null)
                        {
                            TimeSpan pltime = (TimeSpan)ltime;
                            // Skips the seek when GetPlaybackPosition reported a failure with its
                            // seventeen-hour value.
                            if (pltime.TotalMilliseconds != new TimeSpan(17, 00, 00).TotalMilliseconds)
                            {
                                // At 00:10:00, -30 gives 00:09:30. At 00:00:10, -30 gives
                                // -00:00:20, which the next lines clamp to zero.
                                TimeSpan npltime = ((TimeSpan)pltime).Add(new TimeSpan(0, 0, seconds));
                                if (npltime < TimeSpan.Zero)
                                    npltime = TimeSpan.Zero;
                                renderDevice.InvokeAction("Seek", new object[] { (uint)_renderDevicesPlayId[renderDevice], "REL_TIME", npltime.ToString() });
                                
                            }
                        }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// A service never played here has no entry, so the lookup throws KeyNotFoundException and
        /// the catch hides it. Pause and Stop below behave the same way.
        /// </summary>
        public void SendControlPlay(Service renderDevice)
        {
            try
            {
                        renderDevice.InvokeAction("Play", new object[] { (uint)_renderDevicesPlayId[renderDevice], 1 });
            }
            catch (Exception) { }
        }

        public void SendControlPause(Service renderDevice)
        {
            try
            {
                        renderDevice.InvokeAction("Pause", new object[] { (uint)_renderDevicesPlayId[renderDevice] });
            }
            catch (Exception) { }
        }

        public void SendControlStop(Service renderDevice)
        {
            try
            {
                        renderDevice.InvokeAction("Stop", new object[] { (uint)_renderDevicesPlayId[renderDevice] });
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns null when not playing or when the id is not AVTransport, and the parsed position
        /// while playing. When any call or parse throws, including for a service with no stored id,
        /// it returns seventeen hours.
        /// </summary>
        public TimeSpan? GetPlaybackPosition(Service renderDevice)
        {
            try
            {
                Service svc = renderDevice;
                if (svc.Id.StartsWith("urn:upnp-org:serviceId:AVTransport"))
                {
                    object[] parms = svc.InvokeAction("GetTransportInfo", new object[] { (uint)_renderDevicesPlayId[renderDevice] });
                    if (((string)parms[0]).ToLower().StartsWith("playing"))
                    {
                        parms = svc.InvokeAction("GetPositionInfo", new object[] { (uint)0 });
                        string rr = parms[5] as string;
                        // In the AVTransport output order, index 5 is AbsTime, 1 is TrackDuration
                        // and 4 is RelTime. AbsTime is used unless it equals the duration or reads
                        // "00:00:00", in which case RelTime is parsed instead.
                        if (parms[5].Equals(parms[1]) || parms[5].Equals("00:00:00"))
                            rr = parms[4] as string;
                        return TimeSpan.Parse(rr);
                    }
                    return null;
                }
            }
            catch (Exception) 
            {
                return  new TimeSpan(17, 00, 00);
            }
            return null;
        }

        /// <summary>
        /// Uses the same state check as GetPlaybackPosition. While playing, it parses element 1 of
        /// GetMediaInfo, MediaDuration, so "01:30:00" gives 90 minutes. Failures return seventeen
        /// hours.
        /// </summary>
        public TimeSpan? GetPlaybackDuration(Service renderDevice)
        {
            try
            {
                Service svc = renderDevice;
                if (svc.Id.StartsWith("urn:upnp-org:serviceId:AVTransport"))
                {
                    object[] parms = svc.InvokeAction("GetTransportInfo", new object[] { (uint)_renderDevicesPlayId[renderDevice] });
                    if (((string)parms[0]).ToLower().StartsWith("playing"))
                    {
                        parms = svc.InvokeAction("GetMediaInfo", new object[] { (uint)0 });
                        return TimeSpan.Parse(parms[1] as string);
                    }
                    return null;
                }
            }
            catch (Exception) { return new TimeSpan(17, 00, 00); } ;
            return null;
        }


        /// <summary>
        /// Hands the discovered Service back as the created service, so the discovery collection
        /// holds the Service objects themselves.
        /// </summary>
        void dsServices_CreateServiceFor(object sender, AutoEventedDiscoveryServices<Service>.CreateServiceForEventArgs a)
        {
            a.CreatedAutoService = a.Service;
            Log.Write(Log.Level.info, "dsServices_CreateServiceFor {0}", a.Service.Device.FriendlyName);
        }

        /// <summary>
        /// Accepts every service. The play and query methods filter by the AVTransport id later.
        /// </summary>
        void dsServices_CanCreateServiceFor(object sender, AutoEventedDiscoveryServices<Service>.CanCreateServiceForEventArgs a)
        {
            a.CanCreate = true;
        }
    }
}
