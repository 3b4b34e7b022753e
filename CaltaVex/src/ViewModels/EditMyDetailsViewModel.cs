/*
 * Loads the client's details from the general server API and lets the user edit first name, last
 * name and title, with phone numbers shown as a radio group, then sends the edited record back.
 * The constructor shows an empty ClientInfo. Activation starts the load, and the success callback
 * swaps in the loaded record on the UI thread through PopulateClientInfo. _loaded marks that a
 * load has answered and gates saving. After an update, whether it succeeded or failed, the screen
 * asks to close itself; on success the response is first handed to ServerConfig.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using Caliburn.Micro;
using CaltaVex.Models;
using CaltaVex.Models.Server.General;
using CaltaVex.Models.Server.RESTful;
using CaltaVex.Repository;
using CaltaVex.Repository.Server;
using ServiceStack.Logging;
using ILog = ServiceStack.Logging.ILog;
using LogManager = ServiceStack.Logging.LogManager;
using ServiceStack;

namespace CaltaVex.ViewModels
{
    public class EditMyDetailsViewModel : Screen
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(EditMyDetailsViewModel));

        /// <summary>
        /// Never null once the constructor has run; the property getters and setters depend on
        /// that.
        /// </summary>
        private ClientInfo _info;
        private RadioGroup<PhoneDetailViewModel> _phoneGroup;
        /// <summary>
        /// Set when a real ClientInfo is first populated and never cleared.
        /// </summary>
        private bool _loaded;

        /// <summary>
        /// These setters change _info directly; edits typed before the first load answers are
        /// carried into the loaded record.
        /// </summary>
        public string FirstName
        {
            get
            {
                return _info.FirstName;
            }
            set
            {
                _info.FirstName = value;
                NotifyOfPropertyChange(() => FirstName);
            }
        }

        public string LastName
        {
            get
            {
                return _info.LastName;
            }
            set
            {
                _info.LastName = value;
                NotifyOfPropertyChange(() => LastName);
            }
        }

        public string Title
        {
            get
            {
                return _info.Title;
            }
            set
            {
                _info.Title = value;
                NotifyOfPropertyChange(() => Title);
            }
        }

        public RadioGroup<PhoneDetailViewModel> PhoneGroup
        {
            get { return _phoneGroup; }
            private set { _phoneGroup = value; }
        }

        public EditMyDetailsViewModel()
        {
            DisplayName = "Edit My Details";

            // PhoneGroup must exist before PopulateClientInfo runs, because that method fills its
            // options.
            PhoneGroup = new RadioGroup<PhoneDetailViewModel>("Phone");

            PopulateClientInfo(null);
        }

        private void PopulateClientInfo(ClientInfo info)
        {
            // Merging happens only for the first loaded record, and a non-null field in the
            // placeholder wins: a FirstName typed before the load replaces the server's, while a
            // LastName left null keeps the server's. Later loads replace _info outright, so
            // unsaved edits are lost.
            if (info != null && !_loaded)
            {
                info.FirstName = _info.FirstName ?? info.FirstName;
                info.LastName = _info.LastName ?? info.LastName;
                info.Title = _info.Title ?? info.Title;
            }
            _loaded = _loaded || info != null;
            _info = info ?? new ClientInfo();
            // A missing phone list becomes an empty array so the Select below always has something
            // to enumerate.
            if (_info.Phones == null) _info.Phones = PhoneDetail.EmptyArray;

            // The options are rebuilt on each populate, with one view model per phone.
            PhoneGroup.SetOptions(_info.Phones.Select(phoneDetail => new PhoneDetailViewModel(phoneDetail)));

            // Raised for all three names so bindings reread them from the new _info object.
            NotifyOfPropertyChange(() => FirstName);
            NotifyOfPropertyChange(() => LastName);
            NotifyOfPropertyChange(() => Title);
        }

        protected override Task OnActivatedAsync(CancellationToken cancellationToken)
        {
            // Not awaited; the result arrives later through the callbacks.
            LoadClientInfoAsync();
            return base.OnActivatedAsync(cancellationToken);
        }

        private void LoadClientInfoAsync()
        {
            var serverApi = IoC.Get<HttpGeneralApi>();
            serverApi.GetClientInfoAsync()
                .Success(OnClientInfoSuccess)
                .Error(OnClientInfoError);
        }

        private void OnClientInfoSuccess(ClientInfo respond)
        {
            // Run on the UI thread because PopulateClientInfo rebuilds bound options and raises
            // notifications.
            Execute.BeginOnUIThread(() =>
                 {
                     //populate client info to show
                     PopulateClientInfo(respond);
                 });
        }

        private static void OnClientInfoError(Exception ex)
        {
            // A failed load leaves _info and _loaded unchanged, so saving stays blocked if no load
            // has ever succeeded.
            NetEx.ErrorByTask(Log, "Retrieve Client Info from Server Fail", ex);
        }

        /// <summary>
        /// Entry point for the view; it returns before the server answers.
        /// </summary>
        public void SaveClientInfo()
        {
            SaveClientInfoAsync();
        }

        private void SaveClientInfoAsync()
        {
            // Until a load has answered, _info is the empty ClientInfo made in the constructor, which
            // must not overwrite the details on the server.
            if (_info == null || !_loaded) return;

            var serverApi = IoC.Get<HttpGeneralApi>();
            serverApi.UpdateClientInfoAsync(new UpdateClientInfoRequest{Info = _info})
                    .Success(OnClientInfoUpdateSuccess)
                    .Error(OnClientInfoUpdateError);
        }

        private void OnClientInfoUpdateSuccess(UpdateClientInfoRespond respond)
        {
            var serverConfig = IoC.Get<ServerConfig>();
            // The user configuration is updated from the server's response before the screen
            // closes.
            serverConfig.UpdateUserConfig(respond);
            Execute.BeginOnUIThread(() => this.TryCloseAsync());
        }

        private void OnClientInfoUpdateError(Exception ex)
        {
            NetEx.ErrorByTask(Log, "Update client Info error", ex);
            // The screen closes whether or not the update succeeded; the error is only logged.
            Execute.BeginOnUIThread(() => this.TryCloseAsync());
        }
    }
}
