/*
 * Serves a UPnP ConnectionManager service. The nested backing class builds a UPnPService with ten
 * state variables and three actions whose names match its own public methods. Each action forwards
 * to the matching External_ delegate on the outer object, and throws a UPnPCustomException with
 * code 800 while that delegate is null. The Evented_ properties read and write three of the
 * service's state variables through the backing object. GetUPnPService hands the built service
 * out, for example for adding to a device.
 */
using System;
using OpenSource.UPnP;

namespace OpenSource.DeviceBuilder
{
	public class DvConnectionManagerService : IUPnPService
	{
		/// <summary>
		/// Created in the constructor; every state variable access and the built service go through
		/// it.
		/// </summary>
		private _DvConnectionManagerService S;

		public enum Enum_A_ARG_TYPE_Direction
		{
			INPUT = 0,
			OUTPUT = 1,
		}
		/// <summary>
		/// Each member's number indexes the allowed status strings in GetCurrentConnectionInfo, so
		/// the order here must match that list; for example, UNKNOWN = 4 selects "Unknown".
		/// </summary>
		public enum Enum_A_ARG_TYPE_ConnectionStatus
		{
			OK = 0,
			CONTENTFORMATMISMATCH = 1,
			INSUFFICIENTBANDWIDTH = 2,
			UNRELIABLECHANNEL = 3,
			UNKNOWN = 4,
		}

		/// <summary>
		/// The Evented_ prefix marks the three variables created with the evented flag:
		/// SourceProtocolInfo, SinkProtocolInfo and CurrentConnectionIDs.
		/// </summary>
		public string Evented_SourceProtocolInfo
		{
			get
			{
				// The cast holds because the variable is declared with type string in
				// BuildUPnPService.
				return((string)S.GetStateVariable("SourceProtocolInfo"));
			}
			set
			{
				S.SetStateVariable("SourceProtocolInfo",value);
			}
		}
		public string Evented_SinkProtocolInfo
		{
			get
			{
				return((string)S.GetStateVariable("SinkProtocolInfo"));
			}
			set
			{
				S.SetStateVariable("SinkProtocolInfo",value);
			}
		}
		public string Evented_CurrentConnectionIDs
		{
			get
			{
				return((string)S.GetStateVariable("CurrentConnectionIDs"));
			}
			set
			{
				S.SetStateVariable("CurrentConnectionIDs",value);
			}
		}

		// Delegates for External Overrides

		public delegate void Delegate_GetCurrentConnectionIDs(out string ConnectionIDs);
		/// <summary>
		/// The out parameters mirror the action's out arguments, but Direction and Status are enums
		/// here; the backing class turns them into the service's strings.
		/// </summary>
		public delegate void Delegate_GetCurrentConnectionInfo(int ConnectionID,out int RcsID,out int AVTransportID,out string ProtocolInfo,out string PeerConnectionManager,out int PeerConnectionID,out Enum_A_ARG_TYPE_Direction Direction,out Enum_A_ARG_TYPE_ConnectionStatus Status);
		public delegate void Delegate_GetProtocolInfo(out string Source,out string Sink);

		// Delegate Variables for Optional External Overrides
		public Delegate_GetCurrentConnectionIDs External_GetCurrentConnectionIDs = null;
		/// <summary>
		/// Stays null until the owner assigns it, and until then a call of the action answers with
		/// error 800.
		/// </summary>
		public Delegate_GetCurrentConnectionInfo External_GetCurrentConnectionInfo = null;
		public Delegate_GetProtocolInfo External_GetProtocolInfo = null;

		//Proxy Functions for External References
		public static string URN = "urn:schemas-upnp-org:service:ConnectionManager:1";

		// Constructor

		public DvConnectionManagerService()
		{
			// The service is built at once, so the state variables exist before any Evented_
			// property is used.
			S = new _DvConnectionManagerService(this);
		}
		public UPnPService GetUPnPService()
		{
			return(S.GetUPnPService());
		}

		// Backing Class

		private class _DvConnectionManagerService
		{
			private DvConnectionManagerService Outer;
			private UPnPService S;

			internal _DvConnectionManagerService(DvConnectionManagerService n)
			{
				// Outer is kept so the action methods can reach the External_ delegates, which may
				// be assigned after construction.
				Outer = n;
				S = BuildUPnPService();
			}
			public UPnPService GetUPnPService()
			{
				return(S);
			}
			public void SetStateVariable(string VarName, object VarValue)
			{
				S.SetStateVariable(VarName,VarValue);
			}
			public object GetStateVariable(string VarName)
			{
				return(S.GetStateVariable(VarName));
			}

			// Build UPnPService object

			protected UPnPService BuildUPnPService()
			{
				// The array size must equal the number of variables filled below, because the loop
				// adds every slot.
				UPnPStateVariable[] SVars = new UPnPStateVariable[10];
				// The last argument is the evented flag; AddAssociation ties the variable to an
				// action's argument.
				SVars[0] = new UPnPModeratedStateVariable("A_ARG_TYPE_ProtocolInfo",typeof(string),false);
				SVars[0].AddAssociation("GetCurrentConnectionInfo","ProtocolInfo");
				SVars[1] = new UPnPModeratedStateVariable("A_ARG_TYPE_ConnectionStatus",typeof(string),false);
				// Same order as Enum_A_ARG_TYPE_ConnectionStatus, which is used as an index into
				// this list.
				SVars[1].AllowedStringValues=new string[]{"OK","ContentFormatMismatch","InsufficientBandwidth","UnreliableChannel","Unknown"};
				SVars[1].AddAssociation("GetCurrentConnectionInfo","Status");
				SVars[2] = new UPnPModeratedStateVariable("A_ARG_TYPE_AVTransportID",typeof(int),false);
				SVars[2].AddAssociation("GetCurrentConnectionInfo","AVTransportID");
				SVars[3] = new UPnPModeratedStateVariable("A_ARG_TYPE_RcsID",typeof(int),false);
				SVars[3].AddAssociation("GetCurrentConnectionInfo","RcsID");
				SVars[4] = new UPnPModeratedStateVariable("A_ARG_TYPE_ConnectionID",typeof(int),false);
				SVars[4].AddAssociation("GetCurrentConnectionInfo","ConnectionID");
				// One variable types both the ConnectionID and PeerConnectionID arguments.
				SVars[4].AddAssociation("GetCurrentConnectionInfo","PeerConnectionID");
				SVars[5] = new UPnPModeratedStateVariable("A_ARG_TYPE_ConnectionManager",typeof(string),false);
				SVars[5].AddAssociation("GetCurrentConnectionInfo","PeerConnectionManager");
				SVars[6] = new UPnPModeratedStateVariable("SourceProtocolInfo",typeof(string),true);
				SVars[6].AddAssociation("GetProtocolInfo","Source");
				SVars[7] = new UPnPModeratedStateVariable("SinkProtocolInfo",typeof(string),true);
				SVars[7].AddAssociation("GetProtocolInfo","Sink");
				SVars[8] = new UPnPModeratedStateVariable("A_ARG_TYPE_Direction",typeof(string),false);
				SVars[8].AllowedStringValues=new string[]{"Input","Output"};
				SVars[8].AddAssociation("GetCurrentConnectionInfo","Direction");
				SVars[9] = new UPnPModeratedStateVariable("CurrentConnectionIDs",typeof(string),true);
				SVars[9].AddAssociation("GetCurrentConnectionIDs","ConnectionIDs");

				// The backing object is passed as the last argument; its public methods below
				// carry the action names registered next.
				UPnPService S = new UPnPService(1.0,"urn:upnp-org:serviceId:ConnectionManager",DvConnectionManagerService.URN,true,this);
				for(int i=0;i<SVars.Length;i++)	        //Add State Variables
				{
					S.AddStateVariable(SVars[i]);
				}
				//Add each UPnPMethod
				S.AddMethod("GetCurrentConnectionIDs");
				S.AddMethod("GetCurrentConnectionInfo");
				S.AddMethod("GetProtocolInfo");
				return(S);
			}

			// New Methods for the "S" class

			public void GetCurrentConnectionIDs(out string ConnectionIDs)
			{
				// Checked on each call, so a delegate assigned at any time takes effect on the
				// next request.
				if (Outer.External_GetCurrentConnectionIDs==null)
				{
					throw(new UPnPCustomException(800,"This method has not been completely implemented..."));
				}
				Outer.External_GetCurrentConnectionIDs(out ConnectionIDs);
			}
			public void GetCurrentConnectionInfo(int ConnectionID,out int RcsID,out int AVTransportID,out string ProtocolInfo,out string PeerConnectionManager,out int PeerConnectionID,out string Direction,out string Status)
			{
				if (Outer.External_GetCurrentConnectionInfo==null)
				{
					throw(new UPnPCustomException(800,"This method has not been completely implemented..."));
				}
				// The enum values go out as the strings of the allowed value lists above.
				Enum_A_ARG_TYPE_Direction oDirection;
				Enum_A_ARG_TYPE_ConnectionStatus oStatus;
				Outer.External_GetCurrentConnectionInfo(ConnectionID,out RcsID,out AVTransportID,out ProtocolInfo,out PeerConnectionManager,out PeerConnectionID,out oDirection,out oStatus);
				// Any value other than INPUT, including an undefined number, goes out as "Output".
				Direction = oDirection == Enum_A_ARG_TYPE_Direction.INPUT ? "Input" : "Output";
				// The enum number indexes this list, for example INSUFFICIENTBANDWIDTH (2) gives
				// "InsufficientBandwidth"; a number outside 0 to 4 throws
				// IndexOutOfRangeException.
				Status = new string[]{"OK","ContentFormatMismatch","InsufficientBandwidth","UnreliableChannel","Unknown"}[(int)oStatus];
			}
			public void GetProtocolInfo(out string Source,out string Sink)
			{
				if (Outer.External_GetProtocolInfo==null)
				{
					throw(new UPnPCustomException(800,"This method has not been completely implemented..."));
				}
				Outer.External_GetProtocolInfo(out Source,out Sink);
			}
		}
	}
}
