/*
 * Pairs a channel name with a list of PIDs; PES builds the shared set of these in its static
 * constructor.
 */
using System.Collections.Generic;

namespace TORBENIX.DetectRecordings.TS
{
    public class PesRelaxList
    {
        public string ChannelName { get; private set; }
        public List<long> PidList { get; private set; }

        public PesRelaxList(string name, List<long> pids)
        {
            ChannelName = name;
            PidList = pids;
        }
    }

}
