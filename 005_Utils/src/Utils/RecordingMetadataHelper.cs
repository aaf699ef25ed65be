
/*
 * Holds one static helper, EncryptArray, which returns null for every key and array.
 */
namespace Utils
{
    public static class RecordingMetadataHelper
    {
        public static byte[] EncryptArray(string key, byte[] array)
        {
            return null;
        }
    }
}
