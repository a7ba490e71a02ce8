// Stand-in for the Unity engine: SystemInfo (facts about the device: id, model, operating system, kind).
// The device id is stable per machine and user (a hash of their names), as Unity's is per device.
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }

        public static string deviceModel
        {
            get { return Environment.MachineName + " (" + RuntimeInformation.OSArchitecture + ")"; }
        }

        public static string operatingSystem
        {
            get { return RuntimeInformation.OSDescription; }
        }

        public static DeviceType deviceType
        {
            get { return Application.isMobilePlatform ? DeviceType.Handheld : DeviceType.Desktop; }
        }
    }
}
