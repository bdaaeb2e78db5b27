/*
 * Keeps per-user string pairs as one JSON object in Auth.json, in the user's roaming application
 * data folder. Keys are lowercased on every call, so lookups ignore case. Reads go through a
 * static cache that is reused while the file's last write time, length and full path are
 * unchanged. Every Save drops that cache and rewrites the file under an exclusive open, which
 * retries on sharing violations. LockUserDataFile and UnlockUserDataFile wrap a named auto-reset
 * event that callers can hold around a read-then-write sequence.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Web.Script.Serialization;
using CyvaVio.Authenticator.Desktop.Properties;
using System.Linq;

namespace CyvaVio.Authenticator.Desktop
{
    class UserData
    {
        static readonly Log log = new Log(typeof(UserData));

        /// <summary>
        /// Processes that open this name get the same event. It starts signaled so the first
        /// WaitOne passes, and auto-reset lets one waiter through per Set.
        /// </summary>
        internal static EventWaitHandle userDataSynchronizer = new EventWaitHandle(initialState: true, mode: EventResetMode.AutoReset, name: "3ffa57a2-d438-4f55-afa8-52067d4b3d3b");

        readonly string userDataPath;
        /// <summary>
        /// The cache is static, so all instances in the process share it. CachedRead checks it
        /// against the file before use.
        /// </summary>
        private static IDictionary<string, string> cachedData;
        private static FileInfo cachedFileStats;

        public UserData()
        {
            try
            {
                var authFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CyvaVio", "Authenticator.Desktop");
                Directory.CreateDirectory(authFolder);
                this.userDataPath = Path.Combine(authFolder, "Auth.json");
            }
            catch (UnauthorizedAccessException)
            {
                // If creating the folder is refused, this becomes an AuthDeniedException with a
                // message in the configured locale. The message uses the folder path because
                // userDataPath is not set yet.
                var errorMessage = "";

                switch (Configure.Locale)
                {
                    case "fr-CA":
                        errorMessage = "L’accès à {{UserData.userDataPath}} est restreint. Veuillez mettre à jour les autorisations du dossier pour accéder à {{Configure.applicationName}}.";
                        break;

                    case "en-CA":
                        errorMessage = "Permissions to {{UserData.userDataPath}} have been restricted. Please update the folder permissions to access {{Configure.applicationName}}.";
                        break;

                    default:
                        errorMessage = "Permissions to {{UserData.userDataPath}} have been restricted. Please update the folder permissions to access {{Configure.applicationName}}.";
                        break;
                }

                errorMessage = errorMessage.Replace("{{Configure.applicationName}}", Configure.applicationName);
                errorMessage = errorMessage.Replace("{{UserData.userDataPath}}", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CyvaVio", "Authenticator.Desktop"));

                throw new AuthDeniedException(errorMessage);
            }
        }

        internal static void LockUserDataFile()
        {
            // Blocks until the event is signaled. Each call must be paired with
            // UnlockUserDataFile, or every other waiter blocks forever.
            userDataSynchronizer.WaitOne();
        }

        internal static void UnlockUserDataFile()
        {
            userDataSynchronizer.Set();
        }

        public string Get(string key)
        {
            key = key.ToLower();
            var d = CachedRead();
            // A missing key gives an empty string, so it looks the same as a key stored with an
            // empty value.
            if (d == null || !d.TryGetValue(key, out string value))
            {
                value = string.Empty;
            }
            return value;
        }

        public IDictionary<string, string> All()
        {
            // Returns the cached dictionary itself, so a caller's changes show up in later Gets
            // but are not written to the file.
            return CachedRead();
        }

        public void Set(string key, string value)
        {
            key = key.ToLower();
            Save(transformer: (data) =>
            {
                data[key] = value;
                return data;
            });
        }

        public bool Remove(string key)
        {
            key = key.ToLower();
            var ret = false;
            Save(transformer: (data) =>
            {
                // ret is set inside the lambda before Save returns. Returning null tells Save to
                // skip the write, so removing an absent key leaves the file untouched.
                ret = data.ContainsKey(key);
                data.Remove(key);
                return ret ? data : null;
            });
            return ret;
        }

        IDictionary<string, string> CachedRead()
        {
            if (cachedData != null && cachedFileStats != null)
            {
                try
                {
                    var dirInfo = new DirectoryInfo(Path.GetDirectoryName(this.userDataPath));
                    // The file is looked up again here. If it no longer exists, file is null and
                    // the cache is not used.
                    FileInfo file = dirInfo.GetFiles(Path.GetFileName(this.userDataPath)).FirstOrDefault();

                    // All three stats must match for the cache to be reused. Any change, such as a
                    // write by another process, forces a fresh Read.
                    if (file != null
                        && cachedFileStats.LastWriteTime == file.LastWriteTime
                        && cachedFileStats.Length == file.Length
                        && cachedFileStats.FullName == file.FullName)
                    {
                        return cachedData;
                    }
                }
                catch { }
            }

            return Read();
        }

        IDictionary<string, string> Read()
        {
            FileStream fs = null;
            try
            {
                // Read mode uses OpenOrCreate, so a missing file is created empty and loads as an
                // empty dictionary.
                fs = Open(FileAccess.Read);
                using (var sr = new StreamReader(fs))
                {
                    // Once the reader owns the stream, fs is cleared so finally does not dispose
                    // it twice. If the StreamReader constructor throws, finally disposes fs.
                    fs = null;
                    cachedData = Load(sr);
                    cachedFileStats = new FileInfo(userDataPath);
                    // FileInfo loads the file's state lazily, so it is loaded now, while it still
                    // matches what was read.
                    cachedFileStats.Refresh();
                    return cachedData;
                }
            }
            finally
            {
                if (fs != null)
                {
                    fs.Dispose();
                    fs = null;
                }
            }
        }

        FileStream Open(FileAccess fileAccess)
        {
            FileStream fs = null;
            while (true)
            {
                try
                {
                    fs = File.Open(userDataPath, GetFileMode(fileAccess), fileAccess, GetFileShare(fileAccess));
                    break;
                }
                catch (IOException ioe)
                {
                    // File in use, anyone else is trying to access it, wait and try again
                    var hresult = 0;
                    try
                    {
                        hresult = Marshal.GetHRForException(ioe);
                    }
                    catch { }
                    // Only sharing violations are retried. Any other IOException, including one
                    // whose HRESULT could not be read and stays 0, is rethrown.
                    if (hresult != Constants.ERROR_SHARING_VIOLATION)
                    {
                        throw;
                    }
                    // There is no retry limit, so the loop waits as long as another holder keeps
                    // the file open.
                    Thread.Sleep(Constants.SharingViolationRetryMilliseconds);
                }
                catch (UnauthorizedAccessException)
                {
                    var errorMessage = "";

                    switch (Configure.Locale)
                    {
                        case "fr-CA":
                            errorMessage = "L’accès à {{UserData.userDataPath}} est restreint. Veuillez mettre à jour les autorisations du dossier pour accéder à {{Configure.applicationName}}.";
                            break;

                        case "en-CA":
                            errorMessage = "Permissions to {{UserData.userDataPath}} have been restricted. Please update the folder permissions to access {{Configure.applicationName}}.";
                            break;

                        default:
                            errorMessage = "Permissions to {{UserData.userDataPath}} have been restricted. Please update the folder permissions to access {{Configure.applicationName}}.";
                            break;
                    }

                    errorMessage = errorMessage.Replace("{{Configure.applicationName}}", Configure.applicationName);
                    errorMessage = errorMessage.Replace("{{UserData.userDataPath}}", userDataPath);

                    throw new AuthDeniedException(errorMessage);
                }
            }
            return fs;
        }

        FileMode GetFileMode(FileAccess fileAccess)
        {
            // Both modes use OpenOrCreate, so neither reading nor writing fails on a missing file.
            if (fileAccess == FileAccess.ReadWrite) return FileMode.OpenOrCreate;
            else if (fileAccess == FileAccess.Read) return FileMode.OpenOrCreate;
            throw new InvalidOperationException("Unexpected fileAccess to determine FileMode");
        }

        FileShare GetFileShare(FileAccess fileAccess)
        {
            // A writer shuts out every other open. A reader lets other readers in but keeps
            // writers out.
            if (fileAccess == FileAccess.ReadWrite) return FileShare.None;
            else if (fileAccess == FileAccess.Read) return FileShare.Read;
            throw new InvalidOperationException("Unexpected fileAccess to determine FileShare");
        }

        Dictionary<string, string> Load(StreamReader sr)
        {
            Dictionary<string, string> obj = null;
            try
            {
                var text = LoadRaw(sr);
                var ser = new JavaScriptSerializer();
                // If the file holds invalid JSON, the error is logged and an empty dictionary is
                // used, and a later Set overwrites the bad content.
                obj = ser.Deserialize<Dictionary<string, string>>(text);
            }
            catch (Exception exc)
            {
                log.LogError("Exception " + exc.Message + " reading JSON. Resetting to empty.");
                obj = null;
            }
            if (obj == null)
            {
                obj = new Dictionary<string, string>();
            }

            return obj;
        }

        string LoadRaw(StreamReader sr)
        {
            return sr.ReadToEnd();
        }

        void Save(Func<IDictionary<string, string>, IDictionary<string, string>> transformer)
        {
            // The cache is cleared before writing, so a failed write cannot leave stale data
            // marked as current.
            cachedData = null;
            cachedFileStats = null;

            FileStream fs = null;
            try
            {
                fs = Open(FileAccess.ReadWrite);
                using (var sr = new StreamReader(fs))
                using (var sw = new StreamWriter(fs))
                {
                    // The reader and writer share fs and own it from here on. Disposing the writer
                    // flushes it and closes the file.
                    fs = null;
                    var obj = transformer(Load(sr));
                    if (obj != null)
                    {
                        // Rewinds the shared stream so the new JSON is written from the start,
                        // over the old content.
                        sr.BaseStream.Seek(0, SeekOrigin.Begin);
                        var ser = new JavaScriptSerializer();
                        var text = ser.Serialize(obj);
                        SaveRaw(text, sw);
                    }
                }
            }
            finally
            {
                if (fs != null)
                {
                    fs.Dispose();
                    fs = null;
                }
            }
        }

        void SaveRaw(string rawData, StreamWriter sw)
        {
            sw.Write(rawData);
            // Cuts the file at the writer's stream position, so old bytes beyond it are dropped.
            // Text still buffered in the writer is written when it is disposed.
            sw.BaseStream.SetLength(sw.BaseStream.Position);
        }
    }
}
