/*
 * Lets processes of one user on one machine share a login. For each process id it keeps a group of
 * "activelogin-<field>:<pid>" entries in UserData (username, email, jwt, login ticks, process
 * name, start ticks), sealed by two chained PBKDF2 hashes mixing in the machine GUID and pid.
 * SaveLogin or InheritLogin write this process's group and remove it at exit.
 * IsAlreadyAuthenticated first takes any group handed down through an environment variable, offers
 * other processes' groups to AsyncProcessRespondingTester, waits briefly, then accepts the first
 * responding process whose hashes verify, whose identity still matches and whose login is newer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;

namespace CyvaVio.Authenticator.Desktop
{
    internal class SingleSignOn
    {
        private UserData userData;
        /// <summary>
        /// Newest login time, in UTC ticks, that this process has written through SaveLogin or
        /// InheritLogin. It is static, so every instance in the process shares it. Another
        /// process's group counts only if its ticks are strictly greater: with this at T, a group
        /// at T is rejected and one at T+1 is accepted. While it is still 0, any positive ticks
        /// pass.
        /// </summary>
        private static long greatestAuthenticationUtcTimeTicks;
        private static readonly Log log = new Log(typeof(SingleSignOn));
        /// <summary>
        /// Never null, because the constructor throws otherwise, so IsAlreadyAuthenticated reads
        /// SkipSingleSignOn without a check.
        /// </summary>
        private ConfigurationBundle Configure { get; }

        public SingleSignOn(UserData userData, ConfigurationBundle configurationBundle)
        {
            if (configurationBundle == null)
            {
                throw new ArgumentNullException(nameof(configurationBundle));
            }

            this.userData = userData;
            Configure = configurationBundle;
        }

        /// <summary>
        /// The Init and Shutdown methods do the same thing: both clear
        /// AsyncProcessRespondingTester.
        /// </summary>
        public static void AsyncProcessRespondingTesterInit()
        {
            AsyncProcessRespondingTester.Clear();
        }

        public static void AsyncProcessRespondingTesterShutdown()
        {
            AsyncProcessRespondingTester.Clear();
        }

        /// <summary>
        /// The outs are reset to empty first. On true they hold the data
        /// AsyncProcessRespondingTester returned for the accepted process. On false they may still
        /// hold values from a candidate that was rejected later. Any exception, such as malformed
        /// environment or hash data, is logged and reported as false.
        /// </summary>
        public bool IsAlreadyAuthenticated(out string username, out string email, out string jwt)
        {
            username = string.Empty;
            email = string.Empty;
            jwt = string.Empty;

            if (Configure.SkipSingleSignOn)
            {
                log.LogInfo("Configured to skip SSO check");
                return false;
            }

            try
            {
                // Runs before the scan, so a group inherited for this process id is already in
                // UserData. The result tells the scan whether this process's own group may count
                // as a candidate.
                bool environmentInherited = EnvVar.Inherit(userData);

                // The wait is skipped when no candidate was registered, so there is no delay when
                // no other logged-in process is recorded.
                if (FindCandidateSingleSignOnProcesses(environmentInherited))
                {
                    // block 50ms for an answer
                    AsyncProcessRespondingTester.WaitForProcessUpdated(Constants.SingleSignOnProcessUpdatedMaxWaitMilliseconds);
                }

                if (FindActualSingleSignOnProcesses(out username, out email, out jwt))
                {
                    return true;
                }
            }
            catch (Exception x)
            {
                log.LogError("Exception " + x.Message + " occurred");
            }
            return false;
        }

        /// <summary>
        /// Walks every "activelogin-hash:&lt;pid&gt;" key, with the prefix matched
        /// case-insensitively, and registers each live process that has a username and email as a
        /// candidate. This process's own group is used only when it came from the environment.
        /// Groups whose process is gone, or whose name or start time no longer match, are deleted
        /// here. This also clears groups left by processes that ended without running their exit
        /// handler. Returns whether any candidate was registered.
        /// </summary>
        private bool FindCandidateSingleSignOnProcesses(bool environmentInherited)
        {
            bool candidateFound = false;

            foreach (string key in userData.All().Keys)
            {
                if (key.StartsWith("activelogin-hash:", StringComparison.InvariantCultureIgnoreCase) && ExtractPid(key, "activelogin-hash:", out int processId))
                {
                    log.LogInfo("Checking single sign on key " + key);

                    if (IsThisProcess(processId))
                    {
                        if (!environmentInherited)
                        {
                            log.LogInfo($"{key}:{processId} represents this process, but not from environment inherited data, skipping");
                            continue;
                        }
                        else
                        {
                            log.LogInfo($"{key}:{processId} represents this process from environment inherited data");
                        }
                    }

                    // IsProcessRunning also fails when a pid has been reused. If pid 1234 was
                    // recorded with one start time and now belongs to a process started later, the
                    // start ticks differ and the group is removed.
                    if (!IsProcessRunning(processId))
                    {
                        log.LogInfo($"{processId} is not running, removing (IsProcessRunning)");
                        RemoveOldSingleSignOnKey(processId);
                        continue;
                    }

                    // No hash is checked yet; FindActualSingleSignOnProcesses verifies the hashes,
                    // and only for processes that respond.
                    if (GetSingleSignOnData(processId, out string username, out string email, out string jwt))
                    {
                        log.LogInfo($"Single sign on process Id {processId} is a potential match, passed to AsyncProcessRespondingTester");
                        AsyncProcessRespondingTester.AddCandidateProcessId(processId, username, email, jwt);
                        candidateFound = true;
                    }
                }
            }

            return candidateFound;
        }

        /// <summary>
        /// For each process AsyncProcessRespondingTester reports as responding, takes its data and
        /// then re-checks the group in UserData. The group must still exist, both hashes must
        /// verify, the process must still match, and its login must be newer than this process's
        /// newest. The first process that passes all checks wins. A failed hash or process check
        /// also marks the process unusable, while a missing group or an old login only drops the
        /// candidate.
        /// </summary>
        private bool FindActualSingleSignOnProcesses(out string username, out string email, out string jwt)
        {
            username = string.Empty;
            email = string.Empty;
            jwt = string.Empty;

            foreach (int processId in AsyncProcessRespondingTester.RespondingProcessIds())
            {
                log.LogInfo($"Single sign on process Id {processId} was found to be Responding");
                if (AsyncProcessRespondingTester.TryGetRespondingProcessData(processId, out username, out email, out jwt))
                {
                    log.LogInfo($"Single sign on process Id {processId} successful");

                    // The values read here are thrown away: the call only confirms the group still
                    // has a username and email, and the outs keep the tester's data.
                    if (!GetSingleSignOnData(processId, out string ignoreUsername, out string ignoreEmail, out string ignoreJwt))
                    {
                        log.LogInfo($"{processId} is not in user data");
                        AsyncProcessRespondingTester.RemoveCandidateProcessId(processId);
                        continue;
                    }

                    if (!IsValidHash(processId))
                    {
                        log.LogInfo($"{processId} is unexpected, removing (IsValidHash)");
                        RemoveOldSingleSignOnKey(processId);
                        AsyncProcessRespondingTester.MarkProcessUnusable(processId);
                        continue;
                    }

                    if (!IsProcessRunning(processId))
                    {
                        log.LogInfo($"{processId} is unexpected, removing (IsProcessRunning)");
                        RemoveOldSingleSignOnKey(processId);
                        AsyncProcessRespondingTester.MarkProcessUnusable(processId);
                        continue;
                    }

                    if (!IsWithinAuthenticationTimeWindow(processId))
                    {
                        log.LogInfo($"{processId} is outside of the authentication time window, removing");
                        RemoveOldSingleSignOnKey(processId);
                        AsyncProcessRespondingTester.RemoveCandidateProcessId(processId);
                        continue;
                    }

                    return true;
                }
            }

            return false;
        }

        private bool IsThisProcess(int processId)
        {
            return processId == ThisProcessId();
        }

        /// <summary>
        /// Deletes this process's whole group of eight entries. The same key list appears in
        /// RemoveOldSingleSignOnKey and in the exit handlers of SaveLogin and InheritLogin. A field
        /// added to the group must be added in all four places, or its entry outlives the others.
        /// </summary>
        public void RemoveThisSingleSignOnKey()
        {
            string userKeySuffix = Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture);
            userData.Remove("activelogin-username:" + userKeySuffix);
            userData.Remove("activelogin-email:" + userKeySuffix);
            userData.Remove("activelogin-jwt:" + userKeySuffix);
            userData.Remove("activelogin-utctimeticks:" + userKeySuffix);
            userData.Remove("activelogin-hash:" + userKeySuffix);
            userData.Remove("activelogin-processname:" + userKeySuffix);
            userData.Remove("activelogin-processstarttimeticks:" + userKeySuffix);
            userData.Remove("activelogin-v267hash:" + userKeySuffix);
        }

        /// <summary>
        /// Stores this process's group in the environment variable for processes started from this
        /// one, valid for durationMilliseconds; see EnvVar.Persist.
        /// </summary>
        public void EnvVarPersist(int durationMilliseconds)
        {
            EnvVar.Persist(userData, durationMilliseconds);
        }

        /// <summary>
        /// Rebuilds the key string from the stored ticks, username, email and jwt together with the
        /// pid and machine GUID, and checks it against the stored "activelogin-hash". Editing any
        /// stored field, or copying the group under another pid or onto another machine, makes the
        /// check fail. The jwt may be empty here, unlike in HashProcessEntry(UserData, int). A
        /// stored hash with malformed base64 throws from PBKDF2.Verify instead of returning false.
        /// </summary>
        private bool IsValidHash(int processId)
        {
            log.LogInfo($"IsValidHash called for changes on {DateTime.Now}");

            string userKeySuffix = processId.ToString(CultureInfo.InvariantCulture);

            string utcTicksString = userData.Get("activelogin-utctimeticks:" + userKeySuffix);
            if (!long.TryParse(utcTicksString, out long utcTicks))
            {
                log.LogInfo("IsValidHash::long.TryParse " + utcTicksString + " failed, return false");
                return false;
            }

            string username = userData.Get("activelogin-username:" + userKeySuffix);
            if (username.Length == 0)
            {
                log.LogInfo("IsValidHash::username activelogin-username:" + userKeySuffix + " failed, return false");
                return false;
            }

            string email = userData.Get("activelogin-email:" + userKeySuffix);
            if (email.Length == 0)
            {
                log.LogInfo("IsValidHash::email activelogin-email:" + userKeySuffix + " failed, return false");
                return false;
            }

            string jwt = userData.Get("activelogin-jwt:" + userKeySuffix);
            string actualHash = userData.Get("activelogin-hash:" + userKeySuffix);
            log.LogInfo("IsValidHash::actualHash " + actualHash);

            string hashKey = HashKey(utcTicks, username, email, jwt, processId);
            log.LogInfo("IsValidHash hashKey=(redacted for security)");

            if (!PBKDF2.Verify(hashKey, actualHash))
            {
                log.LogInfo("IsValidHash::HashProcessEntry failed, return false");
                return false;
            }

            // Reached only after the first hash verifies, because the V267 hash is computed over
            // the first hash's stored text.
            return IsValidV267HashIfPresent(processId);
        }

        /// <summary>
        /// A group with none of the three V267 entries passes. Once any one of them is present, the
        /// name, start ticks and first hash must all be readable and the V267 hash must verify. For
        /// example, a group with a process name but no start ticks fails the TryParse and returns
        /// false.
        /// </summary>
        private bool IsValidV267HashIfPresent(int pid)
        {
            log.LogInfo($"IsValidV267HashIfPresent called for changes on {DateTime.Now}");

            string userKeySuffix = pid.ToString(CultureInfo.InvariantCulture);

            string processNameKey = "activelogin-processname:" + userKeySuffix;
            string processStartTimeTicksKey = "activelogin-processstarttimeticks:" + userKeySuffix;
            string v267HashKey = "activelogin-v267hash:" + userKeySuffix;
            string hashValueKey = "activelogin-hash:" + userKeySuffix;

            if (!userData.All().ContainsKey(processNameKey) && !userData.All().ContainsKey(processStartTimeTicksKey) && !userData.All().ContainsKey(v267HashKey))
            {
                log.LogInfo("IsValidV267HashIfPresent missing V267 keys, return true");
                return true;
            }

            string v267processName = userData.Get(processNameKey);
            if (string.IsNullOrEmpty(v267processName))
            {
                log.LogInfo("IsValidV267HashIfPresent::v267processName " + processNameKey + " failed, return false");
                return false;
            }

            string processStartTimeTicksValue = userData.Get(processStartTimeTicksKey);
            if (!long.TryParse(processStartTimeTicksValue, out long v267processStartTimeTicks))
            {
                log.LogInfo("IsValidV267HashIfPresent::long.TryParse " + processStartTimeTicksValue + " failed, return false");
                return false;
            }

            string hashValue = userData.Get(hashValueKey);
            if (string.IsNullOrEmpty(hashValue))
            {
                log.LogInfo("IsValidV267HashIfPresent::hashValue " + hashValueKey + " failed, return false");
                return false;
            }

            string actualV267Hash = userData.Get(v267HashKey);
            log.LogInfo("IsValidV267HashIfPresent::actualV267Hash " + actualV267Hash);

            // The key contains the stored "activelogin-hash" text, so replacing that text, even
            // with another valid hash, breaks this check.
            string v267Key = HashV267Key(v267processName, v267processStartTimeTicks, hashValue, pid);
            log.LogInfo("IsValidV267HashIfPresent v267HashKey=(redacted for security, HashProcessEntry is embedded)");

            if (!PBKDF2.Verify(v267Key, actualV267Hash))
            {
                log.LogInfo("IsValidV267HashIfPresent::HashProcessEntry failed, return false");
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Process.GetProcessById throws when no process has that id, and reading StartTime can
        /// throw for a process this user may not inspect. The catch turns both into false, so the
        /// group is treated as gone. When a name or start ticks are stored, they must equal the
        /// live process's values; without them only the pid's existence is checked.
        /// </summary>
        private bool IsProcessRunning(int processId)
        {
            try
            {
                Process p = Process.GetProcessById(processId);

                if (p == null)
                {
                    return false;
                }

                string userKeySuffix = processId.ToString(CultureInfo.InvariantCulture);

                string v267processName = userData.Get("activelogin-processname:" + userKeySuffix);
                if (!string.IsNullOrEmpty(v267processName) && v267processName != p.ProcessName)
                {
                    log.LogInfo($"IsProcessRunning: Process {processId} named {p?.ProcessName} does not match {v267processName}, returning false");
                    return false;
                }

                string v267processStartTimeTicksValue = userData.Get("activelogin-processstarttimeticks:" + userKeySuffix);
                long v267processStartTimeTicks = 0;
                if (!string.IsNullOrEmpty(v267processStartTimeTicksValue) && long.TryParse(v267processStartTimeTicksValue, out v267processStartTimeTicks))
                {
                    // Both sides are Process.StartTime ticks in local time, as
                    // ThisProcessStartTimeTicks writes them, so they compare in the same terms.
                    if (v267processStartTimeTicks != p.StartTime.Ticks)
                    {
                        log.LogInfo($"IsProcessRunning: Process {processId} start {p?.StartTime.Ticks} does not match {v267processStartTimeTicks}, returning false");
                        return false;
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Removes the same eight keys as RemoveThisSingleSignOnKey, but for another process's id.
        /// </summary>
        private void RemoveOldSingleSignOnKey(int processId)
        {
            string userKeySuffix = processId.ToString(CultureInfo.InvariantCulture);
            userData.Remove("activelogin-username:" + userKeySuffix);
            userData.Remove("activelogin-email:" + userKeySuffix);
            userData.Remove("activelogin-jwt:" + userKeySuffix);
            userData.Remove("activelogin-utctimeticks:" + userKeySuffix);
            userData.Remove("activelogin-hash:" + userKeySuffix);
            userData.Remove("activelogin-processname:" + userKeySuffix);
            userData.Remove("activelogin-processstarttimeticks:" + userKeySuffix);
            userData.Remove("activelogin-v267hash:" + userKeySuffix);
        }

        /// <summary>
        /// Unreadable ticks fail the window. The comparison is strict, so a group stamped at the
        /// same tick as this process's newest login is not accepted.
        /// </summary>
        private bool IsWithinAuthenticationTimeWindow(int processId)
        {
            string userKeySuffix = processId.ToString(CultureInfo.InvariantCulture);

            string utcTicksString = userData.Get("activelogin-utctimeticks:" + userKeySuffix);
            if (!long.TryParse(utcTicksString, out long utcTicks))
            {
                return false;
            }

            return utcTicks > greatestAuthenticationUtcTimeTicks;
        }

        /// <summary>
        /// True when the username and email are non-empty; the jwt is returned as stored and may be
        /// empty.
        /// </summary>
        private bool GetSingleSignOnData(int processId, out string username, out string email, out string jwt)
        {
            string userKeySuffix = processId.ToString(CultureInfo.InvariantCulture);

            username = userData.Get("activelogin-username:" + userKeySuffix);
            email = userData.Get("activelogin-email:" + userKeySuffix);
            jwt = userData.Get("activelogin-jwt:" + userKeySuffix);

            return username.Length > 0 && email.Length > 0;
        }

        /// <summary>
        /// For "activelogin-hash:4321" and the prefix "activelogin-hash:" this yields 4321. A key
        /// no longer than the prefix returns false before Substring, and a non-numeric suffix fails
        /// TryParse. The prefix text itself is not compared here; callers check it first.
        /// </summary>
        private bool ExtractPid(string userDataKey, string userDataKeyPrefix, out int pid)
        {
            pid = 0;

            if (userDataKey.Length <= userDataKeyPrefix.Length)
            {
                return false;
            }

            return int.TryParse(userDataKey.Substring(userDataKeyPrefix.Length), out pid);
        }

        /// <summary>
        /// Records a fresh login for this process. It writes the group stamped with the current UTC
        /// time, raises greatestAuthenticationUtcTimeTicks so older logins of other processes stop
        /// being accepted here, then seals the group with both hashes.
        /// </summary>
        public void SaveLogin(string username, string email, string jwt)
        {
            string userKeySuffix = ThisProcessId().ToString(CultureInfo.InvariantCulture);

            long utcTicks = DateTime.Now.ToUniversalTime().Ticks;

            userData.Set("activelogin-username:" + userKeySuffix, username);
            userData.Set("activelogin-email:" + userKeySuffix, email);
            userData.Set("activelogin-jwt:" + userKeySuffix, jwt);
            userData.Set("activelogin-utctimeticks:" + userKeySuffix, utcTicks.ToString(CultureInfo.InvariantCulture));
            greatestAuthenticationUtcTimeTicks = Math.Max(greatestAuthenticationUtcTimeTicks, utcTicks);

            // The first hash must be computed and stored before the V267 hash, which takes its
            // text as input.
            string hashValue = HashProcessEntry(utcTicks, username, email, jwt, ThisProcessId());
            userData.Set("activelogin-hash:" + userKeySuffix, hashValue);

            // V267 hash
            string processName = ThisProcessName();

            long processStartTimeTicks = ThisProcessStartTimeTicks();
            userData.Set("activelogin-processname:" + userKeySuffix, processName);
            userData.Set("activelogin-processstarttimeticks:" + userKeySuffix, processStartTimeTicks.ToString(CultureInfo.InvariantCulture));
            userData.Set("activelogin-v267hash:" + userKeySuffix, HashV267ProcessEntry(processName, processStartTimeTicks, hashValue, ThisProcessId()));
            // Removes this process's group when the process exits normally. ProcessExit is not
            // raised when a process is killed, and such groups stay until a later scan finds the
            // process gone. Each call adds another handler, and all of them remove the same keys.
            AppDomain.CurrentDomain.ProcessExit += (o, e) =>
            {
                userData.Remove("activelogin-username:" + userKeySuffix);
                userData.Remove("activelogin-email:" + userKeySuffix);
                userData.Remove("activelogin-jwt:" + userKeySuffix);
                userData.Remove("activelogin-utctimeticks:" + userKeySuffix);
                userData.Remove("activelogin-hash:" + userKeySuffix);
                userData.Remove("activelogin-processname:" + userKeySuffix);
                userData.Remove("activelogin-processstarttimeticks:" + userKeySuffix);
                userData.Remove("activelogin-v267hash:" + userKeySuffix);
            };
        }

        /// <summary>
        /// Copies a login this process was given into its own group. It does so only when some
        /// valid, running group (this process's own included) has the same username and email; the
        /// jwt is not compared. The new group is stamped with the newest matching login time, not
        /// the current time: for matches at ticks 500 and 700 it gets 700. With no match, nothing
        /// is written.
        /// </summary>
        public void InheritLogin(string username, string email, string jwt)
        {
            string userKeySuffix;

            long bestUtcTicks = 0;
            foreach (string key in userData.All().Keys)
            {
                if (!key.StartsWith("activelogin-hash:", StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }

                if (!ExtractPid(key, "activelogin-hash:", out int processId))
                {
                    continue;
                }

                // The hash and process checks come first, so tampered or stale groups cannot lend
                // their time. A malformed stored hash throws from IsValidHash, and nothing here
                // catches it.
                if (!IsValidHash(processId) || !IsProcessRunning(processId))
                {
                    continue;
                }

                userKeySuffix = processId.ToString(CultureInfo.InvariantCulture);

                if (username != userData.Get("activelogin-username:" + userKeySuffix) || email != userData.Get("activelogin-email:" + userKeySuffix))
                {
                    continue;
                }

                string utcTicksString = userData.Get("activelogin-utctimeticks:" + userKeySuffix);
                if (!long.TryParse(utcTicksString, out long utcTicks))
                {
                    continue;
                }

                bestUtcTicks = Math.Max(utcTicks, bestUtcTicks);
            }

            // bestUtcTicks stays 0 when no group matched.
            if (bestUtcTicks != 0)
            {
                userKeySuffix = ThisProcessId().ToString(CultureInfo.InvariantCulture);
                userData.Set("activelogin-username:" + userKeySuffix, username);
                userData.Set("activelogin-email:" + userKeySuffix, email);
                userData.Set("activelogin-jwt:" + userKeySuffix, jwt);
                userData.Set("activelogin-utctimeticks:" + userKeySuffix, bestUtcTicks.ToString(CultureInfo.InvariantCulture));
                greatestAuthenticationUtcTimeTicks = Math.Max(greatestAuthenticationUtcTimeTicks, bestUtcTicks);

                string hashValue = HashProcessEntry(bestUtcTicks, username, email, jwt, ThisProcessId());
                userData.Set("activelogin-hash:" + userKeySuffix, hashValue);

                // V267 hash
                string processName = ThisProcessName();
                long processStartTimeTicks = ThisProcessStartTimeTicks();
                userData.Set("activelogin-processname:" + userKeySuffix, processName);
                userData.Set("activelogin-processstarttimeticks:" + userKeySuffix, processStartTimeTicks.ToString(CultureInfo.InvariantCulture));
                userData.Set("activelogin-v267hash:" + userKeySuffix, HashV267ProcessEntry(processName, processStartTimeTicks, hashValue, ThisProcessId()));

                // The lambda captures the userKeySuffix variable. By this point it holds this
                // process's id and is not reassigned, so the handler removes this process's keys.
                AppDomain.CurrentDomain.ProcessExit += (o, e) =>
                {
                    userData.Remove("activelogin-username:" + userKeySuffix);
                    userData.Remove("activelogin-email:" + userKeySuffix);
                    userData.Remove("activelogin-jwt:" + userKeySuffix);
                    userData.Remove("activelogin-utctimeticks:" + userKeySuffix);
                    userData.Remove("activelogin-hash:" + userKeySuffix);
                    userData.Remove("activelogin-processname:" + userKeySuffix);
                    userData.Remove("activelogin-processstarttimeticks:" + userKeySuffix);
                    userData.Remove("activelogin-v267hash:" + userKeySuffix);
                };
            }
        }

        /// <summary>
        /// Joins the fields as "&lt;ticks&gt;|&lt;machine
        /// GUID&gt;|&lt;pid&gt;|&lt;username&gt;|&lt;email&gt;|&lt;jwt&gt;". Writing
        /// (HashProcessEntry) and checking (IsValidHash) both build the key here, so the order
        /// stays the same on both sides.
        /// </summary>
        private static string HashKey(long utcTicks, string username, string email, string jwt, int pid)
        {
            return $"{utcTicks}|{MachineGuid.Get()}|{pid}|{username}|{email}|{jwt}";
        }

        /// <summary>
        /// Reads the group for pid from UserData. It returns an empty string when the ticks,
        /// username, email or jwt are missing, or when the ticks don't parse. EnvVar.Inherit stores
        /// that result as is, and an empty stored hash makes PBKDF2.Verify return false, so an
        /// incomplete inherited group never validates.
        /// </summary>
        internal static string HashProcessEntry(UserData userData, int pid)
        {
            string userKeySuffix = pid.ToString(CultureInfo.InvariantCulture);

            string utcTicksString = userData.Get("activelogin-utctimeticks:" + userKeySuffix);

            string username = userData.Get("activelogin-username:" + userKeySuffix);

            string email = userData.Get("activelogin-email:" + userKeySuffix);

            string jwt = userData.Get("activelogin-jwt:" + userKeySuffix);

            if (string.IsNullOrEmpty(utcTicksString) || !long.TryParse(utcTicksString, out long utcTicks) || string.IsNullOrEmpty(username) || string.IsNullOrEmpty(email) || string.IsNullOrEmpty(jwt))
            {
                log.LogInfo("HashProcessEntry: missing keys, returning string.Empty");
                return string.Empty;
            }

            return HashProcessEntry(utcTicks, username, email, jwt, pid);
        }

        /// <summary>
        /// PBKDF2.HashPassword uses a random salt, so two calls with the same fields return
        /// different text. Compare through PBKDF2.Verify, not by string equality.
        /// </summary>
        internal static string HashProcessEntry(long utcTicks, string username, string email, string jwt, int pid)
        {
            return PBKDF2.HashPassword(HashKey(utcTicks, username, email, jwt, pid));
        }

        /// <summary>
        /// Joins the fields as "&lt;process name&gt;|&lt;machine GUID&gt;|&lt;pid&gt;|&lt;start
        /// ticks&gt;|&lt;first hash text&gt;". Writing and checking both build the key here.
        /// </summary>
        private static string HashV267Key(string processName, long processStartTimeTicks, string hashProcessEntry, int pid)
        {
            return $"{processName}|{MachineGuid.Get()}|{pid}|{processStartTimeTicks}|{hashProcessEntry}";
        }

        /// <summary>
        /// Follows the same pattern as HashProcessEntry(UserData, int): it returns an empty string
        /// when the name, start ticks or first hash is missing or cannot be parsed.
        /// </summary>
        internal static string HashV267ProcessEntry(UserData userData, int pid)
        {
            string userKeySuffix = pid.ToString(CultureInfo.InvariantCulture);

            string processName = userData.Get("activelogin-processname:" + userKeySuffix);

            string v267processStartTimeTicksValue = userData.Get("activelogin-processstarttimeticks:" + userKeySuffix);

            string hashValue = userData.Get("activelogin-hash:" + userKeySuffix);

            if (string.IsNullOrEmpty(processName) || string.IsNullOrEmpty(v267processStartTimeTicksValue)
                || !long.TryParse(v267processStartTimeTicksValue, out long processStartTimeTicks) || string.IsNullOrEmpty(hashValue))
            {
                log.LogInfo("HashV267ProcessEntry: missing keys, returning string.Empty");
                return string.Empty;
            }

            return HashV267ProcessEntry(processName, processStartTimeTicks, hashValue, pid);
        }

        internal static string HashV267ProcessEntry(string processName, long processStartTimeTicks, string hashProcessEntry, int pid)
        {
            return PBKDF2.HashPassword(HashV267Key(processName, processStartTimeTicks, hashProcessEntry, pid));
        }

        internal static int ThisProcessId()
        {
            return Process.GetCurrentProcess().Id;
        }

        internal static string ThisProcessName()
        {
            return Process.GetCurrentProcess().ProcessName ?? string.Empty;
        }

        /// <summary>
        /// Returns local-time ticks of Process.StartTime, the same form IsProcessRunning compares
        /// against.
        /// </summary>
        internal static long ThisProcessStartTimeTicks()
        {
            return Process.GetCurrentProcess().StartTime.Ticks;
        }

        /// <summary>
        /// Hands this process's group to processes started from it through one environment
        /// variable. Persist writes a base64 JSON map of the group with the pid replaced by '*',
        /// plus an expiry and a SHA-256 check value. Inherit validates that map, rewrites the keys
        /// for its own pid and reseals the group with fresh hashes.
        /// </summary>
        private static class EnvVar
        {
            public static bool Inherit(UserData userData)
            {
                string serialized = Environment.GetEnvironmentVariable("CyvaVio.Authenticator.Desktop:SingleSignOn:Persisted");

                // The variable is cleared as soon as it is read, so the first check in this
                // process consumes it. Processes this one starts do not inherit it unless Persist
                // writes it again. Setting an empty string removes the variable.
                Environment.SetEnvironmentVariable("CyvaVio.Authenticator.Desktop:SingleSignOn:Persisted", string.Empty);

                if (string.IsNullOrEmpty(serialized))
                {
                    return false;
                }

                log.LogInfo("Checking inheritance on SSO environment variable (" + serialized.Length + " characters)");

                IDictionary<string, string> data = Deserialize(serialized);

                // The check value is recomputed over all other entries together with this
                // process's user name and machine GUID. Data written under another user name or on
                // another machine, or edited after writing, is rejected.
                if (!data.TryGetValue("sso.envvar-hash", out string actualHash) ||
                    string.IsNullOrEmpty(actualHash) ||
                    Hash(data) != actualHash)
                {
                    log.LogInfo("Unexpected data");
                    return false;
                }

                long eolUtcTicks = 0;
                if (!data.TryGetValue("sso.envvar-eolUtcTicks", out string actualEolUtcTicks) || !long.TryParse(actualEolUtcTicks, out eolUtcTicks))
                {
                    log.LogInfo("No lifetime");
                    return false;
                }

                // The expiry comes from Persist as UTC ticks; past it the data is ignored,
                // although the variable has already been cleared above.
                DateTime dtEol = new DateTime(eolUtcTicks, DateTimeKind.Utc);
                if (DateTime.UtcNow > dtEol)
                {
                    log.LogInfo($"Data past end of life {dtEol}");
                    return false;
                }

                string userKeySuffix = ThisProcessId().ToString(CultureInfo.InvariantCulture);
                bool inherited = false;
                foreach (KeyValuePair<string, string> kv in data)
                {
                    // Keys look like "activelogin-email:*". For pid 4321 the last two characters
                    // ":*" are cut and the destination becomes "activelogin-email:4321".
                    if (kv.Key.StartsWith("activelogin-") && kv.Key.EndsWith(":*"))
                    {
                        string destination = kv.Key.Substring(0, kv.Key.Length - ":".Length - "*".Length) + ":" + userKeySuffix;
                        string value = kv.Value;

                        // The carried hashes were bound to the writer's pid, so they are not
                        // copied. Both are recomputed below from the copied fields.
                        if (kv.Key.StartsWith("activelogin-hash:") || kv.Key.StartsWith("activelogin-v267hash:"))
                        {
                            continue;
                        }

                        // The carried start time belongs to the writing process, so this process's
                        // own start time is stored instead.
                        if (kv.Key.StartsWith("activelogin-processstarttimeticks:"))
                        {
                            value = ThisProcessStartTimeTicks().ToString(CultureInfo.InvariantCulture);
                        }

                        log.LogInfo("Inheriting '" + destination + "' from environment");
                        userData.Set(destination, value);
                        inherited = true;
                    }
                }

                if (inherited)
                {
                    // The first hash is written before the V267 hash is computed, because
                    // HashV267ProcessEntry reads it back from UserData. Either hash comes out
                    // empty when fields are missing, and the group then fails validation.
                    userData.Set("activelogin-hash:" + userKeySuffix, HashProcessEntry(userData, ThisProcessId()));
                    userData.Set("activelogin-v267hash:" + userKeySuffix, HashV267ProcessEntry(userData, ThisProcessId()));
                }

                return inherited;
            }

            /// <summary>
            /// Collects this process's group, adds an expiry durationMilliseconds from now and a
            /// check value, and stores the result in the variable that Inherit reads.
            /// </summary>
            public static void Persist(UserData userData, int durationMilliseconds)
            {
                log.LogInfo($"Writing SSO data to environment for inheritance within {durationMilliseconds} milliseconds");

                Dictionary<string, string> data = new Dictionary<string, string>();

                string thisProcessId = ThisProcessId().ToString(CultureInfo.InvariantCulture);
                foreach (KeyValuePair<string, string> kv in userData.All())
                {
                    // Matching ":" plus the pid keeps other pids out: for pid 4321,
                    // "activelogin-jwt:14321" does not end with ":4321". The suffix then becomes
                    // "*", so "activelogin-jwt:4321" turns into "activelogin-jwt:*".
                    if (kv.Key.StartsWith("activelogin-") && kv.Key.EndsWith(":" + thisProcessId))
                    {
                        string generalisedKey = kv.Key.Substring(0, kv.Key.Length - ":".Length - thisProcessId.Length) + ":" + '*';
                        log.LogInfo("Capturing " + generalisedKey);
                        data.Add(generalisedKey, kv.Value);
                    }
                }

                // With no group for this process, data stays empty and Serialize returns an empty
                // string, so the variable is cleared instead of carrying anything.
                if (data.Count != 0)
                {
                    // A millisecond is 10,000 ticks, and the 10000L literal makes the product a
                    // long. For example, 5000 ms puts the expiry 50,000,000 ticks after now.
                    string eolUtcTicks = (DateTime.UtcNow.Ticks + (durationMilliseconds * 10000L)).ToString(CultureInfo.InvariantCulture);
                    data.Add("sso.envvar-eolUtcTicks", eolUtcTicks);
                    log.LogInfo("End of life is " + eolUtcTicks + " ticks");

                    // Added last so the check value covers the expiry; Hash skips this key itself.
                    data.Add("sso.envvar-hash", Hash(data));
                }

                string serialized = Serialize(data);

                try
                {
                    log.LogInfo("Setting environment variable (" + serialized.Length + " characters)");
                    Environment.SetEnvironmentVariable("CyvaVio.Authenticator.Desktop:SingleSignOn:Persisted", serialized);
                }
                catch (Exception x)
                {
                    // On failure the variable is cleared, so no older value remains for processes
                    // started later.
                    log.LogError("Setting environment variable failed, clearing. Message=" + x.Message);
                    try
                    {
                        Environment.SetEnvironmentVariable("CyvaVio.Authenticator.Desktop:SingleSignOn:Persisted", string.Empty);
                    }
                    catch (Exception y)
                    {
                        log.LogError("Clearing environment variable failed. Message=" + y.Message);
                    }
                }
            }

            /// <summary>
            /// Reverses Serialize, decoding base64 of UTF-8 JSON. Malformed base64 or JSON throws,
            /// and IsAlreadyAuthenticated catches that.
            /// </summary>
            private static IDictionary<string, string> Deserialize(string envVarSingleSignOnPersisted)
            {
                if (string.IsNullOrEmpty(envVarSingleSignOnPersisted))
                {
                    return new Dictionary<string, string>();
                }

                string serialized = Encoding.UTF8.GetString(Convert.FromBase64String(envVarSingleSignOnPersisted));
                JavaScriptSerializer jss = new JavaScriptSerializer();
                return jss.Deserialize<Dictionary<string, string>>(serialized);
            }

            private static string Serialize(IDictionary<string, string> data)
            {
                // An empty map gives an empty string instead of an encoded "{}", and Inherit
                // treats an empty value as no data.
                if (data.Count == 0)
                {
                    return string.Empty;
                }

                JavaScriptSerializer jss = new JavaScriptSerializer();
                string serialized = jss.Serialize(data);

                return Convert.ToBase64String(Encoding.UTF8.GetBytes(serialized));
            }

            /// <summary>
            /// Computes SHA-256 over a fixed string, Environment.UserName, the machine GUID, and
            /// every key and value except the check value itself. Entries are sorted by key, so the
            /// order of the dictionary doesn't matter. Returns 64 lowercase hex characters, the
            /// form that Inherit compares as text.
            /// </summary>
            private static string Hash(IDictionary<string, string> data)
            {
                byte[] bytes = Encoding.UTF8.GetBytes("616628830E604EA6864E27519D716131");

                byte[] environmentUserNameBytes = Encoding.UTF8.GetBytes(Environment.UserName);
                bytes = bytes.Concat(environmentUserNameBytes).ToArray();

                byte[] machineGuidBytes = Encoding.UTF8.GetBytes(MachineGuid.Get().ToString());
                bytes = bytes.Concat(machineGuidBytes).ToArray();

                foreach (KeyValuePair<string, string> kv in data.OrderBy(kv => kv.Key))
                {
                    // don't include hash in hash!
                    if (kv.Key != "sso.envvar-hash")
                    {
                        byte[] kvkBytes = Encoding.UTF8.GetBytes(kv.Key);
                        bytes = bytes.Concat(kvkBytes).ToArray();

                        byte[] kvvBytes = Encoding.UTF8.GetBytes(kv.Value);
                        bytes = bytes.Concat(kvvBytes).ToArray();
                    }
                }

                SHA256 sha256 = SHA256.Create();
                StringBuilder sb = new StringBuilder();
                foreach (byte b in sha256.ComputeHash(bytes))
                {
                    sb.Append(b.ToString("x2"));
                }

                return sb.ToString();
            }
        }
    }
}
