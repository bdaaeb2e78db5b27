/*
 * Checks the export service's free-space rule against the real temp drive, and the file-lock
 * helper against a temp file opened exclusively.
 */
using System.IO;
using FcsMT.Extension;
using FileCabinetExport.Common;
using FileCabinetExport.Services;
using Xunit;

namespace Security.Tests
{
    public class ExportTests
    {
        [Fact]
        public void DiskSpaceNeedsFiveGigabytesForAnUnknownSizeAndTwiceTheDrawerOtherwise()
        {
            var service = new FileCabinetExportService();
            ulong free = (ulong)new DriveInfo(Path.GetPathRoot(Path.GetTempPath())).TotalFreeSpace;
            // Needs more free space than the fixed amount required for a drawer of unknown size,
            // or the first check cannot come out as expected.
            Assert.True(free > FileCabinetExportService.DiskSpaceRequiredForExportingSqlDb, "the test needs 5 GB free");

            // A 512 MB margin on each side of half the free space keeps small changes on the drive
            // from flipping the result. The check returns false when the space is enough and true
            // when it falls short: twice (free/2 + 512 MB) is free + 1 GB, more than the drive
            // has.
            const ulong margin = 512UL * 1024 * 1024;
            Assert.False(service.CheckAvailableDiskSpaceForExport(Path.GetTempPath(), new ExportClient { ClientId = "C1", DrawerSizeInBytes = 0 }));
            Assert.False(service.CheckAvailableDiskSpaceForExport(Path.GetTempPath(), new ExportClient { ClientId = "C2", DrawerSizeInBytes = free / 2 - margin }));
            Assert.True(service.CheckAvailableDiskSpaceForExport(Path.GetTempPath(), new ExportClient { ClientId = "C3", DrawerSizeInBytes = free / 2 + margin }));
        }

        [Fact]
        public void AFileOpenElsewhereIsLocked()
        {
            string path = Path.GetTempFileName();
            try
            {
                Assert.False(new FileInfo(path).IsFileLocked());
                // FileShare.None makes every other open fail while this stream lives, which
                // IsFileLocked reports as locked.
                using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    Assert.True(new FileInfo(path).IsFileLocked());
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
