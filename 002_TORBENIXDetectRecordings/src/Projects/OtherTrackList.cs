/*
 * A list of non-audio tracks with linear lookup by PID and a deep copy; unlike AudioTrackList, it
 * has no sort.
 */
using System.Collections.Generic;

using PvLogiciels.dotNetProtector;

namespace TORBENIX.DetectRecordings.Projects
{
    [ObfuscationAttribute( Exclude = true, Feature = "xml-member-accessors" )]
    public class OtherTrackList : List<OtherTrack>, System.ICloneable
    {
        #region Methods

        public bool Contains(long pid)
        {
            for(int i=0; i< Count; i++)
            {
                if(this[i].PID == pid)
                    return true;
            }
            return false;
        }


        /// <summary>
        /// Returns the first track with this PID, or null when none matches.
        /// </summary>
        public OtherTrack Get(long pid)
        {
            for(int i=0; i< Count; i++)
            {
                if(this[i].PID == pid)
                    return this[i];
            }
            return null;
        }


        /// <summary>
        /// Each element's virtual Clone keeps subtitle and teletext tracks as their own types in
        /// the copy.
        /// </summary>
        public object Clone()
        {
            OtherTrackList otl = new OtherTrackList();
            for(int i=0; i< Count; i++)
                otl.Add((OtherTrack)this[i].Clone());
            return otl;
        }
        #endregion
    }
}
