using Newtonsoft.Json;
using DataBase;
using System.Xml.Serialization;
using Utils;

namespace GetMetaDataLib
{
    /// <summary>
    /// contains all the functions needed to pull Meta Data for a single mpg recording
    /// </summary>
    public class GetMetaData
    {
        public static TheMovieDb theMovieDb;
        public static TorbenixStudioHd torbenixStudioHd;
        public static DeviceMeta deviceMeta;
        public static LocalXml localXml;

        public GetMetaData()
        {
            // The four source objects are static and shared across every instance; the null checks
            // mean only the first constructor call creates them, and later instances reuse the
            // same objects.
            if (theMovieDb == null) theMovieDb = new TheMovieDb();
            if (torbenixStudioHd == null) torbenixStudioHd = new TorbenixStudioHd();
            if (deviceMeta == null) deviceMeta = new DeviceMeta();
            if (localXml == null) localXml = new LocalXml();
        }

        /// <summary>
        /// TheTvDb and manual have no matching field here.
        /// </summary>
        public enum META_SRC
        {
            TheMovieDb,
            TheTvDb,
            manual,
            StudioHdMeta,
            DeviceMeta,
            LocalXml,
        }
    }
}
