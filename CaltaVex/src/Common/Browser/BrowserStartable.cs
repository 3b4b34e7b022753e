using Autofac;

namespace CaltaVex.Common.Browser
{
    /// <summary>
    /// Started with the container, before any window or web view exists. The EO browser needs no
    /// process-wide set-up here: the service cookies reach it per request through
    /// EoBrowserEx.View_BeforeRequestLoad, so start only records that the browser side is ready.
    /// </summary>
    public class BrowserStartable : IStartable
    {
        private static readonly ServiceStack.Logging.ILog Log = ServiceStack.Logging.LogManager.GetLogger(typeof(BrowserStartable));

        public void Start()
        {
            Log.Info("Browser started; service cookies are passed to its requests.");
        }
    }
}
