/*
 * Records an upload file's status (Exported, Uploding or Completed), its size and a
 * client-attributes flag.
 */
namespace LorbeNix.DomainModel
{
    public enum UploadFileStatus
    {
        Exported,
        Uploding,
        Completed
    }

    public class UploadFile
    {
        public UploadFileStatus Status { get; set; }
        public int Size { get; set; }
        public bool IsClientAttributes { get; set; }
    }
}
