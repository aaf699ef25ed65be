/*
 * Base type for all tracks, holding the type, PID and stream id that every subclass copies in its
 * Clone. Clone and CompareTo throw ApplicationException here, so only subclasses that override
 * them can be cloned or compared.
 */
using System;
using System.Xml.Serialization;

using PvLogiciels.dotNetProtector;

namespace TORBENIX.DetectRecordings.Projects
{
    [ObfuscationAttribute( Exclude = true, Feature = "xml-member-accessors" )]
	public class Track : ICloneable, IComparable
	{
		#region Fields

		TrackType m_trackType;
        int m_pid;
		/// <summary>
		/// A byte, so stream ids range from 0 to 255.
		/// </summary>
		byte m_streamId;
		#endregion


		#region Methods

		public virtual object Clone()
		{
			throw new System.ApplicationException();
		}

        public virtual int CompareTo( object obj )
        {
            throw new System.ApplicationException();
        }
        #endregion


		#region Properties
		[XmlElement]
		public TrackType TrackType { get { return m_trackType; } set { m_trackType = value; } }
		[XmlElement]
		public int PID { [System.Diagnostics.DebuggerStepThrough]get { return m_pid; } [System.Diagnostics.DebuggerStepThrough]set { m_pid = value; } }
		[XmlElement]
		public byte StreamId { [System.Diagnostics.DebuggerStepThrough]get { return m_streamId; } [System.Diagnostics.DebuggerStepThrough]set { m_streamId = value; } }
        #endregion
    }
}
