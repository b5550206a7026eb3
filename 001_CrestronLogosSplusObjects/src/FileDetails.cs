using System.Linq;
using System.IO;
using Crestron.SimplSharp;

namespace Crestron.Logos.SplusObjects
{
    public class FileDetails
    {
        public FileStream stream;     // contains a stream to the file        
        public bool IsFileBinary;     // is the file binary (TRUE) or text (FALSE)        

        public int FileFormatVersion;       // Used to determine the version of the File and how to move in the file
        public bool IsFileWriteOnly;        // Used to determine if a file was opened for write only, which means NO filepointer in the file
        public const uint FILE_MAGIC = 0xC0FFEEA5; // The first 4 bytes written to a file to identify that this library wrote it and will understand how to read it
        /// <summary>
        /// The header is the 4-byte FILE_MAGIC plus a 4-byte version, so data starts at offset 8,
        /// the same value as FILE_BEGIN_LOC.
        /// </summary>
        public const int FILE_HEADER_LEN = 8;          // the total length of the FILE_MAGIC + The FILE_VERSION inside the header
        public const int FILE_BEGIN_LOC = 8;       // where the beginning of the file is, this is used to do offsets in the FILE pointer

        public const int FILE_VERSION1 = 1;       // The first version of the file, saving the FILE_MAGIC only
        public const int FILE_CURR_VER = 1;       // The current version is what we always write out on new files

        //These offsets are from the start of the file itself, not the data segment
        public const int FILE_NVRAM_MAGIC_OFFSET = 0;
        public const int FILE_NVRAM_VERSION_OFFSET = 4;

        public FileDetails(FileStream fs, bool binary, bool isWriteOnly)
        {
            stream = fs;

            IsFileBinary = binary;
            // A write-only file keeps no file pointer in the stream.
            IsFileWriteOnly = isWriteOnly;          // True means NO FILEPOINTER IN STREAM, THIS IS ONLY FOR WRITING LOGS OR DATA TO DISK OR CO-ORDINATING SIMPL+/Multiple DPS programs


        }
    
    }
}
