/*
 * Receives notification server events and forwards each DTO, unchanged, to the shared
 * NonBlockPublisher.
 */
using Caliburn.Micro;
using BrideMex.Messaging.ServiceModel.Notify;
using ServiceStack;

namespace CaltaVex.Messaging
{
    public class NotifyReceiver : ServerEventReceiver
    {
        private NonBlockPublisher _publisher;

        public NonBlockPublisher Publisher
        {
            get
            {
                // Resolved from the IoC container on first use and cached in _publisher for later
                // calls.
                return _publisher??(_publisher = IoC.Get<NonBlockPublisher>());
            }
        } 


        public void NotificationExpired(NotificationExpired dto)
        {
            Publisher.Post(dto);
        }

        public void NewNotification(NewNotification dto)
        {
            Publisher.Post(dto);
        }
    }
}
