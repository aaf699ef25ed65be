/*
 * Drives UPnP media renderers through an OpenSource.UPnP smart control point, whose add and remove
 * callbacks keep two lists: every discovered device, and the subset that has an AVTransport
 * service. PlayRecordingOnRenderer and GetPlaybackPosition each find the AVTransport service on a
 * given device and invoke its actions synchronously, filling each action's ArgumentList by index.
 * The instance id dictionary links the two methods: PlayRecordingOnRenderer adds the entry and
 * GetPlaybackPosition reads it. A position query on a device never played here therefore throws
 * inside the try and returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenSource.UPnP;
using Utils;
namespace UPnP_MediaServer.UPnPRender
{
    class UPnPRenderService
    {
        /// <summary>
        /// Every device reported by the control point. The Contains check in HandleCreate prevents
        /// duplicates.
        /// </summary>
        private List<UPnPDevice> _allDevices = new List<UPnPDevice>();
        /// <summary>
        /// Devices from _allDevices that have at least one service whose id starts with the
        /// AVTransport service id.
        /// </summary>
        private List<UPnPDevice> _renderDevices = new List<UPnPDevice>();
        /// <summary>
        /// The AVTransport instance id of each device; a renderer has instance 0 only, so it stays 0
        /// for every recording.
        /// </summary>
        private Dictionary<UPnPDevice, int> _renderDevicesPlayId = new Dictionary<UPnPDevice, int>();
        private OpenSource.UPnP.UPnPSmartControlPoint scp;

        public List<UPnPDevice> RenderDevices
        {
            get { return _renderDevices; }
        }

        public List<UPnPDevice> AllDevices
        {
            get { return _allDevices; }
        }

        public UPnPRenderService()
        {
            // The handler given to the constructor receives each discovered device. Removals
            // arrive through OnRemovedDevice, which is wired on the next line.
            scp = new UPnPSmartControlPoint(new UPnPSmartControlPoint.DeviceHandler(HandleAddedDevice));
            scp.OnRemovedDevice += new UPnPSmartControlPoint.DeviceHandler(HandleRemovedDevice);

        }

        /// <summary>
        /// Only the first AVTransport service is used, and a device without one gets no calls. The
        /// order is Stop (only for a device seen before), SetAVTransportURI, SetPlayMode NORMAL and
        /// Play. Up to ten GetTransportInfo checks follow, each re-sending Play until the state
        /// reads playing, and then an optional Seek. Any exception is written to the console and
        /// ends the method.
        /// </summary>
        public void PlayRecordingOnRenderer(UPnPDevice renderDevice, string url, string metaData, TimeSpan position)
        {
            try
            {
                foreach (UPnPService d in renderDevice.Services)
                {
                    if (d.ServiceID.StartsWith("urn:upnp-org:serviceId:AVTransport"))
                    {
                        if (_renderDevicesPlayId.ContainsKey(renderDevice))
                        {
                            UPnPAction action = d.GetAction("Stop");
                            // Argument 0 of every AVTransport action is the InstanceID, taken from
                            // the dictionary entry made on the first play.
                            action.ArgumentList[0].DataValue = (uint)_renderDevicesPlayId[renderDevice];
                            d.InvokeSync("Stop", action.ArgumentList);
                        }
                        else
                        {
                            // On a first play no Stop is sent. The entry added here makes later
                            // plays stop the current item first.
                            _renderDevicesPlayId.Add(renderDevice, 0);
                        }
                        System.Threading.Thread.Sleep(75);

                        UPnPAction actionSetTransportUri = d.GetAction("SetAVTransportURI");
                        actionSetTransportUri.ArgumentList[0].DataValue = (uint)_renderDevicesPlayId[renderDevice];
                        actionSetTransportUri.ArgumentList[1].DataValue = url;
                        actionSetTransportUri.ArgumentList[2].DataValue = metaData;

                        d.InvokeSync("SetAVTransportURI", actionSetTransportUri.ArgumentList);
                        System.Threading.Thread.Sleep(75);

                        UPnPAction actionSetPlayMode = d.GetAction("SetPlayMode");
                        actionSetPlayMode.ArgumentList[0].DataValue = (uint)_renderDevicesPlayId[renderDevice];
                        actionSetPlayMode.ArgumentList[1].DataValue = "NORMAL";
                        d.InvokeSync("SetPlayMode", actionSetPlayMode.ArgumentList);
                        System.Threading.Thread.Sleep(250);

                        UPnPAction actionPlay = d.GetAction("Play");
                        actionPlay.ArgumentList[0].DataValue = (uint)_renderDevicesPlayId[renderDevice];
                        actionPlay.ArgumentList[1].DataValue = "1";
                        d.InvokeSync("Play", actionPlay.ArgumentList);
                        System.Threading.Thread.Sleep(75);

                        // ArgumentList[1] after GetTransportInfo is the CurrentTransportState
                        // output. If it never reads playing, the loop ends after ten extra Play
                        // calls and Seek still follows.
                        for (int x = 0; x < 10; x++)
                        {
                            actionPlay = d.GetAction("GetTransportInfo");
                            actionPlay.ArgumentList[0].DataValue = (uint)_renderDevicesPlayId[renderDevice];
                            d.InvokeSync("GetTransportInfo", actionPlay.ArgumentList);
                            if (((string)actionPlay.ArgumentList[1].DataValue).ToLower().StartsWith("playing"))
                            {
                                break;
                            }
                            actionPlay = d.GetAction("Play");
                            actionPlay.ArgumentList[0].DataValue = (uint)_renderDevicesPlayId[renderDevice];
                            actionPlay.ArgumentList[1].DataValue = "1";
                            d.InvokeSync("Play", actionPlay.ArgumentList);
                            System.Threading.Thread.Sleep(150);
                        }

                        // Seek runs only for a positive position. TimeSpan.ToString gives the
                        // REL_TIME target; for example, 90 seconds becomes "00:01:30".
                        if (position.TotalSeconds > 0)
                        {
                            UPnPAction actionSeek = d.GetAction("Seek");
                            actionSeek.ArgumentList[0].DataValue = (uint)_renderDevicesPlayId[renderDevice];
                            actionSeek.ArgumentList[1].DataValue = "REL_TIME";
                            actionSeek.ArgumentList[2].DataValue = position.ToString();
                            d.InvokeSync("Seek", actionSeek.ArgumentList);
                        }
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Render ex {0}", e);
            }
        }

        /// <summary>
        /// Returns null when the state starts with "stop", when the device has no AVTransport
        /// service, or when any call or the parse throws. Otherwise it returns the parsed position.
        /// </summary>
        public TimeSpan? GetPlaybackPosition(UPnPDevice renderDevice)
        {
            try
            {
                foreach (UPnPService d in renderDevice.Services)
                {
                    if (d.ServiceID.StartsWith("urn:upnp-org:serviceId:AVTransport"))
                    {
                        UPnPAction action = d.GetAction("GetTransportInfo");
                        action.ArgumentList[0].DataValue = (uint)_renderDevicesPlayId[renderDevice];
                        d.InvokeSync("GetTransportInfo", action.ArgumentList);
                        if (((string)action.ArgumentList[1].DataValue).ToLower().StartsWith("stop"))
                        {
                            return null;
                        }
                        action = d.GetAction("GetPositionInfo");
                        // This query uses instance 0, while GetTransportInfo above reads the
                        // stored id. Both are 0 for entries made by PlayRecordingOnRenderer.
                        action.ArgumentList[0].DataValue = (uint)0;

                        d.InvokeSync("GetPositionInfo", action.ArgumentList);
                        // Index 5 is RelTime in the full argument list, which starts with
                        // InstanceID. "00:12:05" parses to 12 minutes 5 seconds, and text that
                        // TimeSpan.Parse rejects lands in the catch and gives null.
                        return TimeSpan.Parse((string)action.ArgumentList[5].DataValue);
                    }
                }
            }
            catch (Exception) { };
            return null;
        }

        protected void HandleAddedDevice(UPnPSmartControlPoint sender, UPnPDevice device)
        {
            HandleCreate(device, device.BaseURL);
        }

        /// <summary>
        /// Adds the device to _allDevices once and logs it. Each matching AVTransport service adds
        /// the device to _renderDevices at most once, but the render line is logged once per
        /// matching service.
        /// </summary>
        protected void HandleCreate(UPnPDevice device, Uri URL)
        {
            if (_allDevices.Contains(device) == false)
            {
                _allDevices.Add(device);
                Log.Write(Log.Level.info, "Found UPnP Device: {0} IP: {1}", device.FriendlyName, device.RemoteEndPoint.Address.ToString());
            }
            foreach (UPnPService d in device.Services)
            {
                if (d.ServiceID.StartsWith("urn:upnp-org:serviceId:AVTransport"))
                {
                    if (_renderDevices.Contains(device) == false)
                    {
                        _renderDevices.Add(device);
                    }
                    Log.Write(Log.Level.info, " => has Render service");
                }
            }
        }

        /// <summary>
        /// Removes the device from both lists if present. Its entry in _renderDevicesPlayId is left
        /// in place.
        /// </summary>
        protected void HandleRemovedDevice(UPnPSmartControlPoint sender, UPnPDevice device)
        {
            if (_allDevices.Contains(device))
            {
                _allDevices.Remove(device);
                Log.Write(Log.Level.info, "Remove UPnP Device: {0} IP: {1}", device.FriendlyName, device.RemoteEndPoint.Address.ToString());
            }
            if (_renderDevices.Contains(device))
            {
                _renderDevices.Remove(device);
            }
        }
    }
}
