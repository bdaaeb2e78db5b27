using System;
using System.Collections.Generic;
using System.IO;
using FcsMT.Extension;
using FileCabinetExport.Common;
using FileCabinetExport.Services;

namespace Examples
{
    /// <summary>
    /// The export checks for a client folder and a file, then LaunchExportExe. Without the
    /// FileCabinet CS export program beside the application folder it shows its "Can not find the
    /// file" message box; the example goes on once the box is closed.
    /// </summary>
    public static class ExportExample
    {
        public static int Run(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("Usage: Examples.exe export <clientFolder> <drawerSizeInBytes> <file>");
                return 2;
            }

            var service = new FileCabinetExportService();
            var clientFolder = new DirectoryInfo(args[0]);
            var client = new ExportClient { ClientId = clientFolder.Name, DrawerSizeInBytes = ulong.Parse(args[1]) };
            bool lacksSpace = service.CheckAvailableDiskSpaceForExport(clientFolder.Parent.FullName, client);
            Console.WriteLine("CheckAvailableDiskSpaceForExport({0}, drawer of {1} bytes) = {2}", clientFolder.Parent.FullName, client.DrawerSizeInBytes, lacksSpace);

            var file = new FileInfo(args[2]);
            Console.WriteLine("IsFileLocked({0}) = {1}", file.FullName, file.IsFileLocked());
            using (file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                Console.WriteLine("IsFileLocked({0}) while open elsewhere = {1}", file.FullName, file.IsFileLocked());
            }

            Console.WriteLine("LaunchExportExe: close its message box to go on");
            List<ExportClient> clients = service.LaunchExportExe();
            Console.WriteLine("LaunchExportExe() = {0}, looked for {1}", clients == null ? "null" : clients.Count + " clients", service.Path2FcExportExe);
            return 0;
        }
    }
}
