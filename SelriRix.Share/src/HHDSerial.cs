using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SelriRix.Share
{
    // Reads the volume serial number of a drive (used as the server key for licensing)
    public class HHDSerial
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetVolumeInformation(string rootPathName, StringBuilder volumeNameBuffer, int volumeNameSize,
            out uint volumeSerialNumber, out uint maximumComponentLength, out uint fileSystemFlags,
            StringBuilder fileSystemNameBuffer, int fileSystemNameSize);

        public HHDSerial()
        {
        }

        // Return the volume serial of drive ("C" or "C:") as 8 hex digits, as Windows shows it
        public string GetVolumeSerial(string drive)
        {
            string root = drive.TrimEnd(':', '\\') + ":\\";
            uint serial, maxLength, flags;
            StringBuilder volumeName = new StringBuilder(261);
            StringBuilder fileSystem = new StringBuilder(261);

            if (!GetVolumeInformation(root, volumeName, volumeName.Capacity, out serial, out maxLength, out flags, fileSystem, fileSystem.Capacity))
            {
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            }
            return serial.ToString("X8");
        }
    }
}
