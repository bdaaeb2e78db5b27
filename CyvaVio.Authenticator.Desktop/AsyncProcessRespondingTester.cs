/*
 * Keeps a table of candidate process IDs, each with a username, email and jwt, and sorts them into
 * responding or not responding on one background task. Adding a candidate starts that task if it
 * has not started yet and wakes it through processesAddedOrRemoved. The task then tests every
 * entry still marked Unknown and signals processAsyncUpdated after each status it writes. Callers
 * can wait on that signal, then read the Responding and NotResponding ID lists or fetch the stored
 * data of a responding process. An entry marked Unusable drops out of both lists.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace CyvaVio.Authenticator.Desktop
{
    internal static class AsyncProcessRespondingTester
	{
		private enum ProcessStatus
		{
			Unknown,
			Responding,
			NotResponding,
			Unusable
		}

		/// <summary>
		/// Held as a struct, so each status change copies an entry, edits the copy and swaps it
		/// back with TryUpdate.
		/// </summary>
		private struct ProcessData
		{
			public ProcessStatus status;
			public string username;
			public string email;
            public string jwt;
        }

		private static readonly ConcurrentDictionary<int, ProcessData> processes = new ConcurrentDictionary<int, ProcessData>();
		/// <summary>
		/// Auto-reset: several Set calls before the tester wakes collapse into one wake-up. That is
		/// enough because each wake-up rescans every key.
		/// </summary>
		private static readonly AutoResetEvent processesAddedOrRemoved = new AutoResetEvent(false);
		private static readonly AutoResetEvent processAsyncUpdated = new AutoResetEvent(false);
		private static Task processRespondingTesterTask = null;

		public static void Clear()
		{
			GuaranteeTaskLaunched();
			processes.Clear();
			processesAddedOrRemoved.Set();
			// Resetting drops any update signal that was raised for the entries just removed.
			processAsyncUpdated.Reset();
		}

		public static void RemoveCandidateProcessId(int processId)
		{
			if (processes.TryRemove(processId, out ProcessData data))
			{
				processesAddedOrRemoved.Set();
			}
		}

		public static void AddCandidateProcessId(int processId, string username, string email, string jwt)
		{
			GuaranteeTaskLaunched();
			if (processes.TryAdd(processId, new ProcessData
			{
				status = ProcessStatus.Unknown,
				username = username,
				email = email,
                jwt = jwt
			}))
			{
				processesAddedOrRemoved.Set();
			}
		}

		public static void MarkProcessUnusable(int processId)
		{
			if (processes.TryGetValue(processId, out ProcessData current))
			{
				ProcessData updated = current;
				updated.status = ProcessStatus.Unusable;
				// Applies only if the entry still equals the snapshot read above. An Unusable
				// entry is never tested again, because the tester only tests Unknown ones.
				processes.TryUpdate(processId, updated, current);
			}
		}

		public static ICollection<int> RespondingProcessIds()
		{
			List<int> ret = new List<int>();
			foreach (int processId in processes.Keys)
			{
				if (processes.TryGetValue(processId, out var data) && data.status == ProcessStatus.Responding)
				{
					ret.Add(processId);
				}
			}
			return ret;
		}

		public static ICollection<int> NotRespondingProcessIds()
		{
			List<int> ret = new List<int>();
			foreach (int processId in processes.Keys)
			{
				if (processes.TryGetValue(processId, out var data) && data.status == ProcessStatus.NotResponding)
				{
					ret.Add(processId);
				}
			}
			return ret;
		}

        public static bool TryGetRespondingProcessData(int processId, out string username, out string email, out string jwt)
        {
			if (processes.TryGetValue(processId, out var data) && data.status == ProcessStatus.Responding)
			{
				username = data.username;
				email = data.email;
                jwt = data.jwt;
                return true;
			}

			username = string.Empty;
			email = string.Empty;
            jwt = string.Empty;
            return false;
        }

		/// <summary>
		/// The wait result is discarded, so callers cannot tell a signal from a timeout and must
		/// query the lists again.
		/// </summary>
		public static void WaitForProcessUpdated(int millisecondsTimeout)
		{
			processAsyncUpdated.WaitOne(millisecondsTimeout);
		}

		private static void GuaranteeTaskLaunched()
		{
			if(processRespondingTesterTask == null)
			{
				processRespondingTesterTask = Task.Factory.StartNew(ProcessRespondingTester);
			}
		}

		private static void ProcessRespondingTester()
		{
			try
			{
				Thread.CurrentThread.Name = $"{Assembly.GetExecutingAssembly().GetName().Name}: {MethodBase.GetCurrentMethod().Name}";
			}
			catch { }

			while (true)
			{
				if (processesAddedOrRemoved.WaitOne())
				{
					foreach (int processId in processes.Keys)
					{
						if (processes.TryGetValue(processId, out var data) && data.status == ProcessStatus.Unknown)
						{
							ProcessRespondingTest(processId);
						}
					}
				}
			}
		}

		private static void ProcessRespondingTest(int processId)
		{
			if (processes.TryGetValue(processId, out var current))
			{
				bool responding = false;
				try
				{
					// A process that has exited makes GetProcessById throw. That, a missing main
					// window or a hung window all give NotResponding.
					using (Process p = Process.GetProcessById(processId))
						responding = p != null && p.MainWindowHandle != IntPtr.Zero && p.Responding;
				}
				catch {}
				ProcessData updated = current;
				updated.status = responding ? ProcessStatus.Responding : ProcessStatus.NotResponding;
				// Skipped if the entry changed or was removed in the meantime, and then no update
				// is signalled.
				if(processes.TryUpdate(processId, updated, current))
				{
					processAsyncUpdated.Set();
				}
			}
		}
	}
}
