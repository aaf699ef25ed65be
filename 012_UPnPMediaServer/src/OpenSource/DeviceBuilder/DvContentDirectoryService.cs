/*
 * Builds a UPnP ContentDirectory service and wraps it in a typed .NET surface. A private backing
 * object creates a UPnPService with fifteen moderated state variables and six actions. The public
 * class exposes that service's state through typed properties, per-variable change events and
 * moderation accessors. The backing object passes itself to the UPnPService constructor and
 * declares public methods named after the six registered actions. Those methods convert the
 * BrowseFlag string to an enum, then run either a public External_ delegate, when one is set, or
 * the Sink_ delegate that the outer constructor binds to this class's own handler. Every
 * state-variable accessor looks its variable up by string name on each call, so those names must
 * match the ones used when the service is built.
 */
using System;
using System.Net;
using OpenSource.UPnP;

namespace OpenSource.DeviceBuilder
{
	public class DvContentDirectoryService : IUPnPService
	{
		/// <summary>
		/// Backing object, created first in the constructor. Every member of this class goes
		/// through it, either to its UPnPService or to its Get/SetStateVariable pass-throughs, so
		/// nothing here works before it is assigned.
		/// </summary>
		private _DvContentDirectoryService S;

		// StateVariable OnModified Sinks
		private void OnModifiedSink_SortCapabilities(UPnPStateVariable sender, object NewValue)
		{
			// Forwards the state variable's OnModified to the typed event, with this wrapper as
			// sender. NewValue is dropped, so handlers read the current value back through the
			// matching property. The null check skips raising when no handler is attached. The
			// other fourteen sinks below follow the same pattern, each wired to its variable in
			// the constructor.
			if (OnStateVariableModified_SortCapabilities!=null)
			{
				OnStateVariableModified_SortCapabilities(this);
			}
		}
		private void OnModifiedSink_A_ARG_TYPE_SearchCriteria(UPnPStateVariable sender, object NewValue)
		{
			if (OnStateVariableModified_A_ARG_TYPE_SearchCriteria!=null)
			{
				OnStateVariableModified_A_ARG_TYPE_SearchCriteria(this);
			}
		}
		private void OnModifiedSink_A_ARG_TYPE_BrowseLetter(UPnPStateVariable sender, object NewValue)
		{
			if (OnStateVariableModified_A_ARG_TYPE_BrowseLetter!=null)
			{
				OnStateVariableModified_A_ARG_TYPE_BrowseLetter(this);
			}
		}
		private void OnModifiedSink_A_ARG_TYPE_SortCriteria(UPnPStateVariable sender, object NewValue)
		{
			if (OnStateVariableModified_A_ARG_TYPE_SortCriteria!=null)
			{
				OnStateVariableModified_A_ARG_TYPE_SortCriteria(this);
			}
		}
		private void OnModifiedSink_A_ARG_TYPE_Result(UPnPStateVariable sender, object NewValue)
		{
			if (OnStateVariableModified_A_ARG_TYPE_Result!=null)
			{
				OnStateVariableModified_A_ARG_TYPE_Result(this);
			}
		}
		private void OnModifiedSink_A_ARG_TYPE_Filter(UPnPStateVariable sender, object NewValue)
		{
			if (OnStateVariableModified_A_ARG_TYPE_Filter!=null)
			{
				OnStateVariableModified_A_ARG_TYPE_Filter(this);
			}
		}
		private void OnModifiedSink_A_ARG_TYPE_UpdateID(UPnPStateVariable sender, object NewValue)
		{
			if (OnStateVariableModified_A_ARG_TYPE_UpdateID!=null)
			{
				OnStateVariableModified_A_ARG_TYPE_UpdateID(this);
			}
		}
		private void OnModifiedSink_A_ARG_TYPE_BrowseFlag(UPnPStateVariable sender, object NewValue)
		{
			if (OnStateVariableModified_A_ARG_TYPE_BrowseFlag!=null)
			{
				OnStateVariableModified_A_ARG_TYPE_BrowseFlag(this);
			}
		}
		private void OnModifiedSink_TransferIDs(UPnPStateVariable sender, object NewValue)
		{
			if (OnStateVariableModified_TransferIDs!=null)
			{
				OnStateVariableModified_TransferIDs(this);
			}
		}
		private void OnModifiedSink_SearchCapabilities(UPnPStateVariable sender, object NewValue)
		{
			if (OnStateVariableModified_SearchCapabilities!=null)
			{
				OnStateVariableModified_SearchCapabilities(this);
			}
		}
		private void OnModifiedSink_ContainerUpdateIDs(UPnPStateVariable sender, object NewValue)
		{
			if (OnStateVariableModified_ContainerUpdateIDs!=null)
			{
				OnStateVariableModified_ContainerUpdateIDs(this);
			}
		}
		private void OnModifiedSink_A_ARG_TYPE_ObjectID(UPnPStateVariable sender, object NewValue)
		{
			if (OnStateVariableModified_A_ARG_TYPE_ObjectID!=null)
			{
				OnStateVariableModified_A_ARG_TYPE_ObjectID(this);
			}
		}
		private void OnModifiedSink_SystemUpdateID(UPnPStateVariable sender, object NewValue)
		{
			if (OnStateVariableModified_SystemUpdateID!=null)
			{
				OnStateVariableModified_SystemUpdateID(this);
			}
		}
		private void OnModifiedSink_A_ARG_TYPE_Index(UPnPStateVariable sender, object NewValue)
		{
			if (OnStateVariableModified_A_ARG_TYPE_Index!=null)
			{
				OnStateVariableModified_A_ARG_TYPE_Index(this);
			}
		}
		private void OnModifiedSink_A_ARG_TYPE_Count(UPnPStateVariable sender, object NewValue)
		{
			if (OnStateVariableModified_A_ARG_TYPE_Count!=null)
			{
				OnStateVariableModified_A_ARG_TYPE_Count(this);
			}
		}

		/// <summary>
		/// Service version as a number, read from the live UPnPService on each access rather than
		/// cached.
		/// </summary>
		public double VERSION
		{
			get
			{
				// double.Parse uses the current thread culture and throws FormatException when the
				// Version string is not a number in that culture's format. For example, "1.0"
				// parses as 1 where the decimal separator is a period.
				return(double.Parse(S.GetUPnPService().Version));
			}
		}

		/// <summary>
		/// Typed form of the two strings that A_ARG_TYPE_BrowseFlag allows. BROWSEMETADATA is 0, so
		/// it is the enum's default value and also the fallback used by every string-to-enum
		/// conversion in this class.
		/// </summary>
		public enum Enum_A_ARG_TYPE_BrowseFlag
		{
			BROWSEMETADATA = 0,
			BROWSEDIRECTCHILDREN = 1,
		}
		// Enum Property
		public Enum_A_ARG_TYPE_BrowseFlag A_ARG_TYPE_BrowseFlag
		{
			get
			{
				// Starts at BROWSEMETADATA, so any stored value other than the two exact strings
				// reads back as BROWSEMETADATA. That includes null, an empty string or
				// "browsedirectchildren", because the match is case sensitive.
				Enum_A_ARG_TYPE_BrowseFlag RetVal = Enum_A_ARG_TYPE_BrowseFlag.BROWSEMETADATA;
				// The cast expects a string. A null value casts to null, matches no case and keeps
				// the fallback; a stored object of another type throws InvalidCastException.
				switch ((string)S.GetStateVariable("A_ARG_TYPE_BrowseFlag"))
				{
					case "BrowseMetadata":
						RetVal = Enum_A_ARG_TYPE_BrowseFlag.BROWSEMETADATA;
						break;
					case "BrowseDirectChildren":
						RetVal = Enum_A_ARG_TYPE_BrowseFlag.BROWSEDIRECTCHILDREN;
						break;
				}
				return(RetVal);
			}
			set
			{
				// St stays empty when value is not one of the two declared members, for example
				// (Enum_A_ARG_TYPE_BrowseFlag)5, and that empty string is what gets written.
				string St = "";
				switch (value)
				{
					case Enum_A_ARG_TYPE_BrowseFlag.BROWSEMETADATA:
						St = "BrowseMetadata";
						break;
					case Enum_A_ARG_TYPE_BrowseFlag.BROWSEDIRECTCHILDREN:
						St = "BrowseDirectChildren";
						break;
				}
				// The UPnPService holds the value; this wrapper keeps no copy, so the getter above
				// always re-reads it from the service.
				S.SetStateVariable("A_ARG_TYPE_BrowseFlag",St);
			}
		}
		/// <summary>
		/// Builds a new array on each call, so a caller may change the result without affecting
		/// others. The order here is BrowseDirectChildren first, the reverse of the
		/// AllowedStringValues list set in BuildUPnPService.
		/// </summary>
		public static string[] Values_A_ARG_TYPE_BrowseFlag
		{
			get
			{
				return(new string[]{
									   "BrowseDirectChildren",
									   "BrowseMetadata"});
			}
		}

		/// <summary>
		/// Maps an enum value to its wire string the same way the property setter does.
		/// </summary>
		public static string Enum_A_ARG_TYPE_BrowseFlag_ToString(Enum_A_ARG_TYPE_BrowseFlag en)
		{
			// Returned unchanged when en is outside the two declared members, so such a value maps
			// to the empty string.
			string RetVal = "";
			switch (en)
			{
				case Enum_A_ARG_TYPE_BrowseFlag.BROWSEMETADATA:
					RetVal="BrowseMetadata";
					break;
				case Enum_A_ARG_TYPE_BrowseFlag.BROWSEDIRECTCHILDREN:
					RetVal="BrowseDirectChildren";
					break;
			}
			return(RetVal);
		}
		/// <summary>
		/// One event per state variable, raised only by the matching OnModifiedSink_ method.
		/// Subscribers receive the wrapper, not the new value.
		/// </summary>
		public event OnStateVariableModifiedHandler OnStateVariableModified_SortCapabilities;
		public event OnStateVariableModifiedHandler OnStateVariableModified_A_ARG_TYPE_SearchCriteria;
		public event OnStateVariableModifiedHandler OnStateVariableModified_A_ARG_TYPE_BrowseLetter;
		public event OnStateVariableModifiedHandler OnStateVariableModified_A_ARG_TYPE_SortCriteria;
		public event OnStateVariableModifiedHandler OnStateVariableModified_A_ARG_TYPE_Result;
		public event OnStateVariableModifiedHandler OnStateVariableModified_A_ARG_TYPE_Filter;
		public event OnStateVariableModifiedHandler OnStateVariableModified_A_ARG_TYPE_UpdateID;
		public event OnStateVariableModifiedHandler OnStateVariableModified_A_ARG_TYPE_BrowseFlag;
		public event OnStateVariableModifiedHandler OnStateVariableModified_TransferIDs;
		public event OnStateVariableModifiedHandler OnStateVariableModified_SearchCapabilities;
		public event OnStateVariableModifiedHandler OnStateVariableModified_ContainerUpdateIDs;
		public event OnStateVariableModifiedHandler OnStateVariableModified_A_ARG_TYPE_ObjectID;
		public event OnStateVariableModifiedHandler OnStateVariableModified_SystemUpdateID;
		public event OnStateVariableModifiedHandler OnStateVariableModified_A_ARG_TYPE_Index;
		public event OnStateVariableModifiedHandler OnStateVariableModified_A_ARG_TYPE_Count;
		/// <summary>
		/// Handler signature shared by all fifteen events. Because the sender is the wrapper, one
		/// handler can serve several service instances and tell them apart.
		/// </summary>
		public delegate void OnStateVariableModifiedHandler(DvContentDirectoryService sender);

		//Association Properties
		public string SortCapabilities
		{
			// Each association property below reads and writes its variable by name through the
			// backing object on every access. The string must match a name registered in
			// BuildUPnPService.
			get
			{
				// The cast assumes a string or null, which fits the typeof(string) declaration of
				// this variable in BuildUPnPService.
				return((string)S.GetStateVariable("SortCapabilities"));
			}
			set
			{
				S.SetStateVariable("SortCapabilities",value);
			}
		}
		public string A_ARG_TYPE_SearchCriteria
		{
			get
			{
				return((string)S.GetStateVariable("A_ARG_TYPE_SearchCriteria"));
			}
			set
			{
				S.SetStateVariable("A_ARG_TYPE_SearchCriteria",value);
			}
		}
		public string A_ARG_TYPE_BrowseLetter
		{
			get
			{
				return((string)S.GetStateVariable("A_ARG_TYPE_BrowseLetter"));
			}
			set
			{
				S.SetStateVariable("A_ARG_TYPE_BrowseLetter",value);
			}
		}
		public string A_ARG_TYPE_SortCriteria
		{
			get
			{
				return((string)S.GetStateVariable("A_ARG_TYPE_SortCriteria"));
			}
			set
			{
				S.SetStateVariable("A_ARG_TYPE_SortCriteria",value);
			}
		}
		public string A_ARG_TYPE_Result
		{
			get
			{
				return((string)S.GetStateVariable("A_ARG_TYPE_Result"));
			}
			set
			{
				S.SetStateVariable("A_ARG_TYPE_Result",value);
			}
		}
		public string A_ARG_TYPE_Filter
		{
			get
			{
				return((string)S.GetStateVariable("A_ARG_TYPE_Filter"));
			}
			set
			{
				S.SetStateVariable("A_ARG_TYPE_Filter",value);
			}
		}
		/// <summary>
		/// Declared typeof(uint) in BuildUPnPService, so the getter unboxes to uint. Unboxing
		/// throws NullReferenceException if the variable holds null. It throws InvalidCastException
		/// if the variable holds a boxed value of another type, such as an int.
		/// </summary>
		public uint A_ARG_TYPE_UpdateID
		{
			get
			{
				return((uint)S.GetStateVariable("A_ARG_TYPE_UpdateID"));
			}
			set
			{
				S.SetStateVariable("A_ARG_TYPE_UpdateID",value);
			}
		}
		/// <summary>
		/// The Evented_ prefix appears on exactly the three variables that BuildUPnPService creates
		/// with a third argument of true: TransferIDs, ContainerUpdateIDs and SystemUpdateID. The
		/// underlying state variable name has no prefix.
		/// </summary>
		public string Evented_TransferIDs
		{
			get
			{
				return((string)S.GetStateVariable("TransferIDs"));
			}
			set
			{
				S.SetStateVariable("TransferIDs",value);
			}
		}
		public string SearchCapabilities
		{
			get
			{
				return((string)S.GetStateVariable("SearchCapabilities"));
			}
			set
			{
				S.SetStateVariable("SearchCapabilities",value);
			}
		}
		public string Evented_ContainerUpdateIDs
		{
			get
			{
				return((string)S.GetStateVariable("ContainerUpdateIDs"));
			}
			set
			{
				S.SetStateVariable("ContainerUpdateIDs",value);
			}
		}
		public string A_ARG_TYPE_ObjectID
		{
			get
			{
				return((string)S.GetStateVariable("A_ARG_TYPE_ObjectID"));
			}
			set
			{
				S.SetStateVariable("A_ARG_TYPE_ObjectID",value);
			}
		}
		/// <summary>
		/// Uses the same uint unboxing rule as A_ARG_TYPE_UpdateID. GetSystemUpdateID's Id argument
		/// is associated with this variable.
		/// </summary>
		public uint Evented_SystemUpdateID
		{
			get
			{
				return((uint)S.GetStateVariable("SystemUpdateID"));
			}
			set
			{
				S.SetStateVariable("SystemUpdateID",value);
			}
		}
		/// <summary>
		/// Associated with the StartingIndex argument of Browse, Search and X_BrowseByLetter. In
		/// X_BrowseByLetter that argument is an output rather than an input.
		/// </summary>
		public uint A_ARG_TYPE_Index
		{
			get
			{
				return((uint)S.GetStateVariable("A_ARG_TYPE_Index"));
			}
			set
			{
				S.SetStateVariable("A_ARG_TYPE_Index",value);
			}
		}
		/// <summary>
		/// This one variable backs RequestedCount, NumberReturned and TotalMatches of all three
		/// listing actions: nine associations in all.
		/// </summary>
		public uint A_ARG_TYPE_Count
		{
			get
			{
				return((uint)S.GetStateVariable("A_ARG_TYPE_Count"));
			}
			set
			{
				S.SetStateVariable("A_ARG_TYPE_Count",value);
			}
		}

		// Property to Access Accumulator
		public UPnPModeratedStateVariable.IAccumulator Accumulator_SortCapabilities
		{
			// Each accumulator and moderation accessor fetches the state variable object by name
			// and casts it to UPnPModeratedStateVariable. The cast holds because BuildUPnPService
			// creates all fifteen variables as that type.
			get
			{
				// The accumulator lives on the state variable object itself, not on this wrapper,
				// so two wrappers never share one unless they share the service.
				return ((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("SortCapabilities")).Accumulator;
			}
			set
			{
				((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("SortCapabilities")).Accumulator = value;
			}
		}
		// Property to Access OnModeratedEvent
		public Double ModerationDuration_SortCapabilities
		{
			// ModerationPeriod is stored on the state variable object; this property only exposes
			// it under another name as a Double.
			get
			{
				return ((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("SortCapabilities")).ModerationPeriod;
			}
			set
			{
				((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("SortCapabilities")).ModerationPeriod = value;
			}
		}
		// Property to Access Accumulator
		public UPnPModeratedStateVariable.IAccumulator Accumulator_A_ARG_TYPE_SearchCriteria
		{
			get
			{
				return ((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_SearchCriteria")).Accumulator;
			}
			set
			{
				((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_SearchCriteria")).Accumulator = value;
			}
		}
		// Property to Access OnModeratedEvent
		public Double ModerationDuration_A_ARG_TYPE_SearchCriteria
		{
			get
			{
				return ((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_SearchCriteria")).ModerationPeriod;
			}
			set
			{
				((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_SearchCriteria")).ModerationPeriod = value;
			}
		}
		// Property to Access Accumulator
		public UPnPModeratedStateVariable.IAccumulator Accumulator_A_ARG_TYPE_BrowseLetter
		{
			get
			{
				return ((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_BrowseLetter")).Accumulator;
			}
			set
			{
				((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_BrowseLetter")).Accumulator = value;
			}
		}
		// Property to Access OnModeratedEvent
		public Double ModerationDuration_A_ARG_TYPE_BrowseLetter
		{
			get
			{
				return ((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_BrowseLetter")).ModerationPeriod;
			}
			set
			{
				((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_BrowseLetter")).ModerationPeriod = value;
			}
		}
		// Property to Access Accumulator
		public UPnPModeratedStateVariable.IAccumulator Accumulator_A_ARG_TYPE_SortCriteria
		{
			get
			{
				return ((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_SortCriteria")).Accumulator;
			}
			set
			{
				((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_SortCriteria")).Accumulator = value;
			}
		}
		// Property to Access OnModeratedEvent
		public Double ModerationDuration_A_ARG_TYPE_SortCriteria
		{
			get
			{
				return ((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_SortCriteria")).ModerationPeriod;
			}
			set
			{
				((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_SortCriteria")).ModerationPeriod = value;
			}
		}
		// Property to Access Accumulator
		public UPnPModeratedStateVariable.IAccumulator Accumulator_A_ARG_TYPE_Result
		{
			get
			{
				return ((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_Result")).Accumulator;
			}
			set
			{
				((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_Result")).Accumulator = value;
			}
		}
		// Property to Access OnModeratedEvent
		public Double ModerationDuration_A_ARG_TYPE_Result
		{
			get
			{
				return ((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_Result")).ModerationPeriod;
			}
			set
			{
				((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_Result")).ModerationPeriod = value;
			}
		}
		// Property to Access Accumulator
		public UPnPModeratedStateVariable.IAccumulator Accumulator_A_ARG_TYPE_Filter
		{
			get
			{
				return ((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_Filter")).Accumulator;
			}
			set
			{
				((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_Filter")).Accumulator = value;
			}
		}
		// Property to Access OnModeratedEvent
		public Double ModerationDuration_A_ARG_TYPE_Filter
		{
			get
			{
				return ((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_Filter")).ModerationPeriod;
			}
			set
			{
				((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_Filter")).ModerationPeriod = value;
			}
		}
		// Property to Access Accumulator
		public UPnPModeratedStateVariable.IAccumulator Accumulator_A_ARG_TYPE_UpdateID
		{
			get
			{
				return ((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_UpdateID")).Accumulator;
			}
			set
			{
				((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_UpdateID")).Accumulator = value;
			}
		}
		// Property to Access OnModeratedEvent
		public Double ModerationDuration_A_ARG_TYPE_UpdateID
		{
			get
			{
				return ((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_UpdateID")).ModerationPeriod;
			}
			set
			{
				((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_UpdateID")).ModerationPeriod = value;
			}
		}
		// Property to Access Accumulator
		public UPnPModeratedStateVariable.IAccumulator Accumulator_A_ARG_TYPE_BrowseFlag
		{
			get
			{
				return ((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_BrowseFlag")).Accumulator;
			}
			set
			{
				((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_BrowseFlag")).Accumulator = value;
			}
		}
		// Property to Access OnModeratedEvent
		public Double ModerationDuration_A_ARG_TYPE_BrowseFlag
		{
			get
			{
				return ((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_BrowseFlag")).ModerationPeriod;
			}
			set
			{
				((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_BrowseFlag")).ModerationPeriod = value;
			}
		}
		// Property to Access Accumulator
		public UPnPModeratedStateVariable.IAccumulator Accumulator_TransferIDs
		{
			get
			{
				return ((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("TransferIDs")).Accumulator;
			}
			set
			{
				((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("TransferIDs")).Accumulator = value;
			}
		}
		// Property to Access OnModeratedEvent
		public Double ModerationDuration_TransferIDs
		{
			get
			{
				return ((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("TransferIDs")).ModerationPeriod;
			}
			set
			{
				((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("TransferIDs")).ModerationPeriod = value;
			}
		}
		// Property to Access Accumulator
		public UPnPModeratedStateVariable.IAccumulator Accumulator_SearchCapabilities
		{
			get
			{
				return ((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("SearchCapabilities")).Accumulator;
			}
			set
			{
				((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("SearchCapabilities")).Accumulator = value;
			}
		}
		// Property to Access OnModeratedEvent
		public Double ModerationDuration_SearchCapabilities
		{
			get
			{
				return ((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("SearchCapabilities")).ModerationPeriod;
			}
			set
			{
				((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("SearchCapabilities")).ModerationPeriod = value;
			}
		}
		// Property to Access Accumulator
		public UPnPModeratedStateVariable.IAccumulator Accumulator_ContainerUpdateIDs
		{
			get
			{
				return ((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("ContainerUpdateIDs")).Accumulator;
			}
			set
			{
				((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("ContainerUpdateIDs")).Accumulator = value;
			}
		}
		// Property to Access OnModeratedEvent
		public Double ModerationDuration_ContainerUpdateIDs
		{
			get
			{
				return ((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("ContainerUpdateIDs")).ModerationPeriod;
			}
			set
			{
				((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("ContainerUpdateIDs")).ModerationPeriod = value;
			}
		}
		// Property to Access Accumulator
		public UPnPModeratedStateVariable.IAccumulator Accumulator_A_ARG_TYPE_ObjectID
		{
			get
			{
				return ((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_ObjectID")).Accumulator;
			}
			set
			{
				((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_ObjectID")).Accumulator = value;
			}
		}
		// Property to Access OnModeratedEvent
		public Double ModerationDuration_A_ARG_TYPE_ObjectID
		{
			get
			{
				return ((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_ObjectID")).ModerationPeriod;
			}
			set
			{
				((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_ObjectID")).ModerationPeriod = value;
			}
		}
		// Property to Access Accumulator
		public UPnPModeratedStateVariable.IAccumulator Accumulator_SystemUpdateID
		{
			get
			{
				// SystemUpdateID has its own accumulator and moderation period. Setting them here
				// affects only this variable, not the other two evented ones.
				return ((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("SystemUpdateID")).Accumulator;
			}
			set
			{
				((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("SystemUpdateID")).Accumulator = value;
			}
		}
		// Property to Access OnModeratedEvent
		public Double ModerationDuration_SystemUpdateID
		{
			get
			{
				return ((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("SystemUpdateID")).ModerationPeriod;
			}
			set
			{
				((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("SystemUpdateID")).ModerationPeriod = value;
			}
		}
		// Property to Access Accumulator
		public UPnPModeratedStateVariable.IAccumulator Accumulator_A_ARG_TYPE_Index
		{
			get
			{
				return ((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_Index")).Accumulator;
			}
			set
			{
				((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_Index")).Accumulator = value;
			}
		}
		// Property to Access OnModeratedEvent
		public Double ModerationDuration_A_ARG_TYPE_Index
		{
			get
			{
				return ((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_Index")).ModerationPeriod;
			}
			set
			{
				((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_Index")).ModerationPeriod = value;
			}
		}
		// Property to Access Accumulator
		public UPnPModeratedStateVariable.IAccumulator Accumulator_A_ARG_TYPE_Count
		{
			get
			{
				return ((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_Count")).Accumulator;
			}
			set
			{
				((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_Count")).Accumulator = value;
			}
		}
		// Property to Access OnModeratedEvent
		public Double ModerationDuration_A_ARG_TYPE_Count
		{
			get
			{
				return ((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_Count")).ModerationPeriod;
			}
			set
			{
				((UPnPModeratedStateVariable)S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_Count")).ModerationPeriod = value;
			}
		}

		/// <summary>
		/// Each RemoveStateVariable_ helper unregisters the named variable from the live
		/// UPnPService. The wrapper's typed property, accumulator accessors and event for that name
		/// stay declared, and they still look the variable up by name when used afterwards.
		/// </summary>
		public void RemoveStateVariable_SortCapabilities()
		{
			S.GetUPnPService().RemoveStateVariable(S.GetUPnPService().GetStateVariableObject("SortCapabilities"));
		}
		public void RemoveStateVariable_A_ARG_TYPE_SearchCriteria()
		{
			S.GetUPnPService().RemoveStateVariable(S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_SearchCriteria"));
		}
		public void RemoveStateVariable_A_ARG_TYPE_BrowseLetter()
		{
			S.GetUPnPService().RemoveStateVariable(S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_BrowseLetter"));
		}
		public void RemoveStateVariable_A_ARG_TYPE_SortCriteria()
		{
			S.GetUPnPService().RemoveStateVariable(S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_SortCriteria"));
		}
		public void RemoveStateVariable_A_ARG_TYPE_Result()
		{
			S.GetUPnPService().RemoveStateVariable(S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_Result"));
		}
		public void RemoveStateVariable_A_ARG_TYPE_Filter()
		{
			S.GetUPnPService().RemoveStateVariable(S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_Filter"));
		}
		public void RemoveStateVariable_A_ARG_TYPE_UpdateID()
		{
			S.GetUPnPService().RemoveStateVariable(S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_UpdateID"));
		}
		public void RemoveStateVariable_A_ARG_TYPE_BrowseFlag()
		{
			S.GetUPnPService().RemoveStateVariable(S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_BrowseFlag"));
		}
		public void RemoveStateVariable_TransferIDs()
		{
			S.GetUPnPService().RemoveStateVariable(S.GetUPnPService().GetStateVariableObject("TransferIDs"));
		}
		public void RemoveStateVariable_SearchCapabilities()
		{
			S.GetUPnPService().RemoveStateVariable(S.GetUPnPService().GetStateVariableObject("SearchCapabilities"));
		}
		public void RemoveStateVariable_ContainerUpdateIDs()
		{
			S.GetUPnPService().RemoveStateVariable(S.GetUPnPService().GetStateVariableObject("ContainerUpdateIDs"));
		}
		public void RemoveStateVariable_A_ARG_TYPE_ObjectID()
		{
			S.GetUPnPService().RemoveStateVariable(S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_ObjectID"));
		}
		public void RemoveStateVariable_SystemUpdateID()
		{
			S.GetUPnPService().RemoveStateVariable(S.GetUPnPService().GetStateVariableObject("SystemUpdateID"));
		}
		public void RemoveStateVariable_A_ARG_TYPE_Index()
		{
			S.GetUPnPService().RemoveStateVariable(S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_Index"));
		}
		public void RemoveStateVariable_A_ARG_TYPE_Count()
		{
			S.GetUPnPService().RemoveStateVariable(S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_Count"));
		}

		// Delegates for External Overrides

		public delegate void Delegate_Browse(string ObjectID,Enum_A_ARG_TYPE_BrowseFlag BrowseFlag,string Filter,uint StartingIndex,uint RequestedCount,string SortCriteria,out string Result,out uint NumberReturned,out uint TotalMatches,out uint UpdateID);
		/// <summary>
		/// These delegate types fix the signatures for both the External_ override slots and the
		/// Sink_ fields of the backing class. BrowseFlag arrives already converted to the enum, and
		/// C# requires every implementation to assign each out parameter.
		/// </summary>
		public delegate void Delegate_GetSearchCapabilities(out string SearchCaps);
		public delegate void Delegate_GetSortCapabilities(out string SortCaps);
		public delegate void Delegate_GetSystemUpdateID(out uint Id);
		public delegate void Delegate_Search(string ContainerID,string SearchCriteria,string Filter,uint StartingIndex,uint RequestedCount,string SortCriteria,out string Result,out uint NumberReturned,out uint TotalMatches,out uint UpdateID);
		/// <summary>
		/// Unlike Browse, this takes a StartingLetter where Browse takes StartingIndex, and it
		/// returns the StartingIndex as an extra out parameter after UpdateID.
		/// </summary>
		public delegate void Delegate_X_BrowseByLetter(string ObjectID,Enum_A_ARG_TYPE_BrowseFlag BrowseFlag,string Filter,string StartingLetter,uint RequestedCount,string SortCriteria,out string Result,out uint NumberReturned,out uint TotalMatches,out uint UpdateID,out uint StartingIndex);

		// Delegate Variables for Optional External Overrides
		public Delegate_Browse External_Browse = null;
		/// <summary>
		/// Public override slots, null by default. The backing class checks each slot at the moment
		/// its action runs, so assigning or clearing one affects the next call without rebuilding
		/// the service. When a slot is set, the override replaces the default handler rather than
		/// running alongside it.
		/// </summary>
		public Delegate_GetSearchCapabilities External_GetSearchCapabilities = null;
		public Delegate_GetSortCapabilities External_GetSortCapabilities = null;
		public Delegate_GetSystemUpdateID External_GetSystemUpdateID = null;
		public Delegate_Search External_Search = null;
		public Delegate_X_BrowseByLetter External_X_BrowseByLetter = null;

		/// <summary>
		/// Removes the action from the live UPnPService by name. The matching External_ slot and
		/// default handler remain but are no longer reached through that action.
		/// </summary>
		public void RemoveAction_Browse()
		{
			S.GetUPnPService().RemoveMethod("Browse");
		}
		public void RemoveAction_GetSearchCapabilities()
		{
			S.GetUPnPService().RemoveMethod("GetSearchCapabilities");
		}
		public void RemoveAction_GetSortCapabilities()
		{
			S.GetUPnPService().RemoveMethod("GetSortCapabilities");
		}
		public void RemoveAction_GetSystemUpdateID()
		{
			S.GetUPnPService().RemoveMethod("GetSystemUpdateID");
		}
		public void RemoveAction_Search()
		{
			S.GetUPnPService().RemoveMethod("Search");
		}
		public void RemoveAction_X_BrowseByLetter()
		{
			S.GetUPnPService().RemoveMethod("X_BrowseByLetter");
		}

		//Proxy Functions for External References
		public static string URN = "urn:schemas-upnp-org:service:ContentDirectory:1";

		/// <summary>
		/// Pass-throughs to the UPnPService's caller and receiver endpoints; the wrapper adds no
		/// state of its own.
		/// </summary>
		public IPEndPoint GetCaller()
		{
			return(S.GetUPnPService().GetCaller());
		}
		public IPEndPoint GetReceiver()
		{
			return(S.GetUPnPService().GetReceiver());
		}


		// Constructor

		public DvContentDirectoryService()
		{
			// The backing object must exist first, because it builds the UPnPService whose state
			// variables the following lines subscribe to.
			S = new _DvContentDirectoryService(this);
			// Each subscription fetches the variable by the same string name used in
			// BuildUPnPService, so renaming a variable there means renaming it in these lines too.
			S.GetUPnPService().GetStateVariableObject("SortCapabilities").OnModified += new UPnPStateVariable.ModifiedHandler(OnModifiedSink_SortCapabilities);
			S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_SearchCriteria").OnModified += new UPnPStateVariable.ModifiedHandler(OnModifiedSink_A_ARG_TYPE_SearchCriteria);
			S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_BrowseLetter").OnModified += new UPnPStateVariable.ModifiedHandler(OnModifiedSink_A_ARG_TYPE_BrowseLetter);
			S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_SortCriteria").OnModified += new UPnPStateVariable.ModifiedHandler(OnModifiedSink_A_ARG_TYPE_SortCriteria);
			S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_Result").OnModified += new UPnPStateVariable.ModifiedHandler(OnModifiedSink_A_ARG_TYPE_Result);
			S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_Filter").OnModified += new UPnPStateVariable.ModifiedHandler(OnModifiedSink_A_ARG_TYPE_Filter);
			S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_UpdateID").OnModified += new UPnPStateVariable.ModifiedHandler(OnModifiedSink_A_ARG_TYPE_UpdateID);
			S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_BrowseFlag").OnModified += new UPnPStateVariable.ModifiedHandler(OnModifiedSink_A_ARG_TYPE_BrowseFlag);
			S.GetUPnPService().GetStateVariableObject("TransferIDs").OnModified += new UPnPStateVariable.ModifiedHandler(OnModifiedSink_TransferIDs);
			S.GetUPnPService().GetStateVariableObject("SearchCapabilities").OnModified += new UPnPStateVariable.ModifiedHandler(OnModifiedSink_SearchCapabilities);
			S.GetUPnPService().GetStateVariableObject("ContainerUpdateIDs").OnModified += new UPnPStateVariable.ModifiedHandler(OnModifiedSink_ContainerUpdateIDs);
			S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_ObjectID").OnModified += new UPnPStateVariable.ModifiedHandler(OnModifiedSink_A_ARG_TYPE_ObjectID);
			S.GetUPnPService().GetStateVariableObject("SystemUpdateID").OnModified += new UPnPStateVariable.ModifiedHandler(OnModifiedSink_SystemUpdateID);
			S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_Index").OnModified += new UPnPStateVariable.ModifiedHandler(OnModifiedSink_A_ARG_TYPE_Index);
			S.GetUPnPService().GetStateVariableObject("A_ARG_TYPE_Count").OnModified += new UPnPStateVariable.ModifiedHandler(OnModifiedSink_A_ARG_TYPE_Count);
			// Binds each Sink_ slot to this class's own handler of the same name. Until these six
			// lines run the Sink_ fields are null; afterwards, an action with no External_
			// override lands on the handlers below.
			S.Sink_Browse = new Delegate_Browse(Browse);
			S.Sink_GetSearchCapabilities = new Delegate_GetSearchCapabilities(GetSearchCapabilities);
			S.Sink_GetSortCapabilities = new Delegate_GetSortCapabilities(GetSortCapabilities);
			S.Sink_GetSystemUpdateID = new Delegate_GetSystemUpdateID(GetSystemUpdateID);
			S.Sink_Search = new Delegate_Search(Search);
			S.Sink_X_BrowseByLetter = new Delegate_X_BrowseByLetter(X_BrowseByLetter);
		}
		/// <summary>
		/// Runs the parameterless constructor first, so the service and its event wiring exist
		/// before the service ID is replaced.
		/// </summary>
		public DvContentDirectoryService(string ID) : this()
		{
			// Replaces the service ID that BuildUPnPService passed to the UPnPService constructor.
			S.GetUPnPService().ServiceID = ID;
		}
		/// <summary>
		/// Hands out the same UPnPService object that every accessor here reads, so changes made
		/// through it are seen by the wrapper as well.
		/// </summary>
		public UPnPService GetUPnPService()
		{
			return(S.GetUPnPService());
		}

		// Default Action Handlers

		public void Browse(string ObjectID,Enum_A_ARG_TYPE_BrowseFlag BrowseFlag,string Filter,uint StartingIndex,uint RequestedCount,string SortCriteria,out string Result,out uint NumberReturned,out uint TotalMatches,out uint UpdateID)
		{
			throw(new UPnPCustomException(800,"This method has not been completely implemented..."));
		}
		public void GetSearchCapabilities(out string SearchCaps)
		{
			throw(new UPnPCustomException(800,"This method has not been completely implemented..."));
		}
		public void GetSortCapabilities(out string SortCaps)
		{
			throw(new UPnPCustomException(800,"This method has not been completely implemented..."));
		}
		public void GetSystemUpdateID(out uint Id)
		{
			throw(new UPnPCustomException(800,"This method has not been completely implemented..."));
		}
		public void Search(string ContainerID,string SearchCriteria,string Filter,uint StartingIndex,uint RequestedCount,string SortCriteria,out string Result,out uint NumberReturned,out uint TotalMatches,out uint UpdateID)
		{
			throw(new UPnPCustomException(800,"This method has not been completely implemented..."));
		}
		public void X_BrowseByLetter(string ObjectID,Enum_A_ARG_TYPE_BrowseFlag BrowseFlag,string Filter,string StartingLetter,uint RequestedCount,string SortCriteria,out string Result,out uint NumberReturned,out uint TotalMatches,out uint UpdateID,out uint StartingIndex)
		{
			throw(new UPnPCustomException(800,"This method has not been completely implemented..."));
		}

		// Backing Class

		private class _DvContentDirectoryService
		{
			/// <summary>
			/// Back-reference used only to read the outer External_ override slots at call time.
			/// </summary>
			private DvContentDirectoryService Outer;
			/// <summary>
			/// The service built in this object's constructor. It is separate from the outer
			/// class's S field, which holds this backing object.
			/// </summary>
			private UPnPService S;

			// External Delegates
			public Delegate_Browse Sink_Browse = null;
			/// <summary>
			/// Default action targets, set by the outer constructor right after this object is
			/// built; they are still null while BuildUPnPService runs.
			/// </summary>
			public Delegate_GetSearchCapabilities Sink_GetSearchCapabilities = null;
			public Delegate_GetSortCapabilities Sink_GetSortCapabilities = null;
			public Delegate_GetSystemUpdateID Sink_GetSystemUpdateID = null;
			public Delegate_Search Sink_Search = null;
			public Delegate_X_BrowseByLetter Sink_X_BrowseByLetter = null;

			internal _DvContentDirectoryService(DvContentDirectoryService n)
			{
				Outer = n;
				// BuildUPnPService runs inside this constructor, before the outer constructor
				// assigns the Sink_ fields or subscribes to OnModified.
				S = BuildUPnPService();
			}
			public UPnPService GetUPnPService()
			{
				return(S);
			}
			/// <summary>
			/// Value pass-throughs used by the outer typed properties; the outer accumulator and
			/// removal helpers go to the UPnPService object instead.
			/// </summary>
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
				// The fixed length 15 matches the fifteen assignments below. Adding a variable
				// means growing the array too, because the registration loop runs over
				// SVars.Length.
				UPnPStateVariable[] SVars = new UPnPStateVariable[15];
				// Each variable gets a name, a value type and a flag. AddAssociation then links it
				// to an action argument by action name and argument name. The argument names used
				// match the parameter names of the backing methods further down, for example
				// Browse's SortCriteria.
				SVars[0] = new UPnPModeratedStateVariable("SortCapabilities",typeof(string),false);
				SVars[0].AddAssociation("GetSortCapabilities","SortCaps");
				SVars[1] = new UPnPModeratedStateVariable("A_ARG_TYPE_SearchCriteria",typeof(string),false);
				SVars[1].AddAssociation("Search","SearchCriteria");
				SVars[2] = new UPnPModeratedStateVariable("A_ARG_TYPE_BrowseLetter",typeof(string),false);
				SVars[2].AddAssociation("X_BrowseByLetter","StartingLetter");
				SVars[3] = new UPnPModeratedStateVariable("A_ARG_TYPE_SortCriteria",typeof(string),false);
				SVars[3].AddAssociation("Browse","SortCriteria");
				SVars[3].AddAssociation("Search","SortCriteria");
				SVars[3].AddAssociation("X_BrowseByLetter","SortCriteria");
				SVars[4] = new UPnPModeratedStateVariable("A_ARG_TYPE_Result",typeof(string),false);
				SVars[4].AddAssociation("Browse","Result");
				SVars[4].AddAssociation("Search","Result");
				SVars[4].AddAssociation("X_BrowseByLetter","Result");
				SVars[5] = new UPnPModeratedStateVariable("A_ARG_TYPE_Filter",typeof(string),false);
				SVars[5].AddAssociation("Browse","Filter");
				SVars[5].AddAssociation("Search","Filter");
				SVars[5].AddAssociation("X_BrowseByLetter","Filter");
				// typeof(uint) here is why the outer properties for this variable, and for
				// SystemUpdateID, Index and Count, unbox to uint.
				SVars[6] = new UPnPModeratedStateVariable("A_ARG_TYPE_UpdateID",typeof(uint),false);
				SVars[6].AddAssociation("Browse","UpdateID");
				SVars[6].AddAssociation("Search","UpdateID");
				SVars[6].AddAssociation("X_BrowseByLetter","UpdateID");
				SVars[7] = new UPnPModeratedStateVariable("A_ARG_TYPE_BrowseFlag",typeof(string),false);
				// Lists the same two strings the enum conversions handle, in the order
				// BrowseMetadata, BrowseDirectChildren.
				SVars[7].AllowedStringValues=new string[]{"BrowseMetadata","BrowseDirectChildren"};
				SVars[7].AddAssociation("Browse","BrowseFlag");
				SVars[7].AddAssociation("X_BrowseByLetter","BrowseFlag");
				// TransferIDs and ContainerUpdateIDs get no association, so no action argument
				// uses them.
				SVars[8] = new UPnPModeratedStateVariable("TransferIDs",typeof(string),true);
				SVars[9] = new UPnPModeratedStateVariable("SearchCapabilities",typeof(string),false);
				SVars[9].AddAssociation("GetSearchCapabilities","SearchCaps");
				SVars[10] = new UPnPModeratedStateVariable("ContainerUpdateIDs",typeof(string),true);
				SVars[11] = new UPnPModeratedStateVariable("A_ARG_TYPE_ObjectID",typeof(string),false);
				SVars[11].AddAssociation("Browse","ObjectID");
				// Search's ContainerID shares this variable with the ObjectID arguments of Browse
				// and X_BrowseByLetter.
				SVars[11].AddAssociation("Search","ContainerID");
				SVars[11].AddAssociation("X_BrowseByLetter","ObjectID");
				// The only variable built with true that also has an association, linked to
				// GetSystemUpdateID's Id.
				SVars[12] = new UPnPModeratedStateVariable("SystemUpdateID",typeof(uint),true);
				SVars[12].AddAssociation("GetSystemUpdateID","Id");
				SVars[13] = new UPnPModeratedStateVariable("A_ARG_TYPE_Index",typeof(uint),false);
				SVars[13].AddAssociation("Browse","StartingIndex");
				SVars[13].AddAssociation("Search","StartingIndex");
				SVars[13].AddAssociation("X_BrowseByLetter","StartingIndex");
				// Three associations per listing action give nine for this one variable, covering
				// both the requested count and the two returned counts.
				SVars[14] = new UPnPModeratedStateVariable("A_ARG_TYPE_Count",typeof(uint),false);
				SVars[14].AddAssociation("Browse","RequestedCount");
				SVars[14].AddAssociation("Browse","NumberReturned");
				SVars[14].AddAssociation("Browse","TotalMatches");
				SVars[14].AddAssociation("Search","RequestedCount");
				SVars[14].AddAssociation("Search","NumberReturned");
				SVars[14].AddAssociation("Search","TotalMatches");
				SVars[14].AddAssociation("X_BrowseByLetter","RequestedCount");
				SVars[14].AddAssociation("X_BrowseByLetter","NumberReturned");
				SVars[14].AddAssociation("X_BrowseByLetter","TotalMatches");


				// The service gets version 1.0, the fixed service ID and the current value of the
				// static URN field. Because URN is read here, assigning
				// DvContentDirectoryService.URN before construction changes the service type of
				// instances built afterwards. Passing this hands the service the backing object
				// whose public methods carry the action names added below.
				UPnPService S = new UPnPService(1.0,"urn:upnp-org:serviceId:ContentDirectory",DvContentDirectoryService.URN,true,this);
				// Registers all fifteen variables, in array order, before any action is added.
				for(int i=0;i<SVars.Length;i++)	        //Add State Variables
				{
					S.AddStateVariable(SVars[i]);
				}
				//Add each UPnPMethod
				S.AddMethod("Browse");
				// Each AddMethod names one of the six public methods of this backing class. The
				// outer RemoveAction_ helpers remove them again by the same names.
				S.AddMethod("GetSearchCapabilities");
				S.AddMethod("GetSortCapabilities");
				S.AddMethod("GetSystemUpdateID");
				S.AddMethod("Search");
				S.AddMethod("X_BrowseByLetter");
				return(S);
			}

			// New Methods for the "S" class

			public void Browse(string ObjectID,string BrowseFlag,string Filter,uint StartingIndex,uint RequestedCount,string SortCriteria,out string Result,out uint NumberReturned,out uint TotalMatches,out uint UpdateID)
			{
				// BrowseFlag arrives here as a string and is converted, so the External_ and Sink_
				// handlers only ever see the enum.
				Enum_A_ARG_TYPE_BrowseFlag oBrowseFlag;
				// The match is case sensitive. Anything else, including null, an empty string or
				// "browsedirectchildren", takes the default branch and is treated as
				// BROWSEMETADATA.
				switch (BrowseFlag)
				{
					case "BrowseMetadata":
						oBrowseFlag = Enum_A_ARG_TYPE_BrowseFlag.BROWSEMETADATA;
						break;
					case "BrowseDirectChildren":
						oBrowseFlag = Enum_A_ARG_TYPE_BrowseFlag.BROWSEDIRECTCHILDREN;
						break;
					default:
						oBrowseFlag = Enum_A_ARG_TYPE_BrowseFlag.BROWSEMETADATA;
						break;
				}
				// An External_ override takes precedence over the default sink; the return keeps
				// both from running for one call.
				if (Outer.External_Browse!=null)
				{
					Outer.External_Browse(ObjectID,oBrowseFlag,Filter,StartingIndex,RequestedCount,SortCriteria,out Result,out NumberReturned,out TotalMatches,out UpdateID);
					return;
				}
				// With no override, this calls the outer class's Browse, bound in the outer
				// constructor.
				Sink_Browse(ObjectID,oBrowseFlag,Filter,StartingIndex,RequestedCount,SortCriteria,out Result,out NumberReturned,out TotalMatches,out UpdateID);
			}
			public void GetSearchCapabilities(out string SearchCaps)
			{
				// Follows the same override-then-sink order as Browse, with no argument
				// conversion.
				if (Outer.External_GetSearchCapabilities!=null)
				{
					Outer.External_GetSearchCapabilities(out SearchCaps);
					return;
				}
				Sink_GetSearchCapabilities(out SearchCaps);
			}
			public void GetSortCapabilities(out string SortCaps)
			{
				if (Outer.External_GetSortCapabilities!=null)
				{
					Outer.External_GetSortCapabilities(out SortCaps);
					return;
				}
				Sink_GetSortCapabilities(out SortCaps);
			}
			public void GetSystemUpdateID(out uint Id)
			{
				// Whatever Id the handler supplies becomes the action's output. This method itself
				// neither reads nor sets the SystemUpdateID state variable.
				if (Outer.External_GetSystemUpdateID!=null)
				{
					Outer.External_GetSystemUpdateID(out Id);
					return;
				}
				Sink_GetSystemUpdateID(out Id);
			}
			public void Search(string ContainerID,string SearchCriteria,string Filter,uint StartingIndex,uint RequestedCount,string SortCriteria,out string Result,out uint NumberReturned,out uint TotalMatches,out uint UpdateID)
			{
				// SearchCriteria passes through unchanged as a string; only the two Browse actions
				// carry an enum conversion.
				if (Outer.External_Search!=null)
				{
					Outer.External_Search(ContainerID,SearchCriteria,Filter,StartingIndex,RequestedCount,SortCriteria,out Result,out NumberReturned,out TotalMatches,out UpdateID);
					return;
				}
				Sink_Search(ContainerID,SearchCriteria,Filter,StartingIndex,RequestedCount,SortCriteria,out Result,out NumberReturned,out TotalMatches,out UpdateID);
			}
			public void X_BrowseByLetter(string ObjectID,string BrowseFlag,string Filter,string StartingLetter,uint RequestedCount,string SortCriteria,out string Result,out uint NumberReturned,out uint TotalMatches,out uint UpdateID,out uint StartingIndex)
			{
				// Uses the same BrowseFlag conversion and BROWSEMETADATA fallback as Browse.
				Enum_A_ARG_TYPE_BrowseFlag oBrowseFlag;
				switch (BrowseFlag)
				{
					case "BrowseMetadata":
						oBrowseFlag = Enum_A_ARG_TYPE_BrowseFlag.BROWSEMETADATA;
						break;
					case "BrowseDirectChildren":
						oBrowseFlag = Enum_A_ARG_TYPE_BrowseFlag.BROWSEDIRECTCHILDREN;
						break;
					default:
						oBrowseFlag = Enum_A_ARG_TYPE_BrowseFlag.BROWSEMETADATA;
						break;
				}
				// The override must also supply StartingIndex, which here is an output, whereas in
				// Browse it is an input.
				if (Outer.External_X_BrowseByLetter!=null)
				{
					Outer.External_X_BrowseByLetter(ObjectID,oBrowseFlag,Filter,StartingLetter,RequestedCount,SortCriteria,out Result,out NumberReturned,out TotalMatches,out UpdateID,out StartingIndex);
					return;
				}
				// Default path to the outer X_BrowseByLetter, taken only when
				// External_X_BrowseByLetter is null at call time.
				Sink_X_BrowseByLetter(ObjectID,oBrowseFlag,Filter,StartingLetter,RequestedCount,SortCriteria,out Result,out NumberReturned,out TotalMatches,out UpdateID,out StartingIndex);
			}
		}
	}
}
