/*
 * Per-migration batch settings: a batch id, a batch position marker and whether email is sent.
 */
namespace LorbeNix.Dto
{
    public class MigrationOptions
    {
        public bool SendEmail { get; set; }
        public string BatchId { get; set; }
        public string BatchSign { get; set; }
    }
}
