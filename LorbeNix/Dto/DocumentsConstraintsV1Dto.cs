/*
 * Holds the document limits read from the constraints endpoint: upload and converted sizes, the
 * file types that are converted and those that are not, and length bounds for file and folder
 * names.
 */
using System.Collections.Generic;

namespace LorbeNix.Dto
{
    public class DocumentsConstraintsV1Dto
    {
        public int MaxUploadSize { get; set; }
        public int MaxConvertedSize { get; set; }
        public int MinUploadSize { get; set; }
        public List<string> ConvertedTypes { get; set; }
        public List<string> UnconvertedTypes { get; set; }
        public uint MaxFileNameSize { get; set; }
        public uint MinFileNameSize { get; set; }
        public uint MaxFolderNameSize { get; set; }
        public uint MinFolderNameSize { get; set; }
    }
}
