/*
 * Detects whether this is the only running instance for the current session by creating a named
 * mutex and remembering the answer. The mutex name joins BRIDEMEX with the URL-encoded session
 * name. The first IsOnlyApp read creates the mutex and keeps it in AppMutex, and later reads
 * return the cached result. CloseMutex closes it, either directly or queued on the UI thread.
 */
using System;
using System.Linq;
using System.Threading;
using System.Web;
using Caliburn.Micro;
using CaltaVex.Classes;
using ServiceStack.Logging;
using ILog = ServiceStack.Logging.ILog;
using LogManager = ServiceStack.Logging.LogManager;


namespace CaltaVex
{
    public static class EnvironmentHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(EnvironmentHelper));

        public static Mutex AppMutex;

        public static string GetEscapedUserName()
        {
            // The session name is URL-encoded so characters like spaces or slashes fit in a mutex
            // name, e.g. BRIDEMEX-a%5cb.
            return HttpUtility.UrlEncode(SingleInstanceManager.UniqueSessionName);
        }

        private static string GetAppMutexName()
        {
            return string.Join("-", "BRIDEMEX", GetEscapedUserName());
        }

        public static void CloseMutexOnUiThread()
        {
            // Queues CloseMutex on the UI thread instead of running it on the caller's thread.
            Execute.BeginOnUIThread(CloseMutex);
        }

        public static void CloseMutex()
        {
            // Nothing to close when IsOnlyApp was never read or mutex creation threw.
            if (AppMutex == null) return;
            try
            {
                AppMutex.Close();
            }
            catch (Exception ex)
            {
                Log.Error("Error on close mutex", ex);
            }
        }

        private static bool? _isOnlyApp;
        public static bool IsOnlyApp
        {
            get
            {
                // Computed once; the mutex is created only on the first read.
                if (_isOnlyApp.HasValue) return _isOnlyApp.Value;

                var mutexName = GetAppMutexName();
                try
                {
                    bool isOnlyApp;
                    // Requests initial ownership; isOnlyApp comes back true only when this call
                    // created the mutex, and false when the name already existed.
                    AppMutex = new Mutex(true, mutexName, out isOnlyApp);
                    _isOnlyApp = isOnlyApp;
                }
                catch (Exception ex)
                {
                    Log.Error("Create mutex fail. Mutex name: " + mutexName, ex);
                    // Any failure to create the mutex is treated as if another instance is
                    // running.
                    _isOnlyApp = false;
                }

                return _isOnlyApp.Value;
            }
        }
    }
}
