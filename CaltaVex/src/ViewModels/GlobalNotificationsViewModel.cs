/*
 * Keeps the list of global notifications and an unread counter for the UI. Refresh replaces the
 * whole list from a server response, while TryAdd, TryRead, ReadAll and Expired apply single
 * changes as they arrive. Count is kept apart from the list size: it starts from the server's
 * GlobalCount and then moves with adds, reads and expiries. Warnings and HasWarnings are computed
 * on each read, so every change to the list calls NotifyNotificationsChanged to refresh them.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using BrideMex.Common;
using BrideMex.Messaging.ServiceModel.Notify;
using CaltaVex.Models.Server.Notifications;
using CaltaVex.Models.Server.RESTful;
using ServiceStack;

namespace CaltaVex.ViewModels
{
    public class GlobalNotificationsViewModel: PropertyChangedBase
    {
        private int _count;
        private bool _showNotification;
        public GlobalNotificationsViewModel()
        {
            Notifications =new BindableCollection<NotificationViewModel>();
        }

        private BindableCollection<NotificationViewModel> _notifications;
        public BindableCollection<NotificationViewModel> Notifications
        {
            get { return _notifications; }
            private set { _notifications = value; }
        }

        /// <summary>
        /// Filtered anew from Notifications on every read; a binding only sees a new result after
        /// NotifyNotificationsChanged.
        /// </summary>
        public IEnumerable<NotificationViewModel> Warnings
        {
            get
            {
                return
                    Notifications.Where(n => Constants.IsGlobalAlwaysTop(n));
            }
        }

        public bool HasWarnings
        {
            get
            {
                return
                    Notifications.Any(n => Constants.IsGlobalAlwaysTop(n));
            }
        }

        public bool ShowNotification
        {
            get { return _showNotification; }
            set
            {
                if (_showNotification == value)
                    return;

                _showNotification = value;

                NotifyOfPropertyChange(()=>ShowNotification);
                // NotificationBtnName is derived from this flag, so it is notified here too.
                NotifyOfPropertyChange(()=>NotificationBtnName);
            }
        }

        public string NotificationBtnName
        {
            get { return ShowNotification ? "Hide" : "Show"; }
        }


        public int Count
        {
            get { return _count; }
            set
            {
                if (_count == value)
                    return;

                // The equality check uses the raw value, then negatives are stored as 0; setting
                // -2 while Count is 5 leaves Count at 0.
                _count = value <= 0 ? 0 : value; 

                NotifyOfPropertyChange(()=>Count);
            }
        }

        public void Refresh(ClientNotificationsResponse res)
        {
            if (res == null) return;

            Notifications.Clear();

            // Count takes the server's total, which is not derived from the list filled below.
            Count = res.GlobalCount;

            if (res.Globals.IsEmpty())
            {
                NotifyNotificationsChanged();

                return;
            }

            Notifications.AddRange(res.Globals.Select(n=>new NotificationViewModel(n)));

            NotifyNotificationsChanged();
        }

        private void NotifyNotificationsChanged()
        {
            NotifyOfPropertyChange(() => Warnings);
            NotifyOfPropertyChange(() => HasWarnings);
        }

        public bool TryAdd(Notification notification)
        {
            if (!Constants.IsGlobal(notification))
                return false;

            var existing=Notifications.FirstOrDefault(vm => vm.Id == notification.Id);

            // A duplicate id is still reported as handled, but neither the list nor Count changes.
            if (existing != null)
                return true;

            Notifications.Add(new NotificationViewModel(notification));

            Count++;

            NotifyNotificationsChanged();

            return true;
        }

        public bool TryRead(string id)
        {
            var n=Notifications.FirstOrDefault(vm => vm.Id == id);

            if (n == null)
                return false;
            // Only the item's flag changes; Count is left as it is.
            n.Viewed = true;

            return true;
        }

        public void ReadAll()
        {
            foreach (var n in Notifications)
            {
                n.Viewed = true;   
            }

            Count = 0;
        }

        public bool Expired(string id)
        {
            if(Notifications.IsEmpty()) return false;

            var n = Notifications.FirstOrDefault(vm => vm.Id == id);

            if (n == null)
                return false;

            Notifications.Remove(n);

            NotifyNotificationsChanged();

            // Decrements without going below zero: Count 3 becomes 2, while 1 or 0 becomes 0.
            Count = Count > 1 ? Count -1: 0;

            return true;
        }

    }
}
