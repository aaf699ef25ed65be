/*
 * Publishes a UPnP MediaServer root device that offers each client at most one video item, chosen
 * by the client's MAC address. The constructor wires the ConnectionManager and ContentDirectory
 * action handlers into the device, and Start and Stop switch it on and off. SetRecording and
 * RemoveRecording fill a per-MAC table. On Browse, BuildContentDirResultString maps the device's
 * last remote IP to a MAC, and GetMetaDesc turns that table entry into DIDL-Lite XML. The item's
 * resource and thumbnail point to fixed paths on the address and HTTP port given at construction,
 * and its protocolInfo comes from GetProtocol, which GetSourceProtocolInfo also uses to list all
 * formats.
 */
namespace OpenSource.DeviceBuilder
{
    using System;
    using System.IO;
	using System.Collections.Generic;
    using System.Net;

    using OpenSource.UPnP;
    using Utils;

    using UPnP_MediaServer;

    public class UPnPServerDevice
	{
		/// <summary>
		/// Root device built in the constructor; its LastRemoteIp tells BuildContentDirResultString
		/// which client to answer, and its FriendlyName appears in the no-recording log line.
		/// </summary>
		private UPnPDevice device;
        private int _httpServerPort;
        private IPAddress _localIPAddress;

        /// <summary>
        /// Keyed by MAC string. A key must be in the same form that RequestMACAddress returns for
        /// that client, or GetMetaDesc never finds the entry and the client sees the no-recording
        /// replies.
        /// </summary>
        Dictionary<string, ClientRecordingInfo> _clientRecInfo = new Dictionary<string, ClientRecordingInfo>();
        
        public UPnPServerDevice(int httpServerPort, IPAddress localIPAddress)
        {
            _httpServerPort = httpServerPort;
            _localIPAddress = localIPAddress;
            this.device = UPnPDevice.CreateRootDevice(180, 1, "\\");

            // TrimStart drops leading spaces and dashes, so an empty ProductName leaves just the
            // machine name instead of a name starting with " - ".
            device.FriendlyName = (ProductInfo.ProductName + " - " + Environment.MachineName).TrimStart(' ', '-');
            device.Manufacturer = "Zenvobex-Software";
            device.ManufacturerURL = "http://www.zenvobex-software.com";
            device.ModelName = "Windows Media Connect";
            device.ModelDescription = "Zenvobex-Software TORBENIX-Archiver";
            device.ModelNumber = "B1";
            device.HasPresentation = false;
            device.DeviceURN = "urn:schemas-upnp-org:device:MediaServer:1";
            device.Icon = global::UPnP_MediaServer.Properties.Resources.icn_provider_64;
            device.Icon2 = global::UPnP_MediaServer.Properties.Resources.icn_provider_64;

            DvConnectionManagerService ConnectionManagerService = new DvConnectionManagerService();
            // Each action is routed to a method of this class through the service's External_
            // delegates, set before the service is added to the device.
            ConnectionManagerService.External_GetCurrentConnectionIDs = new DvConnectionManagerService.Delegate_GetCurrentConnectionIDs(ConnectionManagerService_GetCurrentConnectionIDs);
            ConnectionManagerService.External_GetCurrentConnectionInfo = new DvConnectionManagerService.Delegate_GetCurrentConnectionInfo(ConnectionManagerService_GetCurrentConnectionInfo);
            ConnectionManagerService.External_GetProtocolInfo = new DvConnectionManagerService.Delegate_GetProtocolInfo(ConnectionManagerService_GetProtocolInfo);
            device.AddService(ConnectionManagerService);
            
            DvContentDirectoryService ContentDirectoryService = new DvContentDirectoryService();
            ContentDirectoryService.External_Browse = new DvContentDirectoryService.Delegate_Browse(ContentDirectoryService_Browse);
            ContentDirectoryService.External_GetSearchCapabilities = new DvContentDirectoryService.Delegate_GetSearchCapabilities(ContentDirectoryService_GetSearchCapabilities);
            ContentDirectoryService.External_GetSortCapabilities = new DvContentDirectoryService.Delegate_GetSortCapabilities(ContentDirectoryService_GetSortCapabilities);
            ContentDirectoryService.External_GetSystemUpdateID = new DvContentDirectoryService.Delegate_GetSystemUpdateID(ContentDirectoryService_GetSystemUpdateID);
            ContentDirectoryService.External_Search = new DvContentDirectoryService.Delegate_Search(ContentDirectoryService_Search);
            ContentDirectoryService.External_X_BrowseByLetter = new DvContentDirectoryService.Delegate_X_BrowseByLetter(ContentDirectoryService_X_BrowseByLetter);
            device.AddService(ContentDirectoryService);
            
            // These evented values mirror what the action handlers return: the same source list,
            // connection id 0 and system update id 1. A subscriber therefore sees the same values
            // it would get by calling the actions.
            ConnectionManagerService.Evented_SourceProtocolInfo = GetSourceProtocolInfo(); 
            ConnectionManagerService.Evented_SinkProtocolInfo = ""; 
            ConnectionManagerService.Evented_CurrentConnectionIDs = "0"; 
            ContentDirectoryService.Evented_TransferIDs = "Sample String"; 
            ContentDirectoryService.Evented_ContainerUpdateIDs = "Sample String"; 
            ContentDirectoryService.Evented_SystemUpdateID = 1; 
        }

        public void Start()
        {
            device.StartDevice();
        }
        public void Stop()
        {
            device.StopDevice();
        }
		/// <summary>
		/// Reports a single connection, id 0, the same value the constructor publishes as the
		/// evented CurrentConnectionIDs.
		/// </summary>
		public void ConnectionManagerService_GetCurrentConnectionIDs(out String ConnectionIDs)
		{
			// This is a required argument
			ConnectionIDs = "0";
			Console.WriteLine("ConnectionManagerService_GetCurrentConnectionIDs()");
		}
		/// <summary>
		/// Answers the same way for every ConnectionID: -1 for the RcsID, AVTransportID and peer
		/// connection id, empty protocol and peer strings, direction OUTPUT and status OK.
		/// </summary>
		public void ConnectionManagerService_GetCurrentConnectionInfo(Int32 ConnectionID, out Int32 RcsID, out Int32 AVTransportID, out String ProtocolInfo, out String PeerConnectionManager, out Int32 PeerConnectionID, out DvConnectionManagerService.Enum_A_ARG_TYPE_Direction Direction, out DvConnectionManagerService.Enum_A_ARG_TYPE_ConnectionStatus Status)
		{
			// These are required arguments
			RcsID = -1;
			AVTransportID = -1;
			ProtocolInfo = "";
			PeerConnectionManager = "";
			PeerConnectionID = -1;
			Direction = DvConnectionManagerService.Enum_A_ARG_TYPE_Direction.OUTPUT;
			Status = DvConnectionManagerService.Enum_A_ARG_TYPE_ConnectionStatus.OK;
			Console.WriteLine("ConnectionManagerService_GetCurrentConnectionInfo(" + ConnectionID.ToString() + ")");
		}
		/// <summary>
		/// Source is recomputed on each call, so it matches the evented SourceProtocolInfo as long
		/// as UPnP_FileFormat and GetProtocol are unchanged; Sink stays empty because the device
		/// only serves content.
		/// </summary>
		public void ConnectionManagerService_GetProtocolInfo(out String Source, out String Sink)
		{
			// These are required arguments
			Source = GetSourceProtocolInfo();
			Sink = "";
			Console.WriteLine("ConnectionManagerService_GetProtocolInfo()");
		}
		/// <summary>
		/// The protocolInfo of every file format the server streams, comma separated.
		/// </summary>
		public string GetSourceProtocolInfo()
		{
			List<string> protocols = new List<string>();
			// Several enum members can map to the same string through GetProtocol's default
			// branch, so duplicates are skipped and the first occurrence keeps its place in the
			// order Enum.GetValues returns.
			foreach (global::UPnP_MediaServer.UPnP_FileFormat format in Enum.GetValues(typeof(global::UPnP_MediaServer.UPnP_FileFormat)))
			{
				string protocol = GetProtocol(format);
				if (!protocols.Contains(protocol)) protocols.Add(protocol);
			}
			// Example: if the enum held only MPG and WMV, the result would be the MPEG_PS string,
			// one comma, then the WMV string.
			return String.Join(",", protocols);
		}


		/// <summary>
		/// The tree holds the root "0" and its one child "1"; any other id gives UPnP error 701.
		/// </summary>
		public void ContentDirectoryService_Browse(String ObjectID, DvContentDirectoryService.Enum_A_ARG_TYPE_BrowseFlag BrowseFlag, String Filter, UInt32 StartingIndex, UInt32 RequestedCount, String SortCriteria, out String Result, out UInt32 NumberReturned, out UInt32 TotalMatches, out UInt32 UpdateID)
		{
			// These are required arguments
            Result = BuildContentDirResultString(ObjectID, BrowseFlag);
            // A null or empty ObjectID passes this check and is treated as the root, as
            // GetMetaDesc does. Result is already built at this point, so the MAC lookup has run
            // before the exception for an unknown id.
            if (!string.IsNullOrEmpty(ObjectID) && (ObjectID != "0") && (ObjectID != "1"))
            {
                throw new UPnPCustomException(701, "No such object");
            }
            // RequestedCount is ignored because the tree never holds more than one child; that
            // child sits at index 0, so from StartingIndex 1 on the list is empty.
            TotalMatches = (uint)(Result.Contains(" parentID=") ? 1 : 0);
            if (StartingIndex >= TotalMatches)
            {
                // Keeps the opening DIDL-Lite tag up to its first '>' and closes it. Paging past
                // the end therefore returns a well-formed empty document with the same namespaces.
                Result = Result.Substring(0, Result.IndexOf('>') + 1) + "</DIDL-Lite>";
            }
            // Example: StartingIndex 0 with one object returns 1 and the full XML; StartingIndex 1
            // returns 0 and the emptied document.
            NumberReturned = (StartingIndex >= TotalMatches) ? 0 : TotalMatches;
			UpdateID = 0;
			Console.WriteLine("ContentDirectoryService_Browse(" + ObjectID.ToString() + BrowseFlag.ToString() + Filter.ToString() + StartingIndex.ToString() + RequestedCount.ToString() + SortCriteria.ToString() + ")");
		}
		/// <summary>
		/// Fixed list of properties advertised as searchable; ContentDirectoryService_Search
		/// reports zero matches whatever criteria are sent.
		/// </summary>
		public void ContentDirectoryService_GetSearchCapabilities(out String SearchCaps)
		{
			// This is a required argument
			SearchCaps = "dc:title,dc:creator,upnp:artist,upnp:genre,upnp:album,dc:date,upnp:originalTrackNumber,upnp:class,@id,@refID,@protocolInfo";
			Console.WriteLine("ContentDirectoryService_GetSearchCapabilities()");
		}
		/// <summary>
		/// Fixed list of sort properties; Browse only logs SortCriteria and doesn't use it to order
		/// anything.
		/// </summary>
		public void ContentDirectoryService_GetSortCapabilities(out String SortCaps)
		{
			// This is a required argument
			SortCaps = "dc:title,dc:creator,upnp:artist,upnp:genre,upnp:album,dc:date,upnp:originalTrackNumber,Philips:shuffle,pv:rating";
			Console.WriteLine("ContentDirectoryService_GetSortCapabilities()");
		}
		public void ContentDirectoryService_GetSystemUpdateID(out UInt32 Id)
		{
			// This is a required argument
            Id = 1;
			Console.WriteLine("ContentDirectoryService_GetSystemUpdateID()");
		}
		public void ContentDirectoryService_Search(String ContainerID, String SearchCriteria, String Filter, UInt32 StartingIndex, UInt32 RequestedCount, String SortCriteria, out String Result, out UInt32 NumberReturned, out UInt32 TotalMatches, out UInt32 UpdateID)
		{
			// These are required arguments
			Result = "Sample String";
			NumberReturned = 0;
			TotalMatches = 0;
			UpdateID = 0;
			Console.WriteLine("ContentDirectoryService_Search(" + ContainerID.ToString() + SearchCriteria.ToString() + Filter.ToString() + StartingIndex.ToString() + RequestedCount.ToString() + SortCriteria.ToString() + ")");
		}
		public void ContentDirectoryService_X_BrowseByLetter(String ObjectID, DvContentDirectoryService.Enum_A_ARG_TYPE_BrowseFlag BrowseFlag, String Filter, String StartingLetter, UInt32 RequestedCount, String SortCriteria, out String Result, out UInt32 NumberReturned, out UInt32 TotalMatches, out UInt32 UpdateID, out UInt32 StartingIndex)
		{
			// These are required arguments
			Result = "Sample String";
			NumberReturned = 0;
			TotalMatches = 0;
			UpdateID = 0;
			StartingIndex = 0;
			Console.WriteLine("ContentDirectoryService_X_BrowseByLetter(" + ObjectID.ToString() + BrowseFlag.ToString() + Filter.ToString() + StartingLetter.ToString() + RequestedCount.ToString() + SortCriteria.ToString() + ")");
		}
        /// <summary>
        /// Inserts or replaces the entry for clientMac with a fresh ClientRecordingInfo. The byte
        /// size is therefore measured from disk at call time, and later growth of the files shows
        /// only after another call. recording must hold at least one path.
        /// </summary>
        public void SetRecording(string clientMac, string name, List<string> recording, global::UPnP_MediaServer.UPnP_FileFormat fileFormat)
        {
            // Add client, when client not in list
            if (!_clientRecInfo.ContainsKey(clientMac))
            {
                // The null placeholder is overwritten below, so the end state is the same whether
                // or not the key was already present.
                _clientRecInfo.Add(clientMac, null);
            }

            ClientRecordingInfo newClient = new ClientRecordingInfo(recording);
            newClient.Name = name;
            newClient.FileFormat = fileFormat;

            _clientRecInfo[clientMac] = newClient;

        }
        /// <summary>
        /// After removal, browses from this MAC get the no-recording replies. A missing key is
        /// ignored.
        /// </summary>
        public void RemoveRecording(string clientMac)
        {
            // Remove client, when client in list
            if (_clientRecInfo.ContainsKey(clientMac))
            {
                _clientRecInfo.Remove(clientMac);
            }
        }
        /// <summary>
        /// Per-client record read by GetMetaDesc: display name, total byte size, file list and
        /// format for the protocolInfo.
        /// </summary>
        class ClientRecordingInfo
        {
            public string Name;
            public long Size=0;
            public List<string> Files = new List<string>();
            public global::UPnP_MediaServer.UPnP_FileFormat FileFormat;

            public ClientRecordingInfo(List<string>files)
            {
                Size = 0;

                // Paths that don't exist are skipped. Example: two existing parts of 100 and 50
                // bytes plus one missing path give Size 150.
                foreach (string fileName in files)
                {
                    if (File.Exists(fileName))
                    {
                        FileInfo fi = new FileInfo(fileName);
                        this.Size += fi.Length;
                    }
                }
                // Default name is the first path's file name without extension. An empty list
                // makes files[0] throw ArgumentOutOfRangeException. SetRecording overwrites this
                // name right after construction.
                this.Name = Path.GetFileNameWithoutExtension(files[0]);
            }
            
        }
        private string BuildContentDirResultString(string id, DvContentDirectoryService.Enum_A_ARG_TYPE_BrowseFlag BrowseFlag)
        {
            string result = string.Empty;
            
            // The answer depends on the remote IP the device reports for the latest request, so
            // the lookup and the reply are tied to that client.
            string clientIp = device.LastRemoteIp;
            // IPAddress.Parse throws FormatException if LastRemoteIp isn't a valid address, and
            // ArgumentNullException if it is null.
            string mac = global::UPnP_MediaServer.UPnP_MediaServer.RequestMACAddress(IPAddress.Parse(clientIp));

            result = this.GetMetaDesc(mac, id, BrowseFlag);

            return result;
        }
        public string GetRecordingUrl()
        {
            // Built from the address and port passed to the constructor plus a fixed path. The URL
            // is the same for every client, so nothing in it names the recording.
            return "http://" + this._localIPAddress.ToString() + ":" + this._httpServerPort + "/virtual_recording.ts";
        }
        public string GetImageUrl()
        {
            return "http://" + this._localIPAddress.ToString() + ":" + this._httpServerPort + "/virtual_image.jpg";
        }
        /// <summary>
        /// Returns a protocolInfo in the four colon-separated fields protocol, network, content
        /// format and additional info. MPG, WMV, MP4, AVI and MKV each get their own string; every
        /// other member falls to the default DLNA MPEG-TS string.
        /// </summary>
        public string GetProtocol(global::UPnP_MediaServer.UPnP_FileFormat fileFormat)
        {
            switch (fileFormat)
            {
                case UPnP_FileFormat.MPG: return "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG_PS_PAL";
                case UPnP_FileFormat.WMV: return "http-get:*:video/wmv:*";
                case UPnP_FileFormat.MP4: return "http-get:*:video/mp4:*";
                case UPnP_FileFormat.AVI: return "http-get:*:video/avi:*";
                case UPnP_FileFormat.MKV: return "http-get:*:video/x-matroska:*";
                default:return "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG_TS_SD_EU_ISO;DLNA.ORG_OP=01;DLNA.ORG_FLAGS=01700000000000000000000000000000";
            }
        }
        public string GetMetaDesc(string clientMac, string id, DvContentDirectoryService.Enum_A_ARG_TYPE_BrowseFlag BrowseFlag)
		{
			string desc = String.Empty;
            string replyItem = String.Empty;

			// Attribute quotes are written as '|' so the templates fit in ordinary string
			// literals; every '|' becomes '"' just before returning.
			string itemTemplate = "<DIDL-Lite xmlns:dc=|http://purl.org/dc/elements/1.1/| xmlns:upnp=|urn:schemas-upnp-org:metadata-1-0/upnp/| xmlns:dlna=|urn:schemas-dlna-org:metadata-1-0/| xmlns:pv=|http://www.pv.com/pvns/| xmlns=|urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/|><item id=|1| parentID=|0| restricted=|1| ><upnp:albumArtURI xmlns:dlna=|urn:schemas-dlna-org:metadata-1-0| dlna:profileID=|JPEG_TN|>{3}</upnp:albumArtURI><dc:title>{1}</dc:title><res size=|{2}| protocolInfo=|{4}| >{0}</res><upnp:class>object.item.videoItem.movie</upnp:class></item></DIDL-Lite>";

            // Build virtual item from local recording
            if (_clientRecInfo.ContainsKey(clientMac))
            {
                // Placeholders: {0} recording URL, {1} title, {2} byte size, {3} preview image
                // URL, {4} protocolInfo. The item id 1 and parent 0 here must match the id checks
                // below. The title is XML-escaped, so a name with '<' or '&' stays well-formed.
                replyItem = String.Format(itemTemplate
                        , new object[]{
                            this.GetRecordingUrl()
                            , System.Security.SecurityElement.Escape(_clientRecInfo[clientMac].Name)
                            , _clientRecInfo[clientMac].Size
                            , this.GetImageUrl()
                            , this.GetProtocol(_clientRecInfo[clientMac].FileFormat)
                        }
                        );
            }
            else Log.Write(Utils.Log.Level.INFO, "UPnP Server: No Recording for device {0} ip {1}", this.device.FriendlyName, this.device.LastRemoteIp);
            
			// The checks run in sequence, and a later match overwrites desc. An id other than
			// empty, "0" or "1" requested with BROWSEMETADATA matches none and leaves desc empty.
			if(BrowseFlag == DvContentDirectoryService.Enum_A_ARG_TYPE_BrowseFlag.BROWSEMETADATA)
			{
				// Inquiry of the tree root
				if (string.IsNullOrEmpty(id) || (id == "0"))
				{
					// The root always claims childCount 1, which holds in both cases: the child is
					// either the recording item or the empty container id 1.
					desc = "<DIDL-Lite xmlns=|urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/| xmlns:dc=|http://purl.org/dc/elements/1.1/| xmlns:upnp=|urn:schemas-upnp-org:metadata-1-0/upnp/|><container id=|0| parentID=|-1| restricted=|1| childCount=|1|><dc:title>root</dc:title><upnp:class>object.container</upnp:class><searchable>0</searchable></container></DIDL-Lite>";
				}
			}
            if (string.IsNullOrEmpty(id) || (id == "0"))
			{
				if (BrowseFlag == DvContentDirectoryService.Enum_A_ARG_TYPE_BrowseFlag.BROWSEDIRECTCHILDREN)
				{
                    if (_clientRecInfo.ContainsKey(clientMac))
                    {
                        desc = replyItem;
                    }
                    else
                    {
                        // Without a recording the root still lists one child, an empty container
                        // id 1 whose title is a fixed message.
                        desc = "<DIDL-Lite xmlns:dc=|http://purl.org/dc/elements/1.1/| xmlns:upnp=|urn:schemas-upnp-org:metadata-1-0/upnp/| xmlns:dlna=|urn:schemas-dlna-org:metadata-1-0/| xmlns:pv=|http://www.pv.com/pvns/| xmlns=|urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/|><container id=|1| parentID=|0| restricted=|1| childCount=|0| ><dc:title>{0}</dc:title><upnp:class>object.container</upnp:class></container></DIDL-Lite>";

                        desc = String.Format(desc, "Kein Titel für dieses Gerät gewählt");
                    }
				}
            }
            // Metadata for id 1 is the recording item itself, or a wrapper with no objects when
            // the client has no recording.
            if ((id == "1") && (BrowseFlag == DvContentDirectoryService.Enum_A_ARG_TYPE_BrowseFlag.BROWSEMETADATA))
            {
                if (_clientRecInfo.ContainsKey(clientMac))
                {
                    desc = replyItem;
                }
                else
                {
                    desc = "<DIDL-Lite xmlns:dc=|http://purl.org/dc/elements/1.1/| xmlns:upnp=|urn:schemas-upnp-org:metadata-1-0/upnp/| xmlns:dlna=|urn:schemas-dlna-org:metadata-1-0/| xmlns:pv=|http://www.pv.com/pvns/| xmlns=|urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/|></DIDL-Lite>";
                }

            }
            // Any non-root id, 1 included, has no children, so direct-children requests get the
            // bare wrapper.
            if ((id != "0") && !string.IsNullOrEmpty(id) && (BrowseFlag == DvContentDirectoryService.Enum_A_ARG_TYPE_BrowseFlag.BROWSEDIRECTCHILDREN))
            {
                desc = "<DIDL-Lite xmlns:dc=|http://purl.org/dc/elements/1.1/| xmlns:upnp=|urn:schemas-upnp-org:metadata-1-0/upnp/| xmlns:dlna=|urn:schemas-dlna-org:metadata-1-0/| xmlns:pv=|http://www.pv.com/pvns/| xmlns=|urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/|></DIDL-Lite>";
            }
			// Escape leaves '|' unchanged, so a '|' in a recording name is also turned into a
			// quote character here.
			desc = desc.Replace('|', '"');
			return desc;
		}

	}
}
