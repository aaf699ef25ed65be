/*
 * A list of audio tracks with lookup by PID, sorting by ascending PID and a deep copy. Contains
 * and Get scan linearly, so when PIDs repeat, both see the first matching entry.
 */
using System.Collections.Generic;

using TORBENIX.DetectRecordings.Projects;
using PvLogiciels.dotNetProtector;

namespace TORBENIX.DetectRecordings.Projects
{
    [ObfuscationAttribute( Exclude = true, Feature = "xml-member-accessors" )]
    public class AudioTrackList : List<AudioTrack>, System.ICloneable
    {
        #region Comparer class

        class PidSorter : IComparer<AudioTrack>
        {
            #region IComparer<AudioTrack> Members

            /// <summary>
            /// Sorts by ascending PID. List.Sort is not stable, so tracks with equal PIDs may
            /// change order.
            /// </summary>
            int IComparer<AudioTrack>.Compare( AudioTrack a, AudioTrack b )
            {
                if(a.PID < b.PID)
                    return -1;
                if(a.PID > b.PID)
                    return 1;
                return 0;
            }
            #endregion
        }
        #endregion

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
        /// Returns the first track with this PID, or null when none matches; the long argument is
        /// compared with the int PID.
        /// </summary>
        public AudioTrack Get(long pid)
        {
            for(int i=0; i< Count; i++)
            {
                if(this[i].PID == pid)
                    return this[i];
            }
            return null;
        }


        public void SortByPID()
        {
            base.Sort(new PidSorter());
        }

        /// <summary>
        /// Clones each element through its virtual Clone, so Ac3 and Mpeg tracks keep their own
        /// types in the copy.
        /// </summary>
        public object Clone()
        {
            AudioTrackList atl = new AudioTrackList();
            for(int i=0; i< Count; i++)
                atl.Add((AudioTrack)this[i].Clone());

            return atl;
        }
    }
}
