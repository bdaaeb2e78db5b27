/*
 * Finds a running export application in the COM Running Object Table and calls its methods by late
 * binding. IsRunning caches the found object in a static field and InvokeMethod calls through that
 * cache. Reset or any failed call clears the cache, so the next access searches the table again.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace FileCabinetExport.Common
{
    public static class FcabExportApplication
    {
        private static object _comObject = null;

        public static bool IsRunning
        {
            get
            {
                // A table search runs only while the cache is null; a found object is kept until
                // it is cleared.
                var obj = _comObject;

                if (obj == null)
                {
                    obj = ROT.GetRunningExportInstance();
                }

                _comObject = obj;

                return obj != null;
            }
        }

        public static void Reset()
        {
            _comObject = null;
        }

        public static object InvokeMethod(string method, params object[] args)
        {
            if (!IsRunning)
                return null;

            try
            {
                // The method is invoked through reflection. A null result can also mean the
                // application is not running or the call failed, so callers cannot tell those
                // cases from a method that returns null.
                return _comObject.GetType().InvokeMember(method, BindingFlags.InvokeMethod, null, _comObject, args);
            }
            catch (Exception)
            {
                // Clearing the cache forces a fresh table search on the next IsRunning.
                _comObject = null;
                return null;
            }
        }
    }

    internal class ROT
    {
        [DllImport("ole32.dll")]
        private static extern int CreateBindCtx(uint reserved, out System.Runtime.InteropServices.ComTypes.IBindCtx ppbc);

        [DllImport("ole32.dll")]
        public static extern void GetRunningObjectTable(int reserved, out System.Runtime.InteropServices.ComTypes.IRunningObjectTable prot);

        public static object GetRunningExportInstance()
        {
            System.Runtime.InteropServices.ComTypes.IRunningObjectTable rot = null;
            System.Runtime.InteropServices.ComTypes.IBindCtx bctx;
            System.Runtime.InteropServices.ComTypes.IEnumMoniker monikerEnumerator;
            System.Runtime.InteropServices.ComTypes.IMoniker[] monikers = new System.Runtime.InteropServices.ComTypes.IMoniker[1];
            IntPtr fetched = IntPtr.Zero;

            GetRunningObjectTable(0, out rot);
            if (rot == null) return null;

            rot.EnumRunning(out monikerEnumerator);

            if (monikerEnumerator == null) return null;

            monikerEnumerator.Reset();

            // Next returns 0 (S_OK) while it fetches a moniker and nonzero once the table is
            // exhausted.
            while (monikerEnumerator.Next(1, monikers, fetched) == 0)
            {
                CreateBindCtx(0, out bctx);
                if (bctx == null)
                {
                    continue;
                }

                string name;
                monikers[0].GetDisplayName(bctx, null, out name);

                // Display names are compared ignoring case; the first matching entry's object is
                // returned and the rest are not examined.
                if (name.ToUpper().IndexOf("CSCabinet.RunningExportApplication".ToUpper(), StringComparison.Ordinal) > 0)
                {
                    object instance;
                    rot.GetObject(monikers[0], out instance);

                    return instance;
                }
            }

            return null;
        }
    }
}
