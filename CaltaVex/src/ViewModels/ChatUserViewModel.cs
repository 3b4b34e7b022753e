/*
 * Holds one chat participant for data binding, filled either field by field or from a User or
 * SseUser through ServiceStack's PopulateWith, which copies properties whose names match. Only
 * Name and State raise change notifications, and only when the new value differs; UserId, IsMember
 * and EntityId change silently.
 */
using Caliburn.Micro;
using BrideMex.Messaging.ServiceModel.Chat;
using BrideMex.Messaging.ServiceModel.Types;
using ServiceStack;

namespace CaltaVex.ViewModels
{
    public class ChatUserViewModel : PropertyChangedBase
    {
        private string _name;
        public ChatUserViewModel()
        {
        }

        public ChatUserViewModel(User user)
        {
            this.PopulateWith(user);
        }

        public ChatUserViewModel(SseUser user)
        {
            this.PopulateWith(user);
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name == value)
                    return;

                _name = value;

                NotifyOfPropertyChange(() => Name);
            }
        }

        public string UserId { get; set; }
        public bool IsMember { get; set; }
        public int EntityId { get; set; }


        /// <summary>
        /// An int code whose meaning is not defined here; setting the same value again raises no
        /// notification.
        /// </summary>
        private int _state;

        public int State
        {
            get { return _state; }
            set
            {
                if (_state == value)
                    return;

                _state = value;

                NotifyOfPropertyChange(() => State);
            }
        }


    }
}
