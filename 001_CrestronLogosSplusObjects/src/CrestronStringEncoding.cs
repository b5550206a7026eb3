namespace Crestron.Logos.SplusObjects
{
    /// <summary>
    /// Encoding of a CrestronString. The values are stored with strings in NVRAM and files
    /// (StructureExtentions: 1 is ASCII, code page 28591, 2 is UTF-16; 0 is never valid).
    /// This file is compiled into the stubs assembly, because SimplSharpString there takes it.
    /// </summary>
    public enum CrestronStringEncoding
    {
        eEncodingASCII = 1,
        eEncodingUTF16 = 2,
        eEncodingANSI = 3,
    }
}
