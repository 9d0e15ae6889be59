/*
 * Gives the partial Program class a private sequential struct whose fields line up with the native
 * file-information record, so a handle's attributes, times, volume, size, link count and index can
 * be marshalled into it.
 */
using System.Runtime.InteropServices;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace ADCUnit
{
    static partial class Program
    {
        /// <summary>
        /// Layout of the Win32 BY_HANDLE_FILE_INFORMATION structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct ByHandleFileInformation
        {
            public uint FileAttributes;
            public FILETIME CreationTime;
            public FILETIME LastAccessTime;
            public FILETIME LastWriteTime;
            public uint VolumeSerialNumber;
            /// <summary>
            /// Size and index each come as two 32-bit halves; the full value is High &lt;&lt; 32 |
            /// Low.
            /// </summary>
            public uint FileSizeHigh;
            public uint FileSizeLow;
            public uint NumberOfLinks;
            public uint FileIndexHigh;
            public uint FileIndexLow;
        }
    }
}
