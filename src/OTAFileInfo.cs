namespace BLEOTATool
{
    /// <summary>
    /// A firmware image of the file list and the header fields read from it.
    /// </summary>
    public class OTAFileInfo
    {
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public string LoadFileType { get; set; }
        public uint AppVersion { get; set; }
        public uint RomVersion { get; set; }
        public ulong uid { get; set; }
        public int FileSize { get; set; }
        public byte[] data { get; set; }
    }
}
