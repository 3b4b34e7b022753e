/*
 * Wraps one notification record as a bindable view model, so a view can read its fields and
 * display styling through change-notifying properties. A record comes in either as a
 * DdNotification held as given or as a messaging Notification copied into a new DdNotification.
 * Every property then reads from that one held record. The icon path, tooltip and colours are
 * looked up by the record's Type in a shared table, and fall back to the table's default entry.
 * Viewed is the only value written back to the record, and setting it also refreshes the
 * Foreground that depends on it.
 */
using System;
using Caliburn.Micro;
using CaltaVex.Models.Server.Notifications;
using ServiceStack;

namespace CaltaVex.ViewModels
{
    public class NotificationViewModel :
         PropertyChangedBase, INotificationType
    {
        /// <summary>
        /// The record behind every property below; Viewed writes to it in place, so the change is
        /// seen by anyone else holding the same instance.
        /// </summary>
        private readonly DdNotification _value;
        /// <summary>
        /// Plain flag with no change notification; nothing in this class reads or sets it except
        /// through the ReadRequestSent property.
        /// </summary>
        private bool _readRequestSent;

        public NotificationViewModel()
        {
        }

        public NotificationViewModel(
            DdNotification notification)
        {
            _value = notification;
        }

        public NotificationViewModel(
            BrideMex.Messaging.ServiceModel.Notify.Notification notification)
        {
            // PopulateWith copies the source's matching properties into a fresh DdNotification.
            _value =
                new DdNotification().PopulateWith(
                    notification);
            // The two timestamps are then assigned directly, so they always equal the source's
            // values whatever the property copy did with them.
            _value.CreateUtc = notification.CreateUtc;
            _value.ExpiresUtc = notification.ExpiresUtc;
        }

        public bool ReadRequestSent
        {
            get { return _readRequestSent; }
            set { _readRequestSent = value; }
        }

        public String Id
        {
            get { return _value.Id; }
        }
        public String Vector
        {
            get
            {
                // A non-blank Link takes precedence over the type: this fixed path-data string is
                // returned for any Type. A blank or whitespace Link falls through to the type
                // lookup.
                if (!String.IsNullOrWhiteSpace(_value.Link))
                    return
                        @"
M32.799,21.854l-2.133,2.132c-0.277-0.961-0.798-1.885-1.559-2.683l1.57-1.571c0.562-0.56,0.299-1.519-0.266-2.084
l-1.641-1.64c-0.518-0.518-1.358-0.79-1.983-0.165l-5.245,5.244c-0.597,0.598-0.379,1.443,0.146,1.978v-0.001
c0.009,0.009,0.016,0.019,0.022,0.025l2.805,2.805l-2.121,2.121l-2.805-2.804L19.579,25.2c-0.003-0.004-0.005-0.006-0.008-0.01
c-0.002-0.001-0.003-0.003-0.005-0.004l0,0c-1.778-1.793-1.844-4.521-0.145-6.221l5.245-5.244
c1.699-1.699,4.435-1.627,6.226,0.164l1.641,1.641C34.381,17.374,34.498,20.153,32.799,21.854z M25.236,19.543
c-0.004-0.005-0.01-0.009-0.014-0.013l-2.122,2.121c0.005,0.006,0.01,0.009,0.015,0.014l2.7,2.699
c0.566,0.566,0.827,1.523,0.266,2.086l-5.244,5.244c-0.566,0.566-1.528,0.307-2.093-0.26l-1.641-1.639
c-0.533-0.533-0.758-1.389-0.156-1.99l1.559-1.559c-0.777-0.781-1.302-1.699-1.582-2.661l-2.098,2.098
c-1.704,1.704-1.635,4.442,0.156,6.233l1.64,1.64c1.818,1.817,4.661,1.935,6.336,0.259l5.245-5.244
c1.699-1.699,1.582-4.479-0.267-6.328L25.236,19.543z
";
                else
                {
                    NotificationInfo info;
                    // An unknown Type uses the TypeDefault entry, which is read without a check
                    // and so must be in the table. Tooltip and the colour properties below use the
                    // same lookup and fallback.
                    return Constants.NotificationTypeInfos.TryGetValue(_value.Type, out info)
                        ? info.Vector
                        : Constants.NotificationTypeInfos[Constants.TypeDefault].Vector;
                }
            }
        }
        public String Tooltip
        {
            get
            {
                NotificationInfo info;
                return Constants.NotificationTypeInfos.TryGetValue(_value.Type, out info)
                    ? info.Tooltip
                    : Constants.NotificationTypeInfos[Constants.TypeDefault].Tooltip;
            }
        }
        public String SideColor
        {
            get
            {
                NotificationInfo info;
                return Constants.NotificationTypeInfos.TryGetValue(_value.Type, out info)
                    ? info.SideColor
                    : Constants.NotificationTypeInfos[Constants.TypeDefault].SideColor;
            }
        }
        public String AlertColor
        {
            get
            {
                NotificationInfo info;
                return Constants.NotificationTypeInfos.TryGetValue(_value.Type, out info)
                    ? info.AlertColor
                    : Constants.NotificationTypeInfos[Constants.TypeDefault].AlertColor;
            }
        }
        public String AlertBackground
        {
            get
            {
                NotificationInfo info;
                return Constants.NotificationTypeInfos.TryGetValue(_value.Type, out info)
                    ? info.AlertBackground
                    : Constants.NotificationTypeInfos[Constants.TypeDefault].AlertBackground;
            }
        }
        public String AlertBorder
        {
            get
            {
                NotificationInfo info;
                return Constants.NotificationTypeInfos.TryGetValue(_value.Type, out info)
                    ? info.AlertBorder
                    : Constants.NotificationTypeInfos[Constants.TypeDefault].AlertBorder;
            }
        }
        /// <summary>
        /// RequireDismiss, RequireSupport and IsExpired are worked out by the record's own methods
        /// on each read; nothing is cached here.
        /// </summary>
        public Boolean RequireDismiss
        {
            get { return _value.IsRequireDismiss(); }
        }
        public Boolean RequireSupport
        {
            get { return _value.IsRequireSupport(); }
        }

        public Boolean IsExpired
        {
            get { return _value.IsExpired(); }
        }

        public DateTime CreateUtc
        {
            get { return _value.CreateUtc; }
        }

        public Int32 Type
        {
            get { return _value.Type; }
        }

        public Int32 TypeId
        {
            get { return _value.TypeId; }
        }

        public String Message
        {
            get { return _value.Message; }
        }

        public String Foreground
        {
            get
            {
                // Dimmed text only for a viewed notice that does not require support. For example,
                // Viewed true with support required still gives "#333", and any unviewed notice
                // gives "#333".
                return ((_value.Viewed) && (!_value.IsRequireSupport())) ? "#ddd" : "#333";
            }
        }

        public Boolean Viewed
        {
            get { return _value.Viewed; }
            set
            {
                _value.Viewed = value;
                NotifyOfPropertyChange(() => Viewed);
                // Foreground is derived from Viewed, so without this second notification a bound
                // text colour would keep its old value after Viewed changes.
                NotifyOfPropertyChange(() => Foreground);
            }
        }

        /// <summary>
        /// Link is also what chooses the Vector icon path above.
        /// </summary>
        public String Link
        {
            get { return _value.Link; }
        }
    }
}
