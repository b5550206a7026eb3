using System;

namespace Crestron.Logos.SplusObjects
{
    public class SplusInterfaceConstants
    {
        /// <summary>
        /// Maximum file name length in characters.
        /// </summary>
        public const uint MAX_FILENAME_LEN = 256;
        public const uint MAX_REF_INST_NAME_LEN = 128;
        public const uint MAX_SERIAL_SIGNAL_LEN = 2048;
        public const int ADDITIONAL_SIZE_FOR_DEBUG = 0;
        /// <summary>
        /// Packet struct sizes in bytes. They must match the layout on the other side of the
        /// interface.
        /// </summary>
        public const int INTERFACE_DATA_PACKET_MESSAGE_STRUCT_SIZE_FOR_DIGITALS = 24;
        public const int INTERFACE_DATA_PACKET_MESSAGE_STRUCT_SIZE_FOR_ANALOGS = 24;
        public const int INTERFACE_DATA_PACKET_MESSAGE_STRUCT_SIZE_FOR_SERIAL_HDR = 68;
        /// <summary>
        /// Code page 28591 maps each byte 0–255 to one character, so serial data round-trips byte
        /// for byte.
        /// </summary>
        public const int CODE_PAGE_TO_USE = 28591;
    }

    /// <summary>
    /// Flag values for opening a file. Combine them with bitwise OR, for example _O_RDWR | _O_CREAT
    /// = 0x0102.
    /// </summary>
    public class FileAccessCodes
    {
        public const int _O_RDONLY = 0x0000; /* open for reading only */
        public const int _O_WRONLY = 0x0001; /* open for writing only */
        public const int _O_RDWR = 0x0002; /* open for reading and writing */
        public const int _O_APPEND = 0x0008; /* writes done at eof */

        public const int _O_CREAT = 0x0100; /* create and open file */
        public const int _O_TRUNC = 0x0200; /* open and truncate */
        public const int _O_EXCL = 0x0400; /* open only if file doesn't already exist */

        public const int _O_TEXT = 0x4000;  /* file mode is text (translated) */
        public const int _O_BINARY = 0x8000;  /* file mode is binary (untranslated) */
    }

    public class EClientServerDefines
    {
        /// <summary>
        /// in milli-seconds
        /// </summary>
        public const int ETHERNET_CLIENT_MAX_WAIT_TIME_IN_MS = 64000;

        /// <summary>
        /// in milli-seconds
        /// </summary>
        public const int ETHERNET_CLIENT_INIT_WAIT_TIME_IN_MS = 4000;

        /// <summary>
        /// in milli-seconds
        /// </summary>
        public const int ETHERNET_SLAVE_CLIENT_INIT_WAIT_TIME_IN_MS = 10000;

        /// <summary>
        /// in milli-seconds
        /// </summary>
        public const int ETHERNET_TCP_CLIENT_RECONNECT_WAIT_TIME_IN_MS = 500;

        /// <summary>
        /// Only one client connection is allowed per server.
        /// </summary>
        public const int ETHERNET_SERVER_MAX_NUM_CONNECTIONS = 1;

        /// <summary>
        /// in milli-seconds
        /// </summary>
        public const int CONSOLE_SERVICE_MAX_COMMAND_RESPONSE_TIMEOUT = 100000;
    }

    /// <summary>
    /// Attributes, time and date are 16-bit packed fields and size is 32-bit, matching the native
    /// file-info layout.
    /// </summary>
    public struct FILE_INFO
    {
        public string Name;
        public UInt16 iAttributes;
        public UInt16 iTime;
        public UInt16 iDate;
        public UInt32 lSize;

        public void PopulateDefaults()
        {
        }
    }
}
