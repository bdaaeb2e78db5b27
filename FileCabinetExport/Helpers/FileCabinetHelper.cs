/*
 * Inspects the OS process list and WMI to tell whether processes of a given name are running, how
 * many, and under which user. It compares a drive's free space with an ExportInfo's need and
 * passes migration status to the running export application through FcabExportApplication. Each
 * owner check calls GetProcessOwner, which runs one WMI query per candidate process.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Management;
using System.Windows.Forms;
using FileCabinetExport.Common;

namespace FileCabinetExport.Helpers
{
    /// <summary>
    /// Helper class to help with metrics and checks
    /// while the export is running
    /// </summary>
    public static class FileCabinetHelper
    {
        /// <summary>
        /// Process Owner ... e.g. the (Windows Operating System) user currently executing a given process.
        /// </summary>
        /// <param name="processNameWithExtension"></param>
        /// <param name="processId">When given, only the process with this Id is looked up.</param>
        /// <returns></returns>
        public static string GetProcessOwner(string processNameWithExtension, int? processId = null)
        {
            // Backslashes and double quotes are escaped so the name stays inside the WQL string
            // literal; a null name is queried as empty.
            string escapedName = (processNameWithExtension ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");
            // For example, name "app.exe" with Id 42 gives: Select * from Win32_Process Where Name
            // = "app.exe" And ProcessId = 42.
            string query = "Select * from Win32_Process Where Name = \"" + escapedName + "\""
                           + (processId.HasValue ? " And ProcessId = " + processId.Value.ToString(CultureInfo.InvariantCulture) : string.Empty);
            // The searcher and the result collection hold WMI resources, so both are disposed.
            using (var searcher = new ManagementObjectSearcher(query))
            {
                if (null != searcher)
                {
                    using (var processList = searcher.Get())
                    {
                        foreach (ManagementObject obj in processList)
                        {
                            // GetOwner fills this array in place: element 0 receives the user name
                            // and element 1 the domain.
                            string[] argList = { string.Empty, string.Empty };

#pragma warning disable CA1416 // This call site is reachable on all platforms.
                            // A return value of 0 means success; any other value makes the loop
                            // try the next matching process.
                            int returnVal = Convert.ToInt32(obj.InvokeMethod("GetOwner", argList), CultureInfo.InvariantCulture);
#pragma warning restore CA1416 // This call site is reachable on all platforms.

                            if (returnVal == 0)
                            {
                                // Without a process Id, the first process of that name whose owner
                                // lookup succeeds decides the answer, whichever user that is.
                                return argList[0];
                            }
                        }
                    }
                }
            }

            // Returned when no process matches or no owner lookup succeeds.
            return "NO OWNER";
        }

        /// <summary>
        /// Determines if a process is running (based on process name).
        /// </summary>
        /// <param name="strProcessName"></param>
        /// <returns></returns>
        public static bool DetectedRunningProc(string strProcessName)
        {
#pragma warning disable CA1416 // GetProcesses is only supported on: 'windows'
            Process[] processes = Process.GetProcesses();
#pragma warning restore CA1416

            // Matching is a case-insensitive substring test, so "note" would also match a process
            // named "notepad".
            foreach (Process clsProcess in processes)
            {
                string s = clsProcess.ProcessName.ToLower(CultureInfo.CurrentCulture);
                if (s.IndexOf(strProcessName.ToLower(CultureInfo.CurrentCulture), StringComparison.Ordinal) >= 0)
                {
                    return true;
                }
            }

            return false;
        }

        public static bool DetectedRunningProcOfUser(string strProcessName, string userName)
        {
            Process[] processes = Process.GetProcesses();

            foreach (Process clsProcess in processes)
            {
                // Names must match exactly, ignoring case, unlike the substring test in
                // DetectedRunningProc.
                if (clsProcess.ProcessName.ToLower(CultureInfo.CurrentCulture) ==
                    strProcessName.ToLower(CultureInfo.CurrentCulture))
                {
                    // ProcessName lacks the extension that Win32_Process.Name carries, so ".exe"
                    // is appended; the Id pins the lookup to this one process.
                    var strProcessOwner = GetProcessOwner(clsProcess.ProcessName + ".exe", clsProcess.Id);
                    // The owner is compared as a bare user name without domain, ignoring case; the
                    // first match ends the search.
                    if (strProcessOwner.ToLower(CultureInfo.CurrentCulture) ==
                        userName.ToLower(CultureInfo.CurrentCulture))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the process only when name, Id and owner all match; otherwise null, including
        /// when the Id belongs to another user.
        /// </summary>
        public static Process GetProcessById(string strProcessName, int processId, string userName)
        {
            Process[] processes = Process.GetProcesses();

            foreach (Process clsProcess in processes)
            {
                if (clsProcess.ProcessName.ToLower(CultureInfo.CurrentCulture) ==
                    strProcessName.ToLower(CultureInfo.CurrentCulture))
                {
                    // The Id is checked before the owner, so WMI is queried for at most the one
                    // process with that Id.
                    if (clsProcess.Id == processId)
                    {
                        var strProcessOwner = GetProcessOwner(clsProcess.ProcessName + ".exe", clsProcess.Id);
                        if (strProcessOwner.ToLower(CultureInfo.CurrentCulture) ==
                            userName.ToLower(CultureInfo.CurrentCulture))
                        {
                            return clsProcess;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Detects multiple process of any users
        /// </summary>
        /// <param name="processName"></param>
        /// <returns></returns>
        public static bool DetectedMultipleRunningProcs(string processName)
        {
            int i = 0;

            Process[] processes = Process.GetProcesses();
            foreach (Process clsProcess in processes)
            {
                // Counts case-sensitive substring matches across every user's processes. For
                // example, "Export" matched by "FileCabinetExport" and "ExportTool" gives 2, so
                // the result is true.
                if (clsProcess.ProcessName.IndexOf(processName, StringComparison.Ordinal) >= 0)
                {
                    i++;
                }
            }

            // A single match counts as one instance, so only two or more return true.
            return i > 1;
        }

        /// <summary>
        /// Detects multiple processes for a particular user
        /// </summary>
        /// <param name="strProcessName"></param>
        /// <param name="userName"></param>
        /// <returns></returns>
        public static bool DetectedMultipleRunningProcsOfUser(string strProcessName, string userName)
        {
            int i = 0;

            Process[] processes = Process.GetProcesses();
            foreach (Process clsProcess in processes)
            {
                // Unlike the other lookups here, both the name and the owner comparison are
                // case-sensitive.
                if (clsProcess.ProcessName.Equals(strProcessName, StringComparison.Ordinal))
                {
                    var strProcessOwner = GetProcessOwner(clsProcess.ProcessName + ".exe", clsProcess.Id);
                    if (strProcessOwner.Equals(userName, StringComparison.Ordinal))
                    {
                        i++;
                    }
                }
            }

            return i > 1;
        }

        /// <summary>
        /// Determines if there is enough disk space to export the client's data (server data drive).
        /// </summary>
        /// <param name="strDriveLetter"></param>
        /// <param name="oExportInfo"></param>
        /// <param name="bDisplayWarnings"></param>
        /// <returns></returns>
        public static bool HasDiskSpaceForExport(string strDriveLetter, ref ExportInfo oExportInfo,
            bool bDisplayWarnings)
        {
            bool bHasSpace = false;

            ulong numFreeBytesAvailable = 0;

            // The need comes from the caller's ExportInfo; this method only reads it and writes
            // the two GB figures back.
            ulong numDataToBeExportedInBytes = oExportInfo.DiskSpaceNeededInBytes;

            foreach (DriveInfo dInfo in DriveInfo.GetDrives())
            {
                // DriveInfo.Name is a root such as "C:\", so strDriveLetter must be given in that
                // form to match.
                if ((dInfo.IsReady && dInfo.Name == strDriveLetter.ToLower()) ||
                    dInfo.Name == strDriveLetter.ToUpper())
                {
                    // If no drive matches, free space stays 0, so any nonzero need is reported as
                    // insufficient.
                    numFreeBytesAvailable = (ulong)dInfo.TotalFreeSpace;
                    break;
                }
            }

            // Bytes are divided by 1024^3 = 1073741824, so 5368709120 bytes needed gives 5.00 GB.
            oExportInfo.dTotalSpaceNeededGB = numDataToBeExportedInBytes / ((double)(1024 * 1024 * 1024));
            oExportInfo.dTotalSpaceAvailableGB = numFreeBytesAvailable / ((double)(1024 * 1024 * 1024));

            // Equal amounts count as enough; only strictly less free space fails.
            if (numFreeBytesAvailable < numDataToBeExportedInBytes)
            {
                string strSpaceWarningMessage = string.Format(
                    "The amount of free disk space on the \"{0}\" drive is insufficient. At least {1:F2} GB is needed, but only {2:F2} GB is available ... this drawer will not be exported.",
                    strDriveLetter.ToLower(), oExportInfo.dTotalSpaceNeededGB,
                    oExportInfo.dTotalSpaceAvailableGB);

                // The warning text is built either way but shown only when requested; otherwise
                // the return value alone reports the outcome.
                if (bDisplayWarnings)
                {
                    MessageBox.Show(strSpaceWarningMessage, "FileCabinet CS to Solbenor Migration",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                bHasSpace = true;
            }

            return bHasSpace;
        }

        public static void SendFcabMigrationStatus(string strClientID, string strMigrationStatus)
        {
            // The call is skipped when the Id or status is empty. If no export application is
            // running, InvokeMethod returns null and the status is silently dropped.
            if (!string.IsNullOrEmpty(strClientID) && !string.IsNullOrEmpty(strMigrationStatus))
            {
                FcabExportApplication.InvokeMethod("SetMigrationStatus", new object[] { strClientID, strMigrationStatus });
            }
        }

    }
}
