/*
 * Export service contract: launch or abort the export program, size and export a drawer by client
 * Id, report the export location, and check disk space.
 */
using System.Collections.Generic;
using FileCabinetExport.Common;

namespace FileCabinetExport.Services
{
    public interface IFileCabinetExportService
    {
        List<ExportClient> LaunchExportExe();

        ulong GetDrawerSizeInBytes(string strClientID);

        string ExportLocation();
        void AbortExportExe();

        bool ExportThisDrawer(string strClientID);

        bool CheckAvailableDiskSpaceForExport(string pathToExportLocation, ExportClient exportClient);
    }
}
