// Stand-in for Crestron.SimplSharp.InitialParametersClass of the platform SDK: what the
// program knows about its host. This host presents a Linux control processor running Mono.
using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;

namespace Crestron.SimplSharp
{
    /// <summary>
    /// Resolves a host name; on success the address text is put into resolvedHostName.
    /// </summary>
    public delegate bool ResolveHostNameDelegate(string hostName, ref StringBuilder resolvedHostName);

    public static class InitialParametersClass
    {
        public static ResolveHostNameDelegate ResolveHostName;

        /// <summary>
        /// Time to live of outgoing multicast packets; 1 keeps them on the local network.
        /// </summary>
        public static int m_iMulticastTimeToLive = 1;

        private static readonly Lazy<uint> s_applicationNumber = new Lazy<uint>(ReadApplicationNumber);
        private static volatile bool s_pythonShutDown;
        private static volatile bool s_remoteSyslogEnabled;
        private static volatile bool s_remoteSyslogConnected;

        public static bool IsRunningOnMonoOrDotNet()
        {
            return true;
        }

        public static bool IsPlatformPc()
        {
            return false;
        }

        public static bool IsPlatformWindowsCe()
        {
            return false;
        }

        public static bool IsShowExtraEnabled
        {
            get { return false; }
        }

        public static bool IsShowExtraDevEnabled
        {
            get { return false; }
        }

        public static bool IsAuthenticationEnabled
        {
            get { return false; }
        }

        public static bool IsIPv6Enabled
        {
            get { return false; }
        }

        public static IPAddress AnyAddress
        {
            get { return IPAddress.Any; }
        }

        /// <summary>
        /// The program number, taken from the command line as Main takes it: the fourth
        /// argument when there are exactly four, otherwise the last two characters of the program
        /// name (the second argument). 0 when neither can be read.
        /// </summary>
        public static uint ApplicationNumber
        {
            get { return s_applicationNumber.Value; }
        }

        public static string RoomId
        {
            get { return string.Empty; }
        }

        public static int NumberOfEthernetInterfaces
        {
            get { return CountEthernetInterfaces(false); }
        }

        /// <summary>
        /// Ethernet interfaces added through a USB port; the rest are the processor's own.
        /// </summary>
        public static int NumberOfExternalEthernetInterfaces
        {
            get { return CountEthernetInterfaces(true); }
        }

        /// <summary>
        /// Whether the remote syslog is configured, as read by the last UpdateRemoteSysLogStatus.
        /// </summary>
        internal static bool RemoteSyslogEnabled
        {
            get { return s_remoteSyslogEnabled; }
        }

        /// <summary>
        /// Whether the remote syslog server is connected, as last reported.
        /// </summary>
        internal static bool RemoteSyslogConnected
        {
            get { return s_remoteSyslogConnected; }
        }

        public static bool IsHostname(string ipAddressOrName)
        {
            IPAddress address;
            return !IPAddress.TryParse(ipAddressOrName, out address);
        }

        public static string GetPlatformModel()
        {
            string model = Environment.GetEnvironmentVariable("SPLUS_PLATFORM_MODEL");
            return string.IsNullOrEmpty(model) ? "MONO" : model;
        }

        /// <summary>
        /// No Python interpreter runs here; this records that the program shut it down.
        /// </summary>
        public static void ShutdownPython()
        {
            s_pythonShutDown = true;
        }

        /// <summary>
        /// Re-reads the remote syslog configuration: the server named by SPLUS_REMOTE_SYSLOG.
        /// </summary>
        public static void UpdateRemoteSysLogStatus()
        {
            s_remoteSyslogEnabled = !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SPLUS_REMOTE_SYSLOG"));
            if (!s_remoteSyslogEnabled)
            {
                s_remoteSyslogConnected = false;
            }
        }

        public static void UpdateRemoteSyslogConnectStatus(bool connected)
        {
            s_remoteSyslogConnected = connected;
        }

        private static uint ReadApplicationNumber()
        {
            // Index 0 is the program itself (under Mono the .exe, not mono), so Main's args start
            // at index 1.
            string[] commandLine = Environment.GetCommandLineArgs();
            int count = commandLine.Length - 1;
            try
            {
                if (count == 4)
                {
                    return Convert.ToUInt16(commandLine[4]);
                }
                if (count >= 2)
                {
                    string programName = commandLine[2];
                    return Convert.ToUInt16(programName.Substring(programName.Length - 2, 2));
                }
            }
            catch (Exception)
            {
                // Main goes on with program number 0 as well when the arguments do not convert.
            }
            return 0;
        }

        private static int CountEthernetInterfaces(bool externalOnly)
        {
            int count = 0;
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                switch (nic.NetworkInterfaceType)
                {
                    case NetworkInterfaceType.Ethernet:
                    case NetworkInterfaceType.Ethernet3Megabit:
                    case NetworkInterfaceType.FastEthernetT:
                    case NetworkInterfaceType.FastEthernetFx:
                    case NetworkInterfaceType.GigabitEthernet:
                        if (!externalOnly || IsUsbDevice(nic.Name))
                        {
                            count++;
                        }
                        break;
                }
            }
            return count;
        }

        private static bool IsUsbDevice(string interfaceName)
        {
            // Linux lists each interface in sysfs; a USB adapter's device is a usb_interface.
            string uevent = Path.Combine("/sys/class/net", interfaceName, "device/uevent");
            return File.Exists(uevent) && File.ReadAllText(uevent).Contains("usb");
        }
    }
}
