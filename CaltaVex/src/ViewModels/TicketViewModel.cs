/*
 * Shows one ticket as a conductor with one active child at a time. The timeline child is always
 * present, and the chat child is added only when the loaded details report chat history. The
 * constructor builds the chat and timeline from the ticket it is given, and each activation
 * reloads details from the HTTP ticket API. A successful load replaces Ticket, refills the
 * timeline and adjusts the chat. Close, reopen, fast track, note, approval and flag actions follow
 * one pattern: a note dialog, then IsBusy set, an API call, and on success IsBusy cleared and the
 * ticket reloaded. Matching notifications only set RequireRefresh, which a successful load clears.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using BrideMex.Messaging.ServiceModel.Notify;
using BrideMex.Messaging.ServiceModel.Types;
using CaltaVex.Models.Server;
using CaltaVex.Models.Server.RESTful;
using CaltaVex.Models.Server.Tickets;
using CaltaVex.Repository.Server;
using ServiceStack;

namespace CaltaVex.ViewModels
{
    /// <summary>
    /// Notifications arrive only when the view was built with an aggregator, because that
    /// constructor is the only place that subscribes.
    /// </summary>
    public class TicketViewModel : Conductor<Screen>.Collection.OneActive, IHandle<NewNotification>
    {
        /// <summary>
        /// Chat child; it stays null for the parameterless constructor or a null ticket, which is
        /// why later code checks it before use.
        /// </summary>
        private ChatViewModel _ticketChat;
        private Ticket _ticket;
        private string _boardName;
        private string _contactName;
        private bool _isBusy;
        private bool _isLoaded;
        /// <summary>
        /// Set by HandleAsync when a matching notification arrives, and cleared only by a
        /// successful detail load, so a failed load leaves it set.
        /// </summary>
        private bool _requireRefresh;
        private bool _disableNavigate;
        private bool _showFlag;
        private TicketTimelineViewModel _timeLine;
        private static readonly ServiceStack.Logging.ILog Log = ServiceStack.Logging.LogManager.GetLogger(typeof(TicketViewModel));

        /// <summary>
        /// Leaves Ticket and TicketChat null and subscribes to nothing, so activation neither marks
        /// nor reloads anything.
        /// </summary>
        public TicketViewModel()
        {
            TimeLine = new TicketTimelineViewModel();
        }

        public TicketViewModel(Ticket t, IEventAggregator aggregator)
        {
            TimeLine = new TicketTimelineViewModel();

            // The subscription happens before the null-ticket check, so a view with no ticket
            // still receives notifications, but HandleAsync ignores them while _ticket is null.
            if (aggregator != null) aggregator.SubscribeOnPublishedThread(this);

            Ticket = t;

            // Break here if there is no ticket
            if (Ticket == null) return;

            // The chat room is keyed by the ticket's room id and TicketId, and TicketNumber serves
            // as its display name.
            var cr = new ChatRoom
            {
                RoomId = Ticket.RoomId,
                Type = "ticket",
                TypeId = Ticket.TicketId,
                DisplayName = Ticket.TicketNumber,
                CompanyName = Ticket.CompanyName,
                Summary = Ticket.Summary
            };

            TicketChat = new ChatViewModel(cr, aggregator);

            // Fill the timeline and add it in as a child view model
            TimeLine.SetTimelines(t.TicketTimelineItems);
            // The initial sort direction comes from the shared setting, and the timeline becomes
            // the first and active child; the chat is added later by UpdateTicketChatVisibility.
            TimeLine.Ascending = IsTicketNotesSortAsc;
            Items.Add(TimeLine);
            ActiveItem = TimeLine;
        }

        public TicketTimelineViewModel TimeLine
        {
            get => _timeLine;
            private set => _timeLine = value;
        }

        public ChatViewModel TicketChat
        {
            get { return _ticketChat; }
            set
            {
                // Assigning the same instance returns early, so the current chat is not closed by
                // accident.
                if (_ticketChat == value) return;

                // The previous chat is closed before it is replaced; the returned task is not
                // awaited, so the setter returns before the close finishes.
                _ticketChat?.TryCloseAsync();

                _ticketChat = value;
                NotifyOfPropertyChange(() => TicketChat);
            }
        }

        public Task HandleAsync(NewNotification message, CancellationToken cancellationToken)
        {
            // The filters turn into no-ops for a missing payload, any type other than ticket or
            // ticket note, a view without a ticket, and another ticket's id. For example, TypeId
            // 42 flags a refresh on the view for ticket 42 but is ignored by the view for 43.
            if (message.New == null) return Task.CompletedTask;

            if (message.New.Type != Constants.TypeTicket &&
                message.New.Type != Constants.TypeTicketNote) return Task.CompletedTask;

            if (_ticket == null) return Task.CompletedTask;

            if (message.New.TypeId != _ticket.TicketId) return Task.CompletedTask;

            // Only the flag is set here; no reload starts. The change is marshalled to the UI
            // thread because it raises a property change.
            Execute.BeginOnUIThread(() => RequireRefresh = true);
            return Task.CompletedTask;
        }

        private void SetupDisplayName(Ticket ticket)
        {
            if (ticket == null) return;

            // Falls back to the numeric id when TicketNumber is empty. For example, a null number
            // and TicketId 1234 give "Ticket 1234"; the invariant culture keeps the id free of
            // locale formatting.
            DisplayName = $"Ticket {(string.IsNullOrEmpty(ticket.TicketNumber) ? ticket.TicketId.ToString(CultureInfo.InvariantCulture) : ticket.TicketNumber)}";
        }

        protected override Task OnActivatedAsync(CancellationToken cancellationToken)
        {
            // A view built with a null ticket or by the parameterless constructor has nothing to
            // mark or reload.
            if (Ticket != null) Ticket.IsApprovalRequired = false;
            LoadTicketDetails(); // reload this ticket as user just drilled in
            return base.OnActivatedAsync(cancellationToken);
        }

        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            // Reactivating the timeline before deactivating means the next activation starts on
            // the timeline rather than the chat.
            await ActivateItemAsync(TimeLine, cancellationToken);
            await base.OnDeactivateAsync(close, cancellationToken);

            // Only a parent that implements ITicketsContainer is told about deactivation; any
            // other parent is skipped.
            var parent = Parent as ITicketsContainer;
            if (parent == null) return;

            parent.TicketDeactivated();
        }

        public Ticket Ticket
        {
            get { return _ticket; }
            set
            {
                // There is no equality guard, so each assignment recomputes DisplayName and
                // re-raises TicketNoteItems, which derives from Ticket. A null value keeps the
                // previous display name.
                _ticket = value;
                SetupDisplayName(value);
                NotifyOfPropertyChange(() => Ticket);
                NotifyOfPropertyChange(() => TicketNoteItems);
            }
        }

        public string BoardName
        {
            get { return _boardName; }
            set
            {
                _boardName = value;
                NotifyOfPropertyChange(() => BoardName);
            }
        }

        public string ContactName
        {
            get { return _contactName; }
            set
            {
                _contactName = value;
                NotifyOfPropertyChange(() => ContactName);
            }
        }

        public bool IsTicketNotesSortAsc
        {
            // The value lives in a shared Config setting, so a change made in one ticket view is
            // what every other view reads next.
            get { return Config.IsSortTimelineAscending; }
            set
            {
                Config.IsSortTimelineAscending = value;
                // The new direction is pushed to the timeline child as well, so both views of the
                // notes stay in the same order.
                TimeLine.Ascending = value;
                NotifyOfPropertyChange(() => IsTicketNotesSortAsc);
                NotifyOfPropertyChange(() => TicketNoteItems);
            }
        }

        /// <summary>
        /// Requires a non-null Ticket and returns null when it has no timeline items. Items in the
        /// Now state are dropped and the rest are ordered by timestamp. For example, notes at 09:00
        /// and 10:00 list 09:00 first when ascending. The query is lazy and reads the items when it
        /// is enumerated.
        /// </summary>
        public IEnumerable<TicketTimelineItem> TicketNoteItems
        {
            get
            {
                if (Ticket.TicketTimelineItems == null) return null;
                var sortedItems = Ticket.TicketTimelineItems.Where(t => t.TimelineItemState != TimelineItemStates.Now);

                return IsTicketNotesSortAsc
                    ? sortedItems.OrderBy(t => (t.Timestamp))
                    : sortedItems.OrderByDescending(t => (t.Timestamp));
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        public bool IsLoaded
        {
            get { return _isLoaded; }
            set
            {
                _isLoaded = value;
                NotifyOfPropertyChange(() => IsLoaded);
            }
        }

        public bool RequireRefresh
        {
            get { return _requireRefresh; }
            set
            {
                // The guard skips repeated notifications when loads or notifications set the same
                // value again.
                if (_requireRefresh == value) return;
                _requireRefresh = value;
                NotifyOfPropertyChange(() => RequireRefresh);
            }
        }

        public bool DisableNavigate 
        {
            get { return _disableNavigate; }
            set 
            {
                if (_disableNavigate == value) return;
                _disableNavigate = value;
                NotifyOfPropertyChange(() => DisableNavigate);
            }
        }

        public bool ShowFlag
        {
            get { return _showFlag; }
            set
            {
                _showFlag = value;
                NotifyOfPropertyChange(() => ShowFlag);
            }
        }

        public void Select(object context)
        {
            if (context == null) return;

            // Children are matched by reference to the two known instances, and anything else is
            // logged and ignored.
            bool isTimelineOrChat = context == TimeLine || context == TicketChat;

            if (!isTimelineOrChat)
            {
                Log.Warn("Ticket detail child select fail, context is not chat, nor timeline. Type: " + context.GetType());
                return;
            }

            // The chat may be a known instance but absent from Items when the ticket has no chat
            // history, so it can only be activated while it is a child.
            if (!Items.Contains(context)) return;

            ActivateItemAsync(context as Screen);
        }

        public void SortTicketNotesAsc(bool isAscending)
        {
            IsTicketNotesSortAsc = isAscending;
        }

        public void CloseTicket()
        {
            // The busy check stops a second close while one request is still pending. Like the
            // other actions, nothing is sent unless the dialog returns true.
            if (IsBusy) return;

            var vm = new NoteViewModel("Close ticket", "Why would you like to close this ticket?") { HelpText = "This will mark this ticket as closed by you and add your text as a note" };
            if (AppBootstrapper.WindowManager.ShowDialog(vm) != true) return;

            IsBusy = true;
            var api = IoC.Get<HttpTicketApi>();
            // Exactly one of the two callbacks handles the outcome, and both clear IsBusy.
            api.CloseTicketAsync(new CloseTicketRequest
                {
                    TicketId = Ticket.TicketId,
                    Note = vm.GetNote()
                })
                .Success(OnCloseTicketSuccess)
                .Error(OnCloseTicketError);
        }

        private void OnCloseTicketSuccess()
        {
            IsBusy = false;
            // The parent's approval count is updated only when the ticket still needs approval at
            // the moment the close succeeds.
            if (Ticket.IsApprovalRequired) UpdateParentApprovalCount();
            ReloadTicket();
        }

        private void OnCloseTicketError(Exception ex)
        {
            Log.ErrorByTask("Close Ticket Fail. Ticket Id: " + Ticket.TicketId, ex);
            IsBusy = false;
        }

        public void ReopenTicket()
        {
            if (IsBusy) return;

            var vm = new NoteViewModel("Reopen ticket", "Why would you like to reopen this ticket?") { HelpText = "This will mark this ticket as reopen by you and add your text as a note" };
            if (AppBootstrapper.WindowManager.ShowDialog(vm) != true) return;

            IsBusy = true;
            var api = IoC.Get<HttpTicketApi>();
            api.ReopenTicketAsync(new ReopenTicket
            {
                TicketId = Ticket.TicketId,
                Note = vm.GetNote()
            })
                .Success(OnReopenSuccess)
                .Error(OnReopenTicketError);
        }

        private void OnReopenTicketError(Exception ex)
        {
            Log.ErrorByTask("Reopen Ticket Fail. Ticket Id: " + Ticket.TicketId, ex);
            IsBusy = false;
        }

        private void OnReopenSuccess()
        {
            IsBusy = false;
            ReloadTicket();
        }

        public void LoadTicketDetails()
        {
            // This is a no-op without a ticket; otherwise IsBusy stays set until one of the two
            // callbacks runs.
            if (Ticket == null) return;
            IsBusy = true;

            var api = IoC.Get<HttpTicketApi>();
            api.GetTicketDetailAsync(Ticket.TicketId)
                .Success(OnGetTicketDetailSuccess)
                .Error(OnGetTicketDetailError);
        }

        private void OnGetTicketDetailSuccess(Ticket ticket)
        {
            // The callback is marshalled to the UI thread because it changes bound properties and
            // the conductor's Items.
            Execute.OnUIThread(() =>
            {
                IsBusy = false;
                IsLoaded = true;
                RequireRefresh = false;
                // The busy and refresh flags are reset even when the server returns no ticket, in
                // which case the previous Ticket and timeline stay as they were.
                if (ticket == null) return;

                Ticket = ticket; // Set the other visual parts of the viewmodel up
                TimeLine.SetTimelines(Ticket.TicketTimelineItems);

                var tc = TicketChat;
                if (tc == null) return;
                // An empty room id from the server keeps the one set at construction instead of
                // clearing it.
                if (!string.IsNullOrEmpty(ticket.RoomId)) tc.RoomId = ticket.RoomId;
                TicketChat.GetEngineerState();
                UpdateTicketChatVisibility(ticket.HasChatHistory);
            });
        }

        private void UpdateTicketChatVisibility(bool show)
        {
            var vm = TicketChat;
            if (vm == null) return;

            // When chat is shown, the history is refreshed even if the chat is already a child.
            if (show) vm.RefreshChatHistory();

            var hasChat = Items.Contains(vm);
            // Items change only when visibility actually changes. For example, show false with the
            // chat present removes it; show false with the chat absent does nothing.
            if (hasChat == show) return;

            if (show) Items.Add(vm);
            else
            {
                Items.Remove(vm);
                // After the chat is removed the timeline is reactivated, so the active item is a
                // child that still exists.
                ActivateItemAsync(TimeLine);
            }
        }

        private void OnGetTicketDetailError(Exception ex)
        {
            // The log line tolerates a null Ticket by using an empty id.
            Log.ErrorByTask("Get Ticket Detail fail. Id: " + (Ticket?.TicketId.ToString() ?? string.Empty), ex);

            Execute.OnUIThread(() =>
            {
                IsBusy = false;
                // IsLoaded is set even on failure, while RequireRefresh is left untouched, so a
                // pending refresh stays flagged.
                IsLoaded = true;
            });
        }

        public void ReloadTicket()
        {
            LoadTicketDetails(); // Details reload
        }

        public void FastTrack()
        {
            // Unlike CloseTicket and ReopenTicket, this starts without checking IsBusy.
            var vm = new NoteViewModel("Fast track", "Why would you like this ticket fast tracked?");
            if (AppBootstrapper.WindowManager.ShowDialog(vm) != true) return;

            IsBusy = true;
            var api = IoC.Get<HttpTicketApi>();
            api.FastTrackTicketAsync(new FastTrackTicketRequest
            {
                TicketId = Ticket.TicketId,
                Note = vm.GetNote()
            })
                .Success(OnFastTrackTicketSuccess)
                .Error(OnFastTrackTicketError);
        }

        private void OnFastTrackTicketSuccess()
        {
            IsBusy = false;
            ReloadTicket();
        }

        private void OnFastTrackTicketError(Exception ex)
        {
            Log.ErrorByTask("FastTrack Ticket Fail. Ticket Id: " + Ticket.TicketId, ex);
            IsBusy = false;
        }

        public void AddNote()
        {
            var vm = new NoteViewModel("Add a ticket note", "Write your note here") { HelpText = "This will add a new note to this ticket" };
            if (AppBootstrapper.WindowManager.ShowDialog(vm) != true) return;

            IsBusy = true;
            var api = IoC.Get<HttpTicketApi>();
            api.CreateTicketNoteAsync(new CreateTicketNoteRequest
            {
                TicketId = Ticket.TicketId,
                Note = vm.GetNote()
            })
                .Success(OnAddNoteSuccess)
                .Error(OnAddNoteError);
        }

        private void OnAddNoteSuccess()
        {
            IsBusy = false;
            ReloadTicket();
        }

        private void OnAddNoteError(Exception ex)
        {
            Log.ErrorByTask("Add Ticket Note Fail. Ticket Id: " + Ticket.TicketId, ex);
            IsBusy = false;
        }

        public void UploadDoc()
        {
            // The dialog result is ignored and no reload follows an upload.
            var vm = new UploadDocumentViewModel(Ticket.TicketId);
            AppBootstrapper.WindowManager.ShowDialog(vm);
        }

        public void GrantApproval()
        {
            var vm = new NoteViewModel("Grant approval", "Add a reason for approving this ticket") { HelpText = "This will change the status of this ticket to being approved and add your text as a note" };
            if (AppBootstrapper.WindowManager.ShowDialog(vm) != true) return;

            // Granting and declining share SubmitApproval and differ only in IsGranted and the
            // note text.
            SubmitApproval(true, vm.GetNote());
        }

        public void DeclineApproval()
        {
            var vm = new NoteViewModel("Decline approval", "Add a reason for declining this ticket") { HelpText = "This will change the status of this ticket to being declined and add your text as a note" };
            if (AppBootstrapper.WindowManager.ShowDialog(vm) != true) return;

            SubmitApproval(false, vm.GetNote());
        }

        private void SubmitApproval(bool isApprovalGranted, string note)
        {
            IsBusy = true;
            var api = IoC.Get<HttpTicketApi>();
            api.ApproveTicketAsync(new ApproveTicketRequest
            {
                TicketId = Ticket.TicketId,
                Note = note,
                IsGranted = isApprovalGranted
            })
                .Success(OnApproveTicketSuccess)
                .Error(OnApproveTicketError);
        }

        private void OnApproveTicketSuccess()
        {
            IsBusy = false;
            // On an approval result the parent count is updated unconditionally, unlike the close
            // path, which checks IsApprovalRequired first.
            UpdateParentApprovalCount();
            ReloadTicket();
        }

        private void OnApproveTicketError(Exception ex)
        {
            Log.ErrorByTask("Approve Ticket Fail. Ticket Id: " + Ticket.TicketId, ex);
            IsBusy = false;
        }

        public void UpdateParentApprovalCount()
        {
            // Only an ApprovalTicketsViewModel parent is updated; any other parent makes this a
            // no-op.
            var approvalsParent = Parent as ApprovalTicketsViewModel;

            approvalsParent?.UpdateApprovalTicketCount(true);
        }

        public void FlagTicket()
        {
            // An already flagged ticket returns before any dialog; the flagged state itself
            // changes only through the reload after a successful request.
            if (Ticket.IsFlagged) return;

            // The title shows the numeric TicketId, not the TicketNumber that DisplayName prefers.
            var vm = new NoteViewModel($"Flag ticket {Ticket.TicketId} for review", "Why do you want to flag this ticket for review?")
            { HelpText = "This will create an activity for your account manager to review this ticket. Your text will be added as a note to this activity." };

            if (AppBootstrapper.WindowManager.ShowDialog(vm) != true) return;

            IsBusy = true;
            var api = IoC.Get<HttpTicketApi>();
            api.FlagTicketAsync(new FlagRequest
            {
                EntityId = Ticket.TicketId,
                Note = vm.GetNote()
            })
                .Success(FlagTicketSuccess)
                .Error(FlagTicketError);
        }

        private void FlagTicketSuccess()
        {
            IsBusy = false;
            ReloadTicket();
        }

        private void FlagTicketError(Exception ex)
        {
            IsBusy = false;
            Log.ErrorByTask("Flag ticket fail", ex);
        }

        public override Task TryCloseAsync(bool? dialogResult = null)
        {
            // The chat is closed first without awaiting it, then this screen closes through the
            // base conductor.
            TicketChat?.TryCloseAsync();

            return base.TryCloseAsync(dialogResult);
        }
    }
}
