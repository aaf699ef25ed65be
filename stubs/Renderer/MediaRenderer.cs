// Plain stand-in for a UPnP media renderer (a TV, a device, not rebuilt here), built on the
// OpenSource.UPnP stand-in so that 012's renderer control can run against it on 127.0.0.1.
// Its AVTransport keeps the transport URI and metadata, the next URI, the transport state and a
// play position that runs with the clock while playing (it reads no stream). Its RenderingControl
// keeps the Master volume (0-100) and mute. Only InstanceID 0 exists.
using System;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using OpenSource.UPnP;

namespace Renderer
{
    public class MediaRenderer
    {
        private readonly UPnPDevice _device;

        public MediaRenderer(string friendlyName)
        {
            _device = UPnPDevice.CreateRootDevice(1800, 1.0, "\\");
            _device.FriendlyName = friendlyName;
            _device.Manufacturer = "Stand-in";
            _device.ModelName = "Renderer";
            _device.DeviceURN = "urn:schemas-upnp-org:device:MediaRenderer:1";
            AVTransport = new AVTransport();
            RenderingControl = new RenderingControl();
            _device.AddService(AVTransport.Service);
            _device.AddService(RenderingControl.Service);
        }

        public AVTransport AVTransport { get; private set; }
        public RenderingControl RenderingControl { get; private set; }

        /// <summary>The device description URL while the renderer runs.</summary>
        public Uri DescriptionUrl { get { return _device.BaseURL; } }

        public void Start()
        {
            _device.StartDevice();
        }

        public void Stop()
        {
            _device.StopDevice();
        }

        internal static void CheckInstance(uint instanceID)
        {
            if (instanceID != 0)
                throw new UPnPCustomException(718, "Invalid InstanceID");
        }

        internal static UPnPStateVariable Variable(UPnPService service, string name, Type type, object value, params string[] actionArguments)
        {
            // Every variable is created unevented, and neither service has the evented LastChange
            // variable that AVTransport and RenderingControl report changes through, so
            // subscribers hear nothing.
            UPnPStateVariable sv = new UPnPStateVariable(name, type, false);
            for (int i = 0; i + 1 < actionArguments.Length; i += 2)
                sv.AddAssociation(actionArguments[i], actionArguments[i + 1]);
            sv.Value = value;
            service.AddStateVariable(sv);
            return sv;
        }
    }

    public class AVTransport
    {
        private readonly Stopwatch _clock = new Stopwatch();
        private TimeSpan _positionBase = TimeSpan.Zero;

        public AVTransport()
        {
            Service = new UPnPService(1, "urn:upnp-org:serviceId:AVTransport", "urn:schemas-upnp-org:service:AVTransport:1", true, this);
            foreach (string action in new[] { "SetAVTransportURI", "SetNextAVTransportURI", "GetMediaInfo", "GetTransportInfo", "GetPositionInfo", "Play", "Pause", "Stop", "Seek" })
                Service.AddMethod(action);
            MediaRenderer.Variable(Service, "TransportState", typeof(string), "NO_MEDIA_PRESENT", "GetTransportInfo", "CurrentTransportState");
            MediaRenderer.Variable(Service, "AVTransportURI", typeof(string), "", "SetAVTransportURI", "CurrentURI", "GetMediaInfo", "CurrentURI");
            MediaRenderer.Variable(Service, "AVTransportURIMetaData", typeof(string), "", "SetAVTransportURI", "CurrentURIMetaData", "GetMediaInfo", "CurrentURIMetaData");
            MediaRenderer.Variable(Service, "NextAVTransportURI", typeof(string), "", "SetNextAVTransportURI", "NextURI", "GetMediaInfo", "NextURI");
            MediaRenderer.Variable(Service, "NextAVTransportURIMetaData", typeof(string), "", "SetNextAVTransportURI", "NextURIMetaData", "GetMediaInfo", "NextURIMetaData");
            MediaRenderer.Variable(Service, "A_ARG_TYPE_InstanceID", typeof(uint), 0u, Service.Actions.SelectMany(a => new[] { a.Name, "InstanceID" }).ToArray());
            MediaRenderer.Variable(Service, "NumberOfTracks", typeof(uint), 0u, "GetMediaInfo", "NrTracks");
            MediaRenderer.Variable(Service, "CurrentTrack", typeof(uint), 0u, "GetPositionInfo", "Track");
            MediaRenderer.Variable(Service, "RelativeCounterPosition", typeof(int), 0, "GetPositionInfo", "RelCount");
            MediaRenderer.Variable(Service, "AbsoluteCounterPosition", typeof(int), 0, "GetPositionInfo", "AbsCount");
        }

        public UPnPService Service { get; private set; }

        public string TransportState { get { return (string)Service.GetStateVariable("TransportState"); } }
        public string CurrentURI { get { return (string)Service.GetStateVariable("AVTransportURI"); } }
        public string CurrentURIMetaData { get { return (string)Service.GetStateVariable("AVTransportURIMetaData"); } }
        public string NextURI { get { return (string)Service.GetStateVariable("NextAVTransportURI"); } }

        /// <summary>The play position: where it was set, plus the time played since.</summary>
        public TimeSpan Position { get { lock (_clock) return _positionBase + _clock.Elapsed; } }

        /// <summary>The duration the metadata's res element gives, else zero.</summary>
        public TimeSpan Duration
        {
            get
            {
                try
                {
                    XElement res = XDocument.Parse(CurrentURIMetaData).Descendants().FirstOrDefault(e => e.Name.LocalName == "res");
                    XAttribute duration = res == null ? null : res.Attribute("duration");
                    return duration == null ? TimeSpan.Zero : TimeSpan.Parse(duration.Value.Split('.')[0]);
                }
                catch (Exception)
                {
                    return TimeSpan.Zero;
                }
            }
        }

        public void SetAVTransportURI(uint InstanceID, string CurrentURI, string CurrentURIMetaData)
        {
            MediaRenderer.CheckInstance(InstanceID);
            Service.SetStateVariable("AVTransportURI", CurrentURI);
            Service.SetStateVariable("AVTransportURIMetaData", CurrentURIMetaData);
            SetPosition(TimeSpan.Zero, false);
            Service.SetStateVariable("TransportState", "STOPPED");
        }

        /// <summary>The next URI is taken up by the next Play.</summary>
        public void SetNextAVTransportURI(uint InstanceID, string NextURI, string NextURIMetaData)
        {
            MediaRenderer.CheckInstance(InstanceID);
            Service.SetStateVariable("NextAVTransportURI", NextURI);
            Service.SetStateVariable("NextAVTransportURIMetaData", NextURIMetaData);
        }

        public void GetMediaInfo(uint InstanceID, out uint NrTracks, out string MediaDuration, out string CurrentURI, out string CurrentURIMetaData,
            out string NextURI, out string NextURIMetaData, out string PlayMedium, out string RecordMedium, out string WriteStatus)
        {
            MediaRenderer.CheckInstance(InstanceID);
            NrTracks = String.IsNullOrEmpty(this.CurrentURI) ? 0u : 1u;
            MediaDuration = Time(Duration);
            CurrentURI = this.CurrentURI;
            CurrentURIMetaData = this.CurrentURIMetaData;
            NextURI = this.NextURI;
            NextURIMetaData = (string)Service.GetStateVariable("NextAVTransportURIMetaData");
            PlayMedium = "NETWORK";
            RecordMedium = "NOT_IMPLEMENTED";
            WriteStatus = "NOT_IMPLEMENTED";
        }

        public void GetTransportInfo(uint InstanceID, out string CurrentTransportState, out string CurrentTransportStatus, out string CurrentSpeed)
        {
            MediaRenderer.CheckInstance(InstanceID);
            CurrentTransportState = TransportState;
            // Always OK, as no stream is fetched that could fail; a real renderer reports
            // ERROR_OCCURRED when playback fails.
            CurrentTransportStatus = "OK";
            CurrentSpeed = "1";
        }

        public void GetPositionInfo(uint InstanceID, out uint Track, out string TrackDuration, out string TrackMetaData, out string TrackURI,
            out string RelTime, out string AbsTime, out int RelCount, out int AbsCount)
        {
            MediaRenderer.CheckInstance(InstanceID);
            Track = String.IsNullOrEmpty(CurrentURI) ? 0u : 1u;
            TrackDuration = Time(Duration);
            TrackMetaData = CurrentURIMetaData;
            TrackURI = CurrentURI;
            RelTime = AbsTime = Time(Position);
            RelCount = AbsCount = (int)Position.TotalSeconds;
        }

        /// <summary>Plays the queued next URI if there is one, else the current one.</summary>
        public void Play(uint InstanceID, string Speed)
        {
            MediaRenderer.CheckInstance(InstanceID);
            // The queued URI replaces the current one at the next Play, even mid-play, whereas a
            // real renderer moves to it when the current media ends.
            if (!String.IsNullOrEmpty(NextURI))
            {
                SetAVTransportURI(InstanceID, NextURI, (string)Service.GetStateVariable("NextAVTransportURIMetaData"));
                SetNextAVTransportURI(InstanceID, "", "");
            }
            if (TransportState == "NO_MEDIA_PRESENT")
                throw new UPnPCustomException(701, "Transition not available");
            if (Speed != "1")
                throw new UPnPCustomException(717, "Play speed not supported");
            SetPosition(Position, true);
            Service.SetStateVariable("TransportState", "PLAYING");
        }

        public void Pause(uint InstanceID)
        {
            MediaRenderer.CheckInstance(InstanceID);
            if (TransportState != "PLAYING")
                throw new UPnPCustomException(701, "Transition not available");
            SetPosition(Position, false);
            Service.SetStateVariable("TransportState", "PAUSED_PLAYBACK");
        }

        public void Stop(uint InstanceID)
        {
            MediaRenderer.CheckInstance(InstanceID);
            if (TransportState == "NO_MEDIA_PRESENT")
                throw new UPnPCustomException(701, "Transition not available");
            SetPosition(TimeSpan.Zero, false);
            Service.SetStateVariable("TransportState", "STOPPED");
        }

        /// <summary>Seeks to a time (REL_TIME or ABS_TIME, H:MM:SS) of the current media.</summary>
        public void Seek(uint InstanceID, string Unit, string Target)
        {
            MediaRenderer.CheckInstance(InstanceID);
            if (TransportState == "NO_MEDIA_PRESENT")
                throw new UPnPCustomException(701, "Transition not available");
            if (Unit != "REL_TIME" && Unit != "ABS_TIME")
                throw new UPnPCustomException(710, "Seek mode not supported");
            TimeSpan target;
            if (!TimeSpan.TryParse(Target, out target) || target < TimeSpan.Zero)
                throw new UPnPCustomException(711, "Illegal seek target");
            SetPosition(target, TransportState == "PLAYING");
        }

        /// <summary>
        /// The position is never held at Duration: while playing, the clock runs on past the end
        /// and the state stays PLAYING, where a real renderer would stop or go on to the next URI.
        /// </summary>
        private void SetPosition(TimeSpan position, bool running)
        {
            lock (_clock)
            {
                _positionBase = position;
                if (running) _clock.Restart(); else _clock.Reset();
            }
        }

        private static string Time(TimeSpan t)
        {
            return String.Format("{0}:{1:00}:{2:00}", (int)t.TotalHours, t.Minutes, t.Seconds);
        }
    }

    public class RenderingControl
    {
        public RenderingControl()
        {
            Service = new UPnPService(1, "urn:upnp-org:serviceId:RenderingControl", "urn:schemas-upnp-org:service:RenderingControl:1", true, this);
            foreach (string action in new[] { "GetVolume", "SetVolume", "GetMute", "SetMute" })
                Service.AddMethod(action);
            MediaRenderer.Variable(Service, "Volume", typeof(ushort), (ushort)20, "GetVolume", "CurrentVolume", "SetVolume", "DesiredVolume");
            MediaRenderer.Variable(Service, "Mute", typeof(bool), false, "GetMute", "CurrentMute", "SetMute", "DesiredMute");
            MediaRenderer.Variable(Service, "A_ARG_TYPE_InstanceID", typeof(uint), 0u, "GetVolume", "InstanceID", "SetVolume", "InstanceID", "GetMute", "InstanceID", "SetMute", "InstanceID");
            MediaRenderer.Variable(Service, "A_ARG_TYPE_Channel", typeof(string), "Master", "GetVolume", "Channel", "SetVolume", "Channel", "GetMute", "Channel", "SetMute", "Channel")
                .AllowedStringValues = new[] { "Master" };
        }

        public UPnPService Service { get; private set; }

        public ushort Volume { get { return (ushort)Service.GetStateVariable("Volume"); } }
        public bool Mute { get { return (bool)Service.GetStateVariable("Mute"); } }

        public void GetVolume(uint InstanceID, string Channel, out ushort CurrentVolume)
        {
            CheckChannel(InstanceID, Channel);
            CurrentVolume = Volume;
        }

        public void SetVolume(uint InstanceID, string Channel, ushort DesiredVolume)
        {
            CheckChannel(InstanceID, Channel);
            if (DesiredVolume > 100)
                throw new UPnPCustomException(402, "Invalid Args");
            Service.SetStateVariable("Volume", DesiredVolume);
        }

        public void GetMute(uint InstanceID, string Channel, out bool CurrentMute)
        {
            CheckChannel(InstanceID, Channel);
            CurrentMute = Mute;
        }

        public void SetMute(uint InstanceID, string Channel, bool DesiredMute)
        {
            CheckChannel(InstanceID, Channel);
            Service.SetStateVariable("Mute", DesiredMute);
        }

        private static void CheckChannel(uint instanceID, string channel)
        {
            MediaRenderer.CheckInstance(instanceID);
            if (channel != "Master")
                throw new UPnPCustomException(402, "Invalid Args");
        }
    }
}
