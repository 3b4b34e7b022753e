/*
 * Code-behind for a chat view that appends messages to the flow document in ChatDoc and exposes
 * scroll queries and actions to its view model. The constructor forwards ChatDoc scroll changes to
 * a DataContext implementing IChatDocViewModel and hooks Unloaded so the document is cleared when
 * the view leaves the tree. The add and clear methods must run on the UI thread; off it they log
 * and return without touching the document. Each add creates the document on first use, and chat
 * messages and history keep the view at the bottom only if it was already there.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Caliburn.Micro;
using BrideMex.Messaging.ServiceModel.Chat;
using BrideMex.Messaging.ServiceModel.Types;
using CaltaVex.Controls;
using CaltaVex.Models.Chat;
using ServiceStack.Logging;
using ILog = ServiceStack.Logging.ILog;
using LogManager = ServiceStack.Logging.LogManager;

namespace CaltaVex.Views
{
    public partial class ChatSessionView: IChatDocView, IClose
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ChatSessionView));
        public ChatSessionView()
        {
            InitializeComponent();
            // Cleared again in TryCloseAsync, so scroll callbacks stop after close.
            ChatDoc.OnScrollChanged = OnScrollChanged;
            Unloaded += OnUnloaded;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            TryCloseAsync();
        }

        private void OnScrollChanged()
        {
            var viewModel = DataContext as IChatDocViewModel;
            if (viewModel == null) return;
            viewModel.ScrollChanged();
        }

        private void MessageText_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Shift+Enter inserts a newline at the caret instead of sending. Replacing Text resets
            // the caret, so it is put back after the inserted break; a caret at 5 ends at 7 with a
            // two-character newline.
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift && e.Key == Key.Return)
            {
                e.Handled = true;
                var caretIndex = MessageText.CaretIndex;
                MessageText.Text = MessageText.Text == null
                    ? Environment.NewLine
                    : MessageText.Text.Insert(MessageText.CaretIndex, Environment.NewLine);
                MessageText.CaretIndex = caretIndex + Environment.NewLine.Length;
            }
            else if (e.Key == Key.Return)
            {
                // Plain Enter is always swallowed, and SendMessage is invoked on the DataContext
                // only when there is text.
                e.Handled = true;
                if (string.IsNullOrEmpty(MessageText.Text)) return;
                Caliburn.Micro.Action.Invoke(DataContext, "SendMessage");
            }
        }

        #region API
        public bool IsAtBottom()
        {
            // Uses ChatDoc.ContentHost when set, otherwise searches the visual tree. No scroll
            // viewer counts as at the bottom, and the check allows under one unit, so an offset of
            // 499.5 with 500 scrollable counts.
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
            // Queued rather than run inline, so the scroll happens after the current call returns.
            Execute.BeginOnUIThread(() =>
            {
                var scrollViewer = ChatDoc.ContentHost ?? GetScrollViewer(ChatDoc);
                if (scrollViewer != null) scrollViewer.ScrollToBottom();
            });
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
            // Captured before the append, because the new content grows ScrollableHeight and a
            // reader at the bottom would afterwards look scrolled up.
            var isAtBottom = IsAtBottom();
            ChatDocumentEx.AddChatMessage(ChatDoc.Document, message);
            // Default-type messages force a scroll even when the reader has scrolled up.
            if (isAtBottom || message.MsgType == BrideMex.Messaging.ServiceModel.Constants.MsgTypeDefault)
                ChatScrollToBottom();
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
            ChatDocumentEx.AddSystemMessage(ChatDoc.Document, message, tokenLink);
        }
        public void AddHistory(ChatRoomMessages messages)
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
            ChatDoc.Document.Blocks.Clear();
        }

        /// <summary>
        /// Follows only the first visual child at each level. It returns the control itself if it
        /// is a ScrollViewer, and null on reaching a leaf or a non-Visual element.
        /// </summary>
        private static ScrollViewer GetScrollViewer(DependencyObject control)
        {
            if (control == null) return null;
            DependencyObject child = control;
            while (child != null && !(child is ScrollViewer))
            {
                if (VisualTreeHelper.GetChildrenCount(child) > 0)
                {
                    var parentAsVisual = child as Visual;
                    if (parentAsVisual == null) return null;
                    child = VisualTreeHelper.GetChild(child, 0);
                }
                else return null;
            }
            return child as ScrollViewer;
        }
        #endregion
        /// <summary>
        /// Detaches the scroll callback on any thread, but clears the blocks only on the UI thread.
        /// From the finalizer thread CheckAccess is false, so only the detach happens there.
        /// </summary>
        public Task TryCloseAsync(bool? dialogResult = null)
        {
            if (ChatDoc == null) return Task.CompletedTask;
            ChatDoc.OnScrollChanged = null;
            if (!CheckAccess()) return Task.CompletedTask;
            ClearChatDocument();
            return Task.CompletedTask;
        }

        ~ChatSessionView()
        {
            TryCloseAsync();
        }
    }
}
