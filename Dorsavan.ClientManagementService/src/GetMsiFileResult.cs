namespace Dorsavan.ClientManagementService
{
    /// <summary>
    /// One slice of an installer package: the bytes served from Offset, their count, and the size
    /// of the whole file.
    /// </summary>
    public class GetMsiFileResult
    {
        public byte[] MsiPart { get; set; }
        public int Offset { get; set; }
        public int Size { get; set; }
        public int TotalFileSize { get; set; }
    }
}
