/*
 * Shows a chat transcript in the ChatDoc control and appends room messages, system messages and
 * history to a flow document that is created the first time something is added. Chat messages and
 * history check whether the view is at the bottom before they append, and if so they scroll to the
 * bottom afterward on the UI thread. The scroll viewer comes from ChatDoc.ContentHost, or else
 * from a search down the visual tree. Adding and clearing must happen on the UI thread; a call
 * from another thread logs an error and does nothing. Closing, unloading or finalization detaches
 * the scroll callback, and clears the document's blocks only when running on the UI thread.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Caliburn.Micro;
using BrideMex.Messaging.ServiceModel.Chat;
using CaltaVex.Controls;
using CaltaVex.Models.Chat;
using ServiceStack.Logging;
using ILog = ServiceStack.Logging.ILog;
using LogManager = ServiceStack.Logging.LogManager;

namespace CaltaVex.Views
{
    /// <summary>
    /// Interaction logic for ChatView.xaml
    /// </summary>
    public partial class ChatView : IChatDocView, IPopupConfirm, IClose
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ChatView));

        public ChatView()
        {
            InitializeComponent();

            // Sends the document control's scroll notifications to the view model; TryCloseAsync
            // sets this back to null.
            ChatDoc.OnScrollChanged = OnScrollChanged;

            Unloaded += OnUnloaded;
        }

        private void OnScrollChanged()
        {
            // Ignores scroll events when the DataContext is not an IChatDocViewModel, for example
            // before binding.
            var m = DataContext as IChatDocViewModel;

            if (m == null) return;

            m.ScrollChanged();
        }

        public bool IsAtBottom()
        {
            // With no scroll viewer the view counts as at the bottom, so new messages still scroll
            // it. The tolerance of 1 allows for fractional offsets: an offset of 499.6 with
            // ScrollableHeight 500 counts as the bottom.
            var scrollViewer = ChatDoc.ContentHost ?? GetScrollViewer(ChatDoc);

            if (scrollViewer == null) return true;

            return Math.Abs(scrollViewer.VerticalOffset - scrollViewer.ScrollableHeight) < 1;
        }

        public bool IsAtTop()
        {
            var scrollViewer = ChatDoc.ContentHost ?? GetScrollViewer(ChatDoc);

            if (scrollViewer == null) return true;

            return Math.Abs(scrollViewer.VerticalOffset - 0) < 1;
        }

        public void ChatScrollToBottom()
        {
            // Posted to the UI thread rather than run inline, so the scroll happens after the
            // caller's current work, including the append that asked for it.
            Execute.BeginOnUIThread(() =>
            {
                var scrollViewer = ChatDoc.ContentHost ?? GetScrollViewer(ChatDoc);

                if (scrollViewer != null)
                    scrollViewer.ScrollToBottom();
            });
        }

        public Task TryCloseAsync(bool? dialogResult = null)
        {
            if (ChatDoc == null) return Task.CompletedTask;

            // Detached before the thread check, so even a close from off the UI thread drops the
            // callback.
            ChatDoc.OnScrollChanged = null;

            // Cannot clear the document on destroy, because it will cause the UI to lock up.
            if (!CheckAccess()) return Task.CompletedTask;

            ClearChatDocument();
            return Task.CompletedTask;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            TryCloseAsync();
        }

        private static ScrollViewer GetScrollViewer(DependencyObject control)
        {
            // Follows only the first child at each level and stops with null at a leaf or at a
            // child that is not a Visual. For example, control → Border → ScrollViewer is found on
            // the second step.
            if (control == null) return null;

            var target = control;

            while (target != null && !(target is ScrollViewer))
            {
                if (VisualTreeHelper.GetChildrenCount(target) > 0)
                {
                    var targetVisual = target as Visual;
                    if (targetVisual == null) return null;

                    target = VisualTreeHelper.GetChild(targetVisual, 0);
                }
                else
                    return null;
            }

            return target as ScrollViewer;
        }

        public bool PopupConfirm(string caption, string message)
        {
            // A blank message returns false without showing a dialog; No, Cancel and closing the
            // box all give false.
            if (string.IsNullOrWhiteSpace(message)) return false;

            var res = MessageBox.Show(message, caption, MessageBoxButton.YesNoCancel, MessageBoxImage.None);

            return res == MessageBoxResult.Yes;
        }

        ~ChatView()
        {
            // The finalizer thread is not the UI thread, so this only detaches the scroll callback
            // and does not clear the document.
            TryCloseAsync();
        }

        public void AddChatMessage(ChatMessageToRoom message)
        {
            if (message == null) return;

            if (!CheckAccess())
            {
                Log.Error("Not on UI thread, method: " + System.Reflection.MethodBase.GetCurrentMethod().Name);
                return;
            }

            if (ChatDoc.Document == null)
            {
                ChatDoc.Document = ChatDocumentEx.CreateDocument();
            }

            // Read before appending, because the append increases ScrollableHeight and a check
            // made afterward would no longer see the bottom.
            var isAtBottom = IsAtBottom();

            ChatDocumentEx.AddChatMessage(ChatDoc.Document, message);

            //Scroll the new message into view unless the user is scrolled up reading previous messages
            if (isAtBottom || message.MsgType == BrideMex.Messaging.ServiceModel.Constants.MsgTypeDefault) ChatScrollToBottom();
        }

        public void AddSystemMessage(ChatMessageToRoom message, BroadcastLink tokenLink)
        {
            if (message == null) return;

            if (!CheckAccess())
            {
                Log.Error("Not on UI thread, method: " + System.Reflection.MethodBase.GetCurrentMethod().Name);
                return;
            }

            if (ChatDoc.Document == null)
            {
                ChatDoc.Document = ChatDocumentEx.CreateDocument();
            }

            // System messages never move the scroll position.
            ChatDocumentEx.AddSystemMessage(ChatDoc.Document, message, tokenLink);
        }

        public void AddHistory(BrideMex.Messaging.ServiceModel.Types.ChatRoomMessages messages)
        {
            if (messages == null) return;

            if (!CheckAccess())
            {
                Log.Error("Not on UI thread, method: " + System.Reflection.MethodBase.GetCurrentMethod().Name);
                return;
            }

            if (ChatDoc.Document == null)
            {
                ChatDoc.Document = ChatDocumentEx.CreateDocument();
            }

            var isAtBottom = IsAtBottom();

            ChatDocumentEx.AddHistory(ChatDoc.Document, messages);

            // History scrolls only when the view was already at the bottom; unlike chat messages,
            // no message type forces it.
            if (isAtBottom) ChatScrollToBottom();
        }

        public void ClearChatDocument()
        {
            if (!CheckAccess())
            {
                Log.Error("Not on UI thread, method: " + System.Reflection.MethodBase.GetCurrentMethod().Name);
                return;
            }

            if (ChatDoc.Document == null) return;

            // Keeps the document instance and empties only its blocks, so later appends reuse it.
            ChatDoc.Document.Blocks.Clear();
        }
    }
}
