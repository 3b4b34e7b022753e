using System.Linq;
using Caliburn.Micro;
using BrideMex.Common;
using CaltaVex.Classes;
using Application = System.Windows.Application;

namespace CaltaVex.Messaging
{
    public static class ChatCmd
    {
        /// <summary>
        /// Analysis message. If is system command message, execute it and return null message. 
        /// </summary>
        public static string FilterMsg(string message)
        {
            if (string.IsNullOrWhiteSpace(message)) return string.Empty;

            if (ChatEx.IsSysMessage(message)) return string.Empty;
            if (!ChatEx.IsCmdMessage(message)) return message;

            // message is command message
            ExecuteCommand(message);
            return string.Empty;
        }

        private static void ExecuteCommand(string message)
        {
            var deepLinkingActions = DeepLinking.ParseArgs(new[] {message});
            var actions = deepLinkingActions as DeepLinkingAction[] ?? deepLinkingActions.ToArray();
            if (!actions.Any()) return;
            Execute.BeginOnUIThread(() =>
            {
                if (Application.Current == null || Application.Current.MainWindow == null)
                    return;
                var shell = Application.Current.MainWindow.DataContext as ViewModels.ShellViewModel;
                if (shell == null) return;

                foreach (var link in actions)
                {
                    link.Execute(shell, false);
                }
            });
        }
    }
}
