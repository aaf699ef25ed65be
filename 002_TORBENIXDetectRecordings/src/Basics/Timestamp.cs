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
	/// number; it also writes itself to XML through IXmlSerializable. Ticks are 27 MHz units, the
	/// PCR clock; a 90 kHz PTS or DTS is 300 ticks.
	/// It is a class, so a reference can be null where a packet carries no timestamp.
	/// </summary>
	[Serializable]
	public class Timestamp : IComparable, IXmlSerializable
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
		private const long TicksPerMs = MS100 / 100;
		/// <summary>
		/// PTS, DTS and the PCR base are 33-bit counts of the 90 kHz clock.
		/// </summary>
		private const long PtsMask = 0x1FFFFFFFF;
		#region Class initialisateurs

		/// <summary>
		/// used for XML serialisation
		/// </summary>
		private Timestamp() { }
		/// <summary>
		/// Reads the 33-bit PTS of a PES header at pos, or with isPts false the DTS that follows it,
		/// relative to firstPts when one is given.
		/// </summary>
		public Timestamp(byte[] data, Timestamp firstPts, int pos, bool isPts)
		{
			int p = isPts ? pos : pos + 5;
			long value = ((long)(data[p] & 0x0E) << 29) | ((long)data[p + 1] << 22) | ((long)(data[p + 2] & 0xFE) << 14)
						 | ((long)data[p + 3] << 7) | ((long)data[p + 4] >> 1);
			ticks = value * 300 - (ReferenceEquals(firstPts, null) ? 0 : firstPts.ticks);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Timestamp(int hours, int minutes, int seconds) : this(hours, minutes, seconds, 0) { }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Timestamp(int hours, int minutes, int seconds, int millisecs) { ticks = (((hours * 60L + minutes) * 60 + seconds) * 1000 + millisecs) * TicksPerMs; }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Timestamp(long ts) { ticks = ts; }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Timestamp(DateTime time) : this(time.TimeOfDay) { }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Timestamp(TimeSpan span) { ticks = span.Ticks * 27 / 10; }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Timestamp(double dsts) { ticks = (long)Math.Round(dsts * 2.7); }
		/// <summary>
		/// used for serialisation
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Timestamp(SerializationInfo info, StreamingContext ctxt) { ticks = info.GetInt64("ticks"); }
		#endregion
		#region Operationen
		/// <summary>
		/// The arithmetic operators take two Timestamp operands, so an int or long on either side
		/// is first turned into a Timestamp by the implicit conversions below.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Timestamp operator +(Timestamp ts1, Timestamp ts2) { return new Timestamp(ts1.ticks + ts2.ticks); }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Timestamp operator -(Timestamp ts1, Timestamp ts2) { return new Timestamp(ts1.ticks - ts2.ticks); }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Timestamp operator /(Timestamp ts1, Timestamp ts2) { return new Timestamp(ts1.ticks / ts2.ticks); }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Timestamp operator *(Timestamp ts1, Timestamp ts2) { return new Timestamp(ts1.ticks * ts2.ticks); }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator ==(Timestamp ts1, Timestamp ts2) { return ReferenceEquals(ts1, null) ? ReferenceEquals(ts2, null) : !ReferenceEquals(ts2, null) && ts1.ticks == ts2.ticks; }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator !=(Timestamp ts1, Timestamp ts2) { return !(ts1 == ts2); }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator >(Timestamp ts1, Timestamp ts2) { return ts1.ticks > ts2.ticks; }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator <(Timestamp ts1, Timestamp ts2) { return ts1.ticks < ts2.ticks; }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator >=(Timestamp ts1, Timestamp ts2) { return ts1.ticks >= ts2.ticks; }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator <=(Timestamp ts1, Timestamp ts2) { return ts1.ticks <= ts2.ticks; }
		/// <summary>
		/// These conversions are implicit, so any int or long will silently become a Timestamp in
		/// comparisons and arithmetic.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static implicit operator Timestamp(int value) { return new Timestamp(value); }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static implicit operator Timestamp(long value) { return new Timestamp(value); }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsSmallerThen(Timestamp ts) { return ticks < ts.ticks; }
		/// <summary>
		/// The 6-byte PCR field of an adaptation field: 33-bit base, 6 reserved bits, 9-bit extension.
		/// </summary>
		public static implicit operator byte[](Timestamp ts)
		{
			long pcrBase = ts.ticks / 300 & PtsMask, ext = ts.ticks % 300;
			return new byte[] { (byte)(pcrBase >> 25), (byte)(pcrBase >> 17), (byte)(pcrBase >> 9), (byte)(pcrBase >> 1),
								(byte)(((pcrBase & 1) << 7) | 0x7E | (ext >> 8)), (byte)ext };
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Timestamp AddSeconds(int seconds) { return new Timestamp(ticks + seconds * 1000L * TicksPerMs); }
		#endregion
		#region Diverse Getter/Setters

		/// <summary>
		/// This property is marked as the XML element, so renaming it changes the serialised form.
		/// </summary>
		[XmlElement]
		public long GetAsPcrPtsTimestamp
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return ticks / 300; }
		}
		public long GetAsPcrPtsTimestampWraped
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return GetAsPcrPtsTimestamp & PtsMask; }
		}
		/// <summary>
		/// The timesamp as DateTime class.
		/// </summary>
		public DateTime GetAsDateTime
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return new DateTime(ticks * 10 / 27); }
		}
		/// <summary>
		/// The timestamp as TimeSpan class.
		/// </summary>
		public TimeSpan GetAsTimeSpan
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return new TimeSpan(ticks * 10 / 27); }
		}
		/// <summary>
		/// Get the timestamp as a direct show timestamp.
		/// </summary>
		public double GetAsDirectShowTimestamp
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return ticks / 2.7; }
		}
		#endregion

		#region IComparable, Equals
		/// <summary>
		/// Takes an object rather than a Timestamp, so callers can pass a value of another type.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public int CompareTo(object obj) { return ReferenceEquals(obj, null) ? 1 : ticks.CompareTo(obj is Timestamp ? ((Timestamp)obj).ticks : Convert.ToInt64(obj)); }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool Equals(object obj) { return obj is Timestamp && ticks == ((Timestamp)obj).ticks; }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override int GetHashCode() { return ticks.GetHashCode(); }
		[MethodImpl(MethodImplOptions.NoInlining)]
		private string FormatTime(bool withMilliseconds)
		{
			long ms = Math.Abs(ticks) / TicksPerMs;
			string text = string.Format("{0}{1:00}:{2:00}:{3:00}", ticks < 0 ? "-" : "", ms / 3600000, ms / 60000 % 60, ms / 1000 % 60);
			return withMilliseconds ? text + string.Format(".{0:000}", ms % 1000) : text;
		}
		#endregion

		#region ToString
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string ToString() { return FormatTime(false); }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string ToStringMilli() { return FormatTime(true); }
		#endregion

		#region ISerializable Members
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void GetObjectData(SerializationInfo info, StreamingContext context) { info.AddValue("ticks", ticks); }
		#endregion

		#region IXmlSerializable Members
		[MethodImpl(MethodImplOptions.NoInlining)]
		public XmlSchema GetSchema() { return null; }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ReadXml(XmlReader reader)
		{
			reader.ReadStartElement();
			ticks = reader.ReadElementContentAsLong("GetAsPcrPtsTimestamp", "") * 300;
			reader.ReadEndElement();
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void WriteXml(XmlWriter writer) { writer.WriteElementString("GetAsPcrPtsTimestamp", GetAsPcrPtsTimestamp.ToString()); }
		#endregion
	}
}
