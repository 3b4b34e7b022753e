using System.Net.NetworkInformation;
using Autofac;
using Caliburn.Micro;
using CaltaVex.Models.Messaging;

namespace CaltaVex.Classes
{
    /// <summary>
    /// Publishes NetworkAvailable whenever Windows reports that the machine's network
    /// availability changed.
    /// </summary>
    public class NetworkSystem : IStartable
    {
        private static readonly ServiceStack.Logging.ILog Log = ServiceStack.Logging.LogManager.GetLogger(typeof(NetworkSystem));

        private readonly IEventAggregator _eventAggregator;

        public NetworkSystem(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public void Start()
        {
            NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
        }

        /// <summary>
        /// Raised on a pool thread; the handlers marshal their own UI work, so the message is
        /// published on a background thread.
        /// </summary>
        private void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            Log.Info("Network availability changed. Available: " + e.IsAvailable);
            _eventAggregator.PublishOnBackgroundThreadAsync(new NetworkAvailable { IsAvailable = e.IsAvailable });
        }
    }
}
