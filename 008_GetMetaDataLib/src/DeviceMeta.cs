/*
 * Turns a detected recording's titles and descriptions into DboMeta entries tagged with the
 * DeviceMeta source. It returns an empty list unless the recording is non-null and FoundTitle is
 * true. Any exception is swallowed, so the entries built up to that point are returned.
 */
using Database;
using DetectRecordings;
using System;
using System.Collections.Generic;

namespace GetMetaDataLib
{
    public class DeviceMeta
    {
        public List<DboMeta> GetDboMetaList(FoundRecording foundRecData)
        {
            var dbos = new List<DboMeta>();

            if (foundRecData != null && foundRecData.FoundTitle == true)
            {
                // store FoundRecording Meta into DboMeta to circumvent proto
                try
                {
                    int i = 0;
                    foreach (var title in foundRecData.Title)
                    {
                        if (title != null)
                        {
                            var m = new DboMeta();
                            m.name = title;
                            // Description is read at the title's position, and null titles still
                            // advance i. An exception from this lookup ends the loop, keeping the
                            // entries already added.
                            if (foundRecData.Description[i] != null) m.description = foundRecData.Description[i];
                            m.metaSrc = GetMetaData.META_SRC.DeviceMeta.ToString();
                            dbos.Add(m);
                        }
                        i++;
                    }
                }
                catch (Exception) { }
            }
            return dbos;
        }

    }
}
