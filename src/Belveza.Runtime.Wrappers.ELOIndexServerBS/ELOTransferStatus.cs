namespace Belveza.Runtime.Wrappers.ELOIndexServerBS
{
    /// <summary>
    /// Progress of a file transfer; a caller sets Cancel to stop it.
    /// </summary>
    public class ELOTransferStatus
    {
        public long TotalBytes { get; set; }
        public long BytesTransferred { get; set; }
        public bool Cancel { get; set; }
    }
}
