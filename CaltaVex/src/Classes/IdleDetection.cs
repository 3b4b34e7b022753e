using System;
using System.Runtime.InteropServices;
using System.Threading;
using Autofac;
using Caliburn.Micro;
using CaltaVex.Models.Messaging;

namespace CaltaVex.Classes
{
    /// <summary>
    /// Checks on a timer how long ago the user last touched the keyboard or mouse and publishes
    /// the result as IdleCheckResult; the messaging engine turns it into the presence state.
    /// </summary>
    public class IdleDetection : IStartable
    {
        /// <summary>
        /// Without input for this long the user counts as away.
        /// </summary>
        private static readonly TimeSpan IdleThreshold = TimeSpan.FromMinutes(5);

        private static readonly TimeSpan CheckPeriod = TimeSpan.FromSeconds(30);

        private readonly IEventAggregator _eventAggregator;
        private Timer _timer;
        private bool? _lastResult;

        public IdleDetection(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public void Start()
        {
            _timer = new Timer(OnTimer, null, CheckPeriod, CheckPeriod);
        }

        /// <summary>
        /// A result is published only when it differs from the last one, so a state the server
        /// forced is not recalculated while the user's activity stays the same.
        /// </summary>
        private void OnTimer(object state)
        {
            bool isUserActive = IsUserActive();
            if (_lastResult == isUserActive) return;
            _lastResult = isUserActive;
            _eventAggregator.PublishOnBackgroundThreadAsync(new IdleCheckResult { IsUserActive = isUserActive });
        }

        /// <summary>
        /// True when the last input of the session is more recent than the idle threshold. The
        /// last input time is known only on Windows; elsewhere the user counts as active.
        /// </summary>
        public static bool IsUserActive()
        {
            if (!OperatingSystem.IsWindows()) return true;
            var info = new LASTINPUTINFO();
            info.cbSize = (uint) Marshal.SizeOf(typeof (LASTINPUTINFO));
            if (!GetLastInputInfo(ref info)) return true;

            // Both counts are milliseconds since boot in 32 bits; unsigned subtraction stays right
            // when the tick count wraps.
            uint idleMilliseconds = unchecked((uint) Environment.TickCount - info.dwTime);
            return idleMilliseconds < IdleThreshold.TotalMilliseconds;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);
    }
}
