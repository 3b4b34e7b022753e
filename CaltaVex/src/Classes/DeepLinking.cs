using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web;
using System.Windows;
using System.Windows.Input;
using Autofac;
using Caliburn.Micro;
using BrideMex.Common;
using CaltaVex.Models;
using CaltaVex.Models.Messaging;
using CaltaVex.Repository;
using CaltaVex.ViewModels;
using CaltaVex.Views;

namespace CaltaVex.Classes {
    /// <summary>
    /// A facility to process CLI deep link mechanisms into the client for instructions or actions.
    /// </summary>
    public static class DeepLinking {

      /// <summary>
      /// The command to initiate the process of passwordless login for a user that had lost their password.
      /// </summary>
      public const string DeeplinkPasswordless = "passwordless";

      /// <summary>
      /// The expected command to launch a specific recommendation by the Id.
      /// </summary>
      public const string DeeplinkRecommendationCommand = "recommendationid";

      /// <summary>
      /// The expected command to launch a specific learning by the Id.
      /// </summary>
      public const string DeeplinkLearningCommand = "learningid";

      /// <summary>
      /// The expected command to launch a specific ticket request by the Id.
      /// </summary>
      public const string DeeplinkTicketCommand = "ticketid";

      /// <summary>
      /// The expected command to launch a new ticket request, which will directly bring a user to the New Ticket Request window.
      /// </summary>
      public const string DeeplinkNewticketCommand = "requestsupport";

      /// <summary>
      /// The expected command to show the list of all tickets for the given user.
      /// </summary>
      public const string DeeplinkMyticketsCommand = "mytickets";
      /// <summary>
      /// The expected command to show the invoice specified.
      /// </summary>
      public const string DeeplinkInvoiceCommand = "invoiceid";

      /// <summary>
      /// The deep link command to edit details for the current user.
      /// </summary>
      public const string DeeplinkOpenEditDetails = "editdetails";

      /// <summary>
      /// The command to update the server configuration to the newest settings.
      /// </summary>
      public const string DeeplinkUpdateConfig = "updateconfig";

      /// <summary>
      /// The command to launch up the Help page for the user.
      /// </summary>
      public const string DeeplinkHelpPage = "helppage";

      /// <summary>
      /// A command to launch up the Notifications page to manipulate sticky notifications
      /// </summary>
      public const string DeeplinkNotifications = "notifications";


      /// <summary>
      /// A command for the CL to skip bringing the client into the foreground when started.
      /// This command is expected to match complete, and ignore all its data
      /// </summary>
      public const string DeeplinkMinimize = "minimize";

      /// <summary>
      /// The method that is applied to delegate a password token activation on the current user.
      /// </summary>
      static readonly Action<string, ShellViewModel, bool> PasswordlessCommandAction = (value, svm, start) => {
        if (string.IsNullOrEmpty(value))
          return;
        value = value.Trim();
        var index = value.IndexOf(':');
        // Rejects a missing colon, a leading colon (empty email) and a trailing colon (empty
        // token).
        if (index <= 0 || index == value.Length - 1)
          return;
        var credentials = new PasswordlessCredential { Email = value.Substring(0, index), Token = value.Substring(index + 1) };
        svm.NavigateToLogin(credentials);
      };

      /// <summary>
      /// The method that is applied to delegate a given navigation to a recommendation based on the recommendation
      /// id provided.
      /// 
      /// Argument example: recommendationid=4
      /// </summary>
      static readonly Action<string, ShellViewModel, bool> RecommendationCommandAction = (value, svm, start) => {
        value = value?.Trim();
        if (string.IsNullOrWhiteSpace(value))
          return;

        svm.NavigateToRecommendationId(value.Trim());
      };

      /// <summary>
      /// The method that is applied to delegate to the learning page based on it's learning id.
      /// 
      /// Argument: learningid=4
      /// </summary>
      static readonly Action<string, ShellViewModel, bool> LearningCommandAction = (value, svm, start) => {
        value = value?.Trim();
        if (string.IsNullOrWhiteSpace(value))
          return;

        svm.NavigateToLearning(value);
      };


      /// <summary>
      /// The method that is applied to delegate to another action that can be applied based on the fact that there
      /// is a ticket identifier who's ticket detail needs to be opened.
      /// 
      /// Argument: ticketid=34
      /// </summary>
      static readonly Action<string, ShellViewModel, bool> TicketCommandAction = (value, svm, start) => {
        value = value?.Trim();
        if (string.IsNullOrWhiteSpace(value))
          return;

        int number;
        // Non-numeric ids and numbers outside the Int32 range (for example "3000000000") are
        // ignored without any navigation.
        if (!int.TryParse(value, out number))
          return;

        svm.NavigateToTicketId(number);
      };

      /// <summary>
      /// The method that is applied to delegate to bring the user to the New Ticket Request based on the fact that
      /// the request is specifically for such an operation, and there is no associated argument with 
      /// the command.
      /// 
      /// Argument: requestsupport=
      /// </summary>
      static readonly Action<string, ShellViewModel, bool> NewTicketCommandAction = (value, svm, start) => svm.NavigateToRequestSupport();

      /// <summary>
      /// The method that is applied to bring the user to the main ticket listings page, with no arguments required.
      /// </summary>
      static readonly Action<string, ShellViewModel, bool> MyTicketsCommandAction = (value, svm, start) => svm.NavigateToMyTickets();

      /// <summary>
      /// The method that is applied to navigate to the Invoice detail page - email and method launcher
      /// </summary>
      static readonly Action<string, ShellViewModel, bool> InvoiceCommandAction = (value, svm, start) => {

        value = value?.Trim();
        if (string.IsNullOrWhiteSpace(value))
          return;

        svm.NavigateToInvoiceId(value);
      };

      /// <summary>
      /// The method that is applied to spark a notification to the environment that the user has requested
      /// to edit their details.
      /// </summary>
      static readonly Action<string, ShellViewModel, bool> OpenEditDetailsCommandAction = (value, svm, start) => {
        // If no aggregator is present, the request is dropped and no edit screen opens.
        if (null == svm.EventAggregator)
          return;

        svm.EventAggregator.PublishOnUIThreadAsync(new MsgOpenEditMyDetail());
      };

      /// <summary>
      /// The method that checks the server configuration to determine whether the entire
      /// state has changed, and therefore requires a logout, and possible correction thereafter
      /// if neccessary.
      /// </summary>
      static readonly Action<string, ShellViewModel, bool> UpdateConfigCommandAction = (value, svm, start) => {
        var config = IoC.Get<ServerConfig>();
        config.RetrieveConfigAsync();
      };

      /// <summary>
      /// The method that is called with p2p url notification processed to show the help
      /// window for the user.
      /// </summary>
      static readonly Action<string, ShellViewModel, bool> HelpPageCommandAction = (value, svm, start) => {
        // Caliburn returns null while no view is attached, such as before the shell has loaded. In
        // that case the help window is not shown.
        var view = svm.GetView() as ShellView;
        if (null == view)
          return;

        view.LaunchHelpWindow(true);
      };


      static readonly Action<string, ShellViewModel, bool> NotificationsCommandAction =
(value, svm, start) => svm.NavigateToNotifications();

      /// <summary>
      /// The method that is applied to minimize the client, so that it "behaves" correctly
      /// on startup. AppBootstrapper now processes this.
      /// </summary>
      static readonly Action<string, ShellViewModel, bool> MinimizeCommandAction = (value, svm, start) => {
           // The window state is changed through the UI thread, because actions may run off the
           // dispatcher. The start flag passes on whether this happens at launch.
           Execute.OnUIThread(() => AppBootstrapper.ChangeRootViewStatus(WindowState.Minimized, start));
      };


      /// <summary>
      /// A dictionary of the available strings, and the actions that can be performed for that particular value.
      /// </summary>
      static readonly Dictionary<string, Action<string, ShellViewModel, bool>> DeepLinkingActions =
        new Dictionary<string, Action<string, ShellViewModel, bool>> {
          { DeeplinkInvoiceCommand, InvoiceCommandAction },
          { DeeplinkLearningCommand, LearningCommandAction },
          { DeeplinkMyticketsCommand, MyTicketsCommandAction },
          { DeeplinkNewticketCommand, NewTicketCommandAction },
          { DeeplinkRecommendationCommand, RecommendationCommandAction },
          { DeeplinkTicketCommand, TicketCommandAction },
          { DeeplinkOpenEditDetails, OpenEditDetailsCommandAction },
          { DeeplinkUpdateConfig, UpdateConfigCommandAction },
          { DeeplinkHelpPage, HelpPageCommandAction },
          { DeeplinkMinimize, MinimizeCommandAction },
          { DeeplinkNotifications, NotificationsCommandAction },
          { DeeplinkPasswordless, PasswordlessCommandAction },
        };

      static string TrimDownUriFront(string deepLink) {
        deepLink = deepLink.TrimEx();

        if (String.IsNullOrEmpty(deepLink))
          return string.Empty;

        // Only the text after the first colon is kept. An argument with no origin prefix whose
        // value holds a colon therefore loses everything up to and including that colon.
        var colon = deepLink.IndexOf(':');
        var length = deepLink.Length;

        string start;

        if (colon < 0) {                 // no action, though string may not be empty.
          start = deepLink;
        }
        else if (colon == length - 1) {        // origin: (empty)
          // A trailing colon, as in "scheme:", leaves nothing to run.
          start = string.Empty;
        }
        else {
          start = deepLink.Substring(colon + 1);          // trim off origin portion: and convert back to a key value pair.
        }

        // Strips the URI punctuation around the pair. This also removes any trailing '=', '/' or
        // '?' that belonged to the value.
        return start.Trim("$&+,/:;=?@ ".ToArray());
      }

      /// <summary>
      /// Parse out command from the content portion of the string to generate a Key / Value pair whereby the value of the pair
      /// is the string appearing after the = delimiter.
      /// </summary>
      /// <param name="content"></param>
      /// <returns></returns>
      static KeyValuePair<string, string> ParseCommand(string content) {
        // Outer spaces and '=' are dropped first, so "requestsupport=" becomes the bare key
        // "requestsupport" with a null value.
        content = content?.Trim(new[] { ' ', '=' });

        if (string.IsNullOrEmpty(content))
          return new KeyValuePair<string, string>(null, null);

        var equals = content.IndexOf('=');

        // A command with no value, such as "minimize", keeps its whole text as the key and gets a
        // null value.
        if (equals < 0 || equals == content.Length - 1)
          return new KeyValuePair<string, string>(content.ToLower(), null);

        // The key is lower-cased, so "TicketID=34" still matches "ticketid". The value is
        // URL-decoded here, so '+' and '%20' become spaces before any action sees it.
        return new KeyValuePair<string, string>(content.Substring(0, equals).TrimEnd().ToLowerInvariant(), HttpUtility.UrlDecode(content.Substring(equals + 1)));
      }


      /// <summary>
      /// Parse out a single deep link command as input to the DeepLinkingAction that can then be invoked on the
      /// current shellviewModel to delegate tasks.
      /// </summary>
      /// <param name="arg"></param>
      /// <returns></returns>
      static DeepLinkingAction ParseSingleArg(string arg) {
        arg = TrimDownUriFront(arg);  // remove origin

        var command = ParseCommand(arg);

        // An empty or whitespace-only argument gives a null key and yields no action.
        if (string.IsNullOrEmpty(command.Key))
          return null;

        Action<string, ShellViewModel, bool> action;

        // Unknown commands give null rather than throwing, so one bad argument never stops the
        // others.
        return !DeepLinkingActions.TryGetValue(command.Key, out action) ? null : new DeepLinkingAction(command.Key, command.Value, action);
      }

      /// <summary>
      /// Parse out any deep link commands from the IEnumerable args. The set returned can then be
      /// individually called to perform actions on the current ShellViewModel.
      /// </summary>
      /// <param name="args"></param>
      /// <returns></returns>
      public static IEnumerable<DeepLinkingAction> ParseArgs(IEnumerable<string> args) {
        // The iterator is lazy. This null check and all parsing run only when the result is
        // enumerated, one argument at a time, in input order.
        if (null == args)
          yield break;

        foreach (var deepLinkingAction in args.Select(ParseSingleArg).Where(action => action != null))
          yield return deepLinkingAction;
      }

    }
}
