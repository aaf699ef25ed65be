using System;
using System.Runtime.InteropServices;

namespace MediaInfoLib
{
    /// <summary>
    /// The MediaInfo library (MediaInfo.dll; under Mono mapped to libmediainfo.so.0 by
    /// BackEnd.dll.config). Strings go through the library's 8-bit functions.
    /// </summary>
    public class MediaInfo
    {
        [DllImport("MediaInfo.dll")]
        private static extern IntPtr MediaInfoA_New();

        [DllImport("MediaInfo.dll")]
        private static extern void MediaInfoA_Delete(IntPtr handle);

        [DllImport("MediaInfo.dll")]
        private static extern UIntPtr MediaInfoA_Open(IntPtr handle, [MarshalAs(UnmanagedType.LPStr)] string fileName);

        [DllImport("MediaInfo.dll")]
        private static extern void MediaInfoA_Close(IntPtr handle);

        [DllImport("MediaInfo.dll")]
        private static extern IntPtr MediaInfoA_Inform(IntPtr handle, UIntPtr reserved);

        private IntPtr handle;

        public MediaInfo()
        {
            handle = MediaInfoA_New();
        }

        ~MediaInfo()
        {
            MediaInfoA_Delete(handle);
        }

        /// <summary>
        /// Returns 1 when the file was opened, 0 when not.
        /// </summary>
        public int Open(string fileName)
        {
            return (int)MediaInfoA_Open(handle, fileName);
        }

        public void Close()
        {
            MediaInfoA_Close(handle);
        }

        /// <summary>
        /// The report of the opened file as text.
        /// </summary>
        public string Inform()
        {
            return Marshal.PtrToStringAnsi(MediaInfoA_Inform(handle, UIntPtr.Zero));
        }
    }
}
