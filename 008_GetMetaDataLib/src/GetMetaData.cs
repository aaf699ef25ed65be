using Newtonsoft.Json;
using Database;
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

        static GetMetaData()
        {
            // The four source objects are static and shared across every instance; they are created
            // before the first use of the class, so callers such as TorbenixStudioHd can use them
            // without creating an instance.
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
