using System.IO;

namespace FcsMT.Extension
{
    public static class FileInfoExtension
    {
        public static bool IsFileLocked(this FileInfo fileInfo)
        {
            try
            {
                // Opening with FileShare.None fails while any other handle is open on the file, so
                // an IOException here, other than for a missing file, is taken to mean the file is
                // in use.
                using (FileStream stream = fileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.None))
                    stream.Close();
            }
            catch (IOException e) when (e is FileNotFoundException || e is DirectoryNotFoundException)
            {
                // A missing file is not held by anyone.
                return false;
            }
            catch (IOException)
            {
                // Exception handling based on the type of output error
                return true;
            }
            // Only IOException means locked; a missing-permission or other exception still reaches
            // the caller.
            return false;
        }
    }
}
