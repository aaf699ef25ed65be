/*
 * A dictionary of tracks keyed by a long; the TS reader keys it by each track's PID.
 */
using System.Collections.Generic;

using PvLogiciels.dotNetProtector;

namespace TORBENIX.DetectRecordings.Projects
{
	[ObfuscationAttribute( Exclude=true, Feature = "xml-member-accessors" )]
	public class TrackDictionary : Dictionary<long,Track>
    {
        public TrackDictionary()
        {
        }
    }
}
