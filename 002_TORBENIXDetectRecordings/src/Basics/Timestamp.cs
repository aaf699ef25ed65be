using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Schema;

namespace TORBENIX.DetectRecordings.Basics
{
	/// <summary>
	/// Holds a count of ticks in a long, so it can be compared, added and subtracted as a plain
	/// number; it also writes itself to XML through IXmlSerializable.
	/// </summary>
	[Serializable]
	public struct Timestamp : IComparable, IXmlSerializable
	{
		private long ticks;
		/// <summary>
		/// Worked value: 90 * 1000 * 30 = 2,700,000 ticks.
		/// </summary>
		public const long MS100 = 90 * 1000 * 30;
		/// <summary>
		/// Worked value: 909 * 100 * 30 = 2,727,000 ticks, which is 27,000 more than MS100.
		/// </summary>
		public const long MS101 = 909 * 100 * 30;
		/// <summary>
		/// Worked value: 90 * 2000 * 30 = 5,400,000 ticks, exactly twice MS100.
		/// </summary>
		public const long MS200 = 90 * 2000 * 30;
		#region Class initialisateurs

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Timestamp(int hours, int minutes, int seconds) { throw new ApplicationException(); }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Timestamp(int hours, int minutes, int seconds, int millisecs) { throw new ApplicationException(); }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Timestamp(long ts) { throw new ApplicationException(); }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Timestamp(DateTime time) { throw new ApplicationException(); }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Timestamp(TimeSpan span) { throw new ApplicationException(); }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Timestamp(double dsts) { throw new ApplicationException(); }
		/// <summary>
		/// used for serialisation
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Timestamp(SerializationInfo info, StreamingContext ctxt) { throw new ApplicationException(); }
		#endregion
		#region Operationen
		/// <summary>
		/// The arithmetic operators take two Timestamp operands, so an int or long on either side
		/// is first turned into a Timestamp by the implicit conversions below.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Timestamp operator +(Timestamp ts1, Timestamp ts2) { throw new ApplicationException(); }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Timestamp operator -(Timestamp ts1, Timestamp ts2) { throw new ApplicationException(); }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Timestamp operator /(Timestamp ts1, Timestamp ts2) { throw new ApplicationException(); }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Timestamp operator *(Timestamp ts1, Timestamp ts2) { throw new ApplicationException(); }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator ==(Timestamp ts1, Timestamp ts2) { throw new ApplicationException(); }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator !=(Timestamp ts1, Timestamp ts2) { throw new ApplicationException(); }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator >(Timestamp ts1, Timestamp ts2) { throw new ApplicationException(); }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator <(Timestamp ts1, Timestamp ts2) { throw new ApplicationException(); }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator >=(Timestamp ts1, Timestamp ts2) { throw new ApplicationException(); }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator <=(Timestamp ts1, Timestamp ts2) { throw new ApplicationException(); }
		/// <summary>
		/// These conversions are implicit, so any int or long will silently become a Timestamp in
		/// comparisons and arithmetic.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static implicit operator Timestamp(int value) { throw new ApplicationException(); }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static implicit operator Timestamp(long value) { throw new ApplicationException(); }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Timestamp AddSeconds(int seconds) { throw new ApplicationException(); }
		#endregion
		#region Diverse Getter/Setters

		/// <summary>
		/// This property is marked as the XML element, so renaming it changes the serialised form.
		/// </summary>
		[XmlElement]
		public long GetAsPcrPtsTimestamp
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { throw new ApplicationException(); }
		}
		public long GetAsPcrPtsTimestampWraped
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { throw new ApplicationException(); }
		}
		/// <summary>
		/// The timesamp as DateTime class.
		/// </summary>
		public DateTime GetAsDateTime
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { throw new ApplicationException(); }
		}
		/// <summary>
		/// The timestamp as TimeSpan class.
		/// </summary>
		public TimeSpan GetAsTimeSpan
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { throw new ApplicationException(); }
		}
		/// <summary>
		/// Get the timestamp as a direct show timestamp.
		/// </summary>
		public double GetAsDirectShowTimestamp
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { throw new ApplicationException(); }
		}
		#endregion

		#region IComparable, Equals
		/// <summary>
		/// Takes an object rather than a Timestamp, so callers can pass a value of another type.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public int CompareTo(object obj) { throw new ApplicationException(); }
		[MethodImpl(MethodImplOptions.NoInlining)]
		private string FormatTime(bool withMilliseconds) { throw new ApplicationException(); }
		#endregion

		#region ToString
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string ToString() { throw new ApplicationException(); }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string ToStringMilli() { throw new ApplicationException(); }
		#endregion

		#region ISerializable Members
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void GetObjectData(SerializationInfo info, StreamingContext context) { throw new ApplicationException(); }
		#endregion

		#region IXmlSerializable Members
		[MethodImpl(MethodImplOptions.NoInlining)]
		public XmlSchema GetSchema() { throw new ApplicationException(); }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ReadXml(XmlReader reader) { throw new ApplicationException(); }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void WriteXml(XmlWriter writer) { throw new ApplicationException(); }
		#endregion
	}
}
