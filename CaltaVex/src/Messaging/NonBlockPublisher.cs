/*
 * Lets callers hand off events without waiting. Post and ForceChangeState push onto Rx subjects
 * that drop nulls and deliver on NewThreadScheduler, away from the caller's thread. Forced state
 * changes go to the MessagingEngine, and every other object goes to the Caliburn.Micro event
 * aggregator on the UI thread. Both subscriptions are set up in the constructor.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Caliburn.Micro;
using BrideMex.Messaging.ServiceModel.Chat;
using ServiceStack.Logging;
using ILog = ServiceStack.Logging.ILog;
using LogManager = ServiceStack.Logging.LogManager;

namespace CaltaVex.Messaging
{
    public class NonBlockPublisher
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof (NonBlockPublisher));

        private readonly MessagingEngine _engine;
        private readonly IEventAggregator _aggregator;
        private readonly Subject<ForceChangeState> _forceChangeStateSubject;

        private readonly Subject<object> _generalMsgPublishSubject;

        public NonBlockPublisher(MessagingEngine engine,IEventAggregator aggregator)
        {
            _engine = engine;
            _aggregator = aggregator;
            _forceChangeStateSubject = new Subject<ForceChangeState>();
            _generalMsgPublishSubject = new Subject<object>();
            // ObserveOn keeps each stream's items in order and handles them one at a time, off the
            // thread that called Post or ForceChangeState.
            _forceChangeStateSubject.Where(obj => obj != null).ObserveOn(NewThreadScheduler.Default)
                                    .Subscribe(obj => _engine.StateForceChanged(obj));

            _generalMsgPublishSubject.Where(obj => obj != null).ObserveOn(NewThreadScheduler.Default).Subscribe(Publish);

        }

        public void Post(object obj)
        {
            _generalMsgPublishSubject.OnNext(obj);
        }


        public void ForceChangeState(ForceChangeState change)
        {
            _forceChangeStateSubject.OnNext(change);
        }

        private void Publish(object obj)
        {
            if (obj == null) return;
            try
            {
                // Waiting on the UI-thread publish holds back the next queued item until this one
                // has been handled. Errors come out of Wait here and are logged, not rethrown.
                _aggregator.PublishOnUIThreadAsync(obj).Wait();
            }
            catch (Exception ex)
            {
                Log.Error("Event aggregator publish obj error",ex);
            }
        }
    }
}
