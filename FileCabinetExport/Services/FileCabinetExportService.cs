/*
 * Drives a separate fcabexport.exe process from this application. LaunchExportExe starts the
 * process in wizard mode and waits until it can be reached. It then polls until the user finishes
 * choosing drawers and turns the selected client IDs and names into ExportClient entries under the
 * chosen export location. The other methods call named methods on the running export application
 * through FcabExportApplication.InvokeMethod. The process ID saved at launch lets AbortExportExe
 * kill that process if the abort call does not return in time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using FileCabinetExport.Common;
using FileCabinetExport.Helpers;
using log4net;

namespace FileCabinetExport.Services
{
    public class FileCabinetExportService : IFileCabinetExportService
    {
        /// <summary>
        /// 5 × 1024³ bytes. It is used as the disk space needed when a drawer reports a size of
        /// zero.
        /// </summary>
        public const UInt64 DiskSpaceRequiredForExportingSqlDb = 5368709120; //5GB
        public string ClientID { get; set; }
        public string Path2FcExportExe { get; set; }
        public string MessageBoxTitle { get; set; }
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()
            .DeclaringType);

        /// <summary>
        /// Zero means no process has been launched yet. LaunchExportExe sets it and AbortExportExe
        /// reads it.
        /// </summary>
        private int processId = 0;
        public FileCabinetExportService()
        {
            ClientID = string.Empty;
            Path2FcExportExe = string.Empty;
            MessageBoxTitle = string.Empty;
        }

        public void AbortExportExe()
        {
            Log.Info("Abort export file cabinet.");

            // The abort call runs on a background task so that a call that hangs is limited to a
            // four-second wait.
            Task<object> task = Task.Run(() => FcabExportApplication.InvokeMethod("AbortExport"));
            if (!task.Wait(TimeSpan.FromSeconds(4)))
            {
                // On timeout, the launched process, matched by ID and current user, is killed and
                // Reset is skipped. If nothing was launched, the code falls through to the pause
                // and Reset below.
                if (processId != 0) {
                    Process p = FileCabinetHelper.GetProcessById(@"fcabexport", processId, Environment.UserName);
                    Log.Info("Close  fcexport.");
                    // If no matching process is found, nothing is killed.
                    p?.Kill();
                    return;
                }
            }
            // delay for ROT unregister
            Thread.Sleep(1000);
            FcabExportApplication.Reset();
        }
        public bool ExportThisDrawer(string strClientID)
        {
            Log.Info("Export drawer file cabinet " + strClientID);

            string res =  FcabExportApplication.InvokeMethod("ExportDrawer", strClientID) as string;
            // Any string result, even an empty one, counts as success. A null or non-string result
            // gives false.
            return (res == null) ?  false : true;
        }

        public UInt64 GetDrawerSizeInBytes(string strClientID)
        {
            Log.Info("Geting for " + strClientID + " drawer size.");

            // This unboxing cast needs a boxed UInt64 exactly. A null result or another numeric
            // type throws instead of converting.
            UInt64 size64 = (UInt64)FcabExportApplication.InvokeMethod("DrawerSize", strClientID);
            Log.Info("Got for " + strClientID + $" drawer size {size64}.");
            return size64;
        }

        /// <summary>
        /// Return the export location that was previously selected by the user.
        /// </summary>
        /// <returns></returns>
        public string ExportLocation()
        {
            return FcabExportApplication.InvokeMethod("ExportLocation") as string;
        }

        public List<ExportClient> LaunchExportExe()
        {
            // An export process already running for this user is aborted first, with a 1.5-second
            // pause before the new launch.
            if (FileCabinetHelper.DetectedRunningProcOfUser("fcabexport", Environment.UserName))
            {
                AbortExportExe();
                string txt = "Stopping running fcab export";
                MessageBox.Show(txt, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Log.Error(txt);
                Thread.Sleep(1500);
            }
            string path2AppFolder = AppDomain.CurrentDomain.BaseDirectory;
            // The base directory ends with a separator, so GetParent returns that same folder and
            // Parent goes one level up. For example, \App\bin\ gives \App, so the exe is expected
            // one level above the base directory.
            path2AppFolder = Directory.GetParent(path2AppFolder).Parent.FullName;

            List<ExportClient> exportClients = new List<ExportClient>();
            SortedList clientNamesLookup = new SortedList();

            // The chained assignment stores the exe path both in the property used for
            // Process.Start and in the local used for the existence check.
            Path2FcExportExe=  path2AppFolder = path2AppFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                                                + @"\fcabexport.exe";

            if (!File.Exists(path2AppFolder))
            {
                string txt = "Can not find the file " + path2AppFolder;
                MessageBox.Show(txt, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Log.Error(txt);
                return null;
            }

            try {
                Process p = Process.Start(Path2FcExportExe,"-runInWizardMode");
                // The ID is kept so that AbortExportExe can kill this exact instance.
                processId = p.Id;
            }
            catch (Exception e)
            {
                string txt = $"Error ProcessStart {e}";
                MessageBox.Show(txt, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Log.Error(txt);
                return null;
            }
           
            object fcabexport = ROT.GetRunningExportInstance();
            // This loop retries with no pause and no limit until the launched application can be
            // found.
            while (fcabexport == null)
            {
                fcabexport = ROT.GetRunningExportInstance();
            }

            bool isSelectionCompleted = false;


            Log.Info("Start selection drawer.");

            // Polls about once a second. The loop stops when selection completes, when the
            // application is no longer running, or when the call throws NullReferenceException.
            while (!isSelectionCompleted)
            {
                if (FcabExportApplication.IsRunning)
                {
                    try
                    {
                        isSelectionCompleted = (bool)FcabExportApplication.InvokeMethod("SelectionCompleted");
                        Thread.Sleep(1000);
                    }
                    catch (NullReferenceException)
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            }

            // If the user closes the export application during selection, the method ends here
            // with null.
            if (!FcabExportApplication.IsRunning)
                return null;

            Log.Info("Selection drawer completed, get clients list.");

            object[,] client_list = FcabExportApplication.InvokeMethod("SelectedClients") as object[,];

            Log.Info("Got clients list.");

            // Clients run along the second dimension, with row 0 holding IDs and row 1 holding
            // names. A 2x3 array gives GetUpperBound(1) = 2, so there are 3 clients; no array
            // means no clients.
            int nClients = client_list == null ? 0 : client_list.GetUpperBound(1) + 1;

            string pathToExportLocation = ExportLocation();

            // A missing export location aborts the method even when clients were selected, because
            // every client path is built from it.
            if (string.IsNullOrEmpty(pathToExportLocation))
            {
                MessageBox.Show("The export location is empty ... exiting.", MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }

            for (int idx = 0; idx < nClients; idx++)
            {
                // A repeated client ID keeps the first entry and skips the later one, with a
                // warning for each repeat.
                if (exportClients.Exists(i => i.ClientId == client_list[0, idx].ToString()))
                {
                    MessageBox.Show("Error: exported duplicate ClientID", MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    continue;
                }

                ExportClient exportClient = new ExportClient();
                exportClient.ClientId = client_list[0, idx].ToString();
                exportClient.ClientName = client_list[1, idx].ToString();
                exportClient.PathToExportedClient = Path.Combine(pathToExportLocation, exportClient.ClientId);
                exportClients.Add(exportClient);
            }

            // This catches an empty or missing selection. Duplicates alone cannot empty the list
            // because the first occurrence is always added.
            if (!exportClients.Any())
            {
                MessageBox.Show("The list of clients to export is empty ... exiting.", MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }

            return exportClients;
        }

        /// <returns><c>true</c> if there isn't enough disk space.</returns>
        public bool CheckAvailableDiskSpaceForExport(string pathToExportLocation, ExportClient exportClient)
        {
            // The result is inverted: true means space is insufficient, and false means the export
            // can proceed.
            ExportInfo exportInfo = new ExportInfo();
            exportInfo.ClientID = exportClient.ClientId;
            exportInfo.ClientName = exportClient.ClientName;
            exportInfo.PathToExportedClient = Path.Combine(pathToExportLocation, exportInfo.ClientID);
            exportInfo.DrawerSizeInBytes = exportClient.DrawerSizeInBytes;
            Log.Info($"PathToExportedClient:{exportInfo.PathToExportedClient }, exportInfo.ClientID:{exportInfo.ClientID }, " +
                $"DrawerSizeInBytes:{exportInfo.DrawerSizeInBytes}");

            // The need is a fixed 5 GB when the drawer size is zero, and otherwise twice the
            // drawer size. For example, a 3 GB drawer needs 6 GB.
            if (exportInfo.DrawerSizeInBytes == 0)
            {
                exportInfo.DiskSpaceNeededInBytes = DiskSpaceRequiredForExportingSqlDb;
            }
            else
            {
                exportInfo.DiskSpaceNeededInBytes = 2 * exportInfo.DrawerSizeInBytes;
            }
            // Space is checked on the root of the drive holding the temp folder, not on
            // pathToExportLocation. The exportInfo object is passed by ref so that the helper can
            // update it.
            if (!FileCabinetHelper.HasDiskSpaceForExport(Path.GetPathRoot(Path.GetTempPath()), ref exportInfo, false))
            {
                Log.Info($"Disk space is low for {exportInfo.ClientID}" );
                return true;
            }

            return false;
        }
    }
}
