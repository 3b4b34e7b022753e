/*
 * Runs the login window, which offers a password or an emailed token and lets the maybe-unknown
 * choice between them come from a server setting. Each sign-in path checks the email and inputs
 * first, then sets IsBusy, starts an HttpAuthApi call and handles the outcome in Success and Error
 * callbacks. Those callbacks clear IsBusy, set LoginResult and ErrorMessage on the UI thread, and
 * close the window on success. Closing publishes LoginWindowClosed with the final LoginResult.
 * Process replays an incoming credential through the same TokenAuth path.
 */
using System;
using System.Threading;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Caliburn.Micro;
using CaltaVex.Classes;
using CaltaVex.Models;
using CaltaVex.Models.Messaging;
using CaltaVex.Models.Server.RESTful;
using ServiceStack.Logging;
using System.Reactive.Linq;
using CaltaVex.Repository;
using CaltaVex.Repository.Server;
using System.Windows.Controls;
using CaltaVex.Views;
using System.Windows.Input;
using Clipboard = System.Windows.Clipboard;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using Screen = Caliburn.Micro.Screen;
using ILog = ServiceStack.Logging.ILog;
using LogManager = ServiceStack.Logging.LogManager;

namespace CaltaVex.ViewModels {
    public class LoginViewModel : Screen {
        private static readonly ILog Log = LogManager.GetLogger(typeof(LoginViewModel));

        private string _emailAddress;
        private string _portalPassword;

        /// <summary>
        /// Three states: null means the server setting is not known yet, so UsePassword and
        /// UsePasswordless both read false; false selects the password form; true selects the token
        /// form.
        /// </summary>
        private bool? _usePasswordless = false;//By default, use password.

        private string _token;
        private bool _tokenSent;

        private string _errorMessage;

        private bool _loginResult;
        private bool _isBusy;

        /// <summary>
        /// On by default, so RememberMe is sent as true and cookies are kept unless the user
        /// unchecks it.
        /// </summary>
        private bool _savePassword = true;
        private readonly IEventAggregator _eventAggregator;

        public LoginViewModel() {
            DisplayName = "Login to BrideMex";
            _eventAggregator = IoC.Get<IEventAggregator>();
        }

        /// <summary>
        /// Get Client Setting first. Be aware that we should disable all UI in this operation
        /// </summary>
        public void GetClientLoginSettingAsync() {
            // Resets to the unknown state before the fetch, so neither sign-in mode reads as
            // selected while the setting loads.
            _usePasswordless = null;
            NotifyOfPropertyChange(() => UsePassword);
            NotifyOfPropertyChange(() => UsePasswordless);
            // The settings call runs off the UI thread; a null setting counts as password mode.
            Task.Factory.StartNew(() => {
                IsBusy = true;
                var authApi = IoC.Get<HttpAuthApi>();
                var setting = authApi.GetClientLoginSetting();

                return setting != null && setting.UsePasswordless;
            }).ContinueWith(result => {
                IsBusy = false;

                // A faulted fetch is logged and falls back to password mode, so the window still
                // has a usable form.
                if (result.Exception != null) {
                    NetEx.Handle(Log, "Get setting encounter difficulty", result.Exception);
                    UsePasswordless = false;
                    return;
                }

                UsePasswordless = result.Result;
            });
        }
        

        /// <summary>
        /// Makes sure that if the window was created in the back, bring it to the front.
        /// </summary>
        /// <param name="view"></param>
        protected override void OnViewLoaded(object view) {
            var window = view as Window;
            if (window != null) {
                window.Activate();
            }
            base.OnViewLoaded(view);
        }


        public bool CanPasswordless {
            get {
                return true;
            }
        }

        /// <summary>
        /// Only an explicit true reads as true, so both null and false give false here. Both mode
        /// flags are re-notified because they derive from the same field.
        /// </summary>
        public bool UsePasswordless {
            get {
                return _usePasswordless == true;
            }
            set {
                if (_usePasswordless == value) return;
                _usePasswordless = value;
                NotifyOfPropertyChange(()=> UsePassword);
                NotifyOfPropertyChange(()=> UsePasswordless);
            }
        }

        public bool UsePassword {
            get {
                return _usePasswordless.HasValue && !_usePasswordless.Value;
            }
            set {
                // Compares against the inverse of the value. When the field is null, the test is
                // false, so choosing either mode from the unknown state always stores it. Example:
                // null, set true, field becomes false and UsePassword reads true.
                if (_usePasswordless == !value) return;
                _usePasswordless = !value;
                NotifyOfPropertyChange(()=> UsePassword);
                NotifyOfPropertyChange(()=> UsePasswordless);
            }
        }

        /// <summary>
        /// Email feeds all three Can* guards, so each is re-notified to refresh the enabled state
        /// of the bound buttons.
        /// </summary>
        public string EmailAddress {
            get { return _emailAddress; }
            set {
                if (_emailAddress == value) return;
                _emailAddress = value;
                NotifyOfPropertyChange(()=> EmailAddress);
                NotifyOfPropertyChange(()=> CanLogin);
                NotifyOfPropertyChange(()=> CanRequestToken);
                NotifyOfPropertyChange(()=> CanTokenAuth);
            }
        }

        public string PortalPassword {
            get { return _portalPassword; }
            set {
                if (_portalPassword == value) return;
                _portalPassword = value;
                NotifyOfPropertyChange(()=> PortalPassword);
                NotifyOfPropertyChange(()=> CanLogin);
            }
        }

        public string Token {
            get { return _token; }
            set {
                if (_token == value) return;
                _token = value;
                NotifyOfPropertyChange(()=> Token);
                NotifyOfPropertyChange(()=> CanTokenAuth);
            }
        }

        public bool TokenSent {
            get { return _tokenSent; }
            set {
                if (_tokenSent == value) return;
                _tokenSent = value;
                NotifyOfPropertyChange(()=> TokenSent);
            }
        }

        /// <summary>
        /// Has no equality check, so assigning the same text still raises a change notification.
        /// </summary>
        public string ErrorMessage {
            get { return _errorMessage; }
            set {
                _errorMessage = value;
                NotifyOfPropertyChange(()=> ErrorMessage);
            }
        }

        /// <summary>
        /// Read by OnDeactivateAsync when the window closes, so every callback sets it before
        /// calling TryCloseAsync.
        /// </summary>
        public bool LoginResult {
            get { return _loginResult; }
            private set {
                _loginResult = value;
                NotifyOfPropertyChange(()=> LoginResult);
            }
        }

        /// <summary>
        /// Re-notifies the token guards, which include !IsBusy; CanLogin ignores busy, so Login
        /// checks IsBusy itself.
        /// </summary>
        public bool IsBusy {
            get { return _isBusy; }
            set {
                _isBusy = value;
                NotifyOfPropertyChange(()=> IsBusy);
                NotifyOfPropertyChange(()=> CanRequestToken);
                NotifyOfPropertyChange(()=> CanTokenAuth);
            }
        }

        public bool SavePassword {
            get { return _savePassword; }
            set {
                _savePassword = value;

                // Unchecking clears the stored auth cookie at once. Checking the box again does
                // not bring it back.
                if (!value) Config.AuthCookie = string.Empty;//delete our previous cookies

                NotifyOfPropertyChange(()=> SavePassword);
            }
        }

        public string WindowCaption {
            get { return Config.GetWindowCaption(); }
        }

        public ImageSource Icon {
            get { return AppBootstrapper.Icon; }
        }

        #region Password Login

        /// <summary>
        /// Checks the email first, so a blank or badly formed email is reported before a missing
        /// password.
        /// </summary>
        private bool ValidatePasswordLogin() {
            if (!ValidateEmail()) return false;

            if (string.IsNullOrWhiteSpace(PortalPassword)) {
                ErrorMessage = "Password is required";
                return false;
            }
            return true;
        }

        private bool ValidateEmail() {
            if (string.IsNullOrWhiteSpace(EmailAddress)) {
                ErrorMessage = "Email address is required";
                return false;
            }

            var validation = new EmailValidation();
            if (validation.IsValidEmail(EmailAddress)) {
                // A valid email clears any earlier message, so stale errors from a previous
                // attempt disappear.
                ErrorMessage = null;
                return true;
            }

            ErrorMessage = "Invalid Email Format";
            return false;
        }

        /// <summary>
        /// Same path as Login, for key-bound invocation.
        /// </summary>
        public void KeyLogin() {
            Login();
        }

        public bool CanLogin {
            get {
                return !string.IsNullOrWhiteSpace(EmailAddress) && !string.IsNullOrWhiteSpace(PortalPassword);
            }
        }

        public void Login() {
            // Validation runs before the busy check, so error text can still update while a
            // request is in flight.
            if (!ValidatePasswordLogin()) return;

            if (IsBusy) return;

            IsBusy = true;
            ErrorMessage = null;

            var authApi = IoC.Get<HttpAuthApi>();
            var request = new AuthRequest {
                UserName = EmailAddress,
                Password = PortalPassword,
                RememberMe = SavePassword
            };

            // The two continuations split by outcome: a completed task goes to LoginOnSuccess, a
            // faulted one to LoginOnError.
            authApi.LoginAsync(request)
                .Success(LoginOnSuccess, false, TaskContinuationOptions.OnlyOnRanToCompletion)
                .Error(LoginOnError, false, TaskContinuationOptions.OnlyOnFaulted);
        }

        private void LoginOnSuccess(AuthResponse response) {
            Execute.BeginOnUIThread(() => {
                IsBusy = false;
                // A null response counts as a failed login, the same as Result being false.
                LoginResult = response != null && response.Result;

                if (!LoginResult) {
                    ErrorMessage = "Invalid username or password";
                    return;
                }

                //Set the cookies if login successfully
                ServiceClientFactory.SetCookiesForDdService(SavePassword);

                // Runs only after a successful login and after cookies are stored with the
                // SavePassword choice. Closing then publishes LoginResult, which is true.
                TryCloseAsync();
            });
        }

        /// <summary>
        /// Logs first, then marshals state changes to the UI thread, showing the same message as
        /// rejected credentials.
        /// </summary>
        private void LoginOnError(Exception ex) {
            NetEx.ErrorByTask(Log, "Authentication Error.", ex);

            Execute.BeginOnUIThread(() => {
                IsBusy = false;
                LoginResult = false;
                ErrorMessage = "Invalid username or password";
            });
        }

        #endregion
        #region Passwordless Login
        /// <summary>
        /// Needs only an email because no token exists yet, and stays false while any request is in
        /// flight.
        /// </summary>
        public bool CanRequestToken {
            get {
                return !IsBusy && !string.IsNullOrWhiteSpace(EmailAddress);
            }
        }

        public void RequestToken() {
            if (!ValidateEmail()) return;
            if (IsBusy) return;
            
            IsBusy = true;
            ErrorMessage = null;

            var authApi = IoC.Get<HttpAuthApi>();

            const int deviceTarget = 1;
            var request = new PasswordlessTokenRequest {
                Email = EmailAddress,
                WindowCaption = WindowCaption,
                Device = deviceTarget,
                Key = Constants.Key
            };

            // On completion, OnTokenSuccess reports whether the email went out. On fault,
            // OnTokenError logs the error and clears IsBusy without setting ErrorMessage.
            authApi.PasswordlessTokenAsync(request)
                .Success(OnTokenSuccess, false, TaskContinuationOptions.OnlyOnRanToCompletion)
                .Error(OnTokenError, false, TaskContinuationOptions.OnlyOnFaulted);
        }

        private void OnTokenError(Exception ex) {
            Log.Error("Request for token fail with Email:" + EmailAddress, ex);

            Execute.BeginOnUIThread(() => IsBusy = false);
        }

        private void OnTokenSuccess(PasswordlessTokenResponse res) {
            Execute.BeginOnUIThread(()=> {
                IsBusy = false;
                if (res == null) {
                    Log.Info("Request for token return success but response is null");
                    return;
                }

                // Set from the server's Sent flag. When it is false, the code falls through to the
                // error message below.
                TokenSent = res.Sent;

                if (TokenSent) {

                    MessageBox.Show(
                        "We've emailed you your login token, please check your email. \n" +
                        "If it doesn't arrive hit Resend Token", 
                        WindowCaption, 
                        MessageBoxButton.OK);
                    return;
                }

                // Prefers the server's own message and falls back to generic text when that
                // message is null or empty.
                ErrorMessage = string.IsNullOrEmpty(res.Message) ? 
                    "Token request fail, please try again later" : 
                    res.Message;
            });
        }

        /// <summary>
        /// Needs an email and a token and no request in flight; matches the checks TokenAuth
        /// repeats before sending.
        /// </summary>
        public bool CanTokenAuth {
            get {
                return !IsBusy && !string.IsNullOrWhiteSpace(Token) && !string.IsNullOrWhiteSpace(EmailAddress);
            }
        }

        public void TokenAuth() {
            if (!ValidateEmail()) return;

            // Gives a specific hint for a missing token after the email has passed validation.
            if (string.IsNullOrWhiteSpace(Token)) {
                ErrorMessage = "Please enter token, or hit Resend Token if you haven't received it.";
                return;
            }

            if (IsBusy) return;

            IsBusy = true;
            ErrorMessage = null;

            var adDao = IoC.Get<ActiveDirectoryDao>();
            var profile = adDao.ActiveDirectoryUser;
            var authApi = IoC.Get<HttpAuthApi>();
            // Sends the SID only when the Active Directory profile reports HaveActiveDirectory,
            // otherwise an empty string. The token is trimmed so stray spaces from pasting are not
            // sent.
            var request = new PasswordlessValidateRequest {
                Email = EmailAddress,
                Sid = profile.ActiveDirectoryStatus == ActiveDirectoryStatus.HaveActiveDirectory ?
                            profile.Sid.ToString() :
                            string.Empty,
                Key = Constants.Key,
                RememberMe = SavePassword,
                Token = Token.Trim()
            };

            authApi.PasswordlessAuthAsync(request)
                .Success(OnPasswordlessSuccess, false, TaskContinuationOptions.OnlyOnRanToCompletion)
                .Error(OnPasswordlessError, false, TaskContinuationOptions.OnlyOnFaulted);
        }

        private void OnPasswordlessSuccess(AuthResponse res) {
            Execute.BeginOnUIThread(()=> {
                IsBusy = false;

                // As with password login, a null response is a failure. Its message, when present
                // and not blank, is shown instead of the default text.
                LoginResult = res != null && res.Result;

                if (!LoginResult) {
                    ErrorMessage = (res != null && !string.IsNullOrWhiteSpace(res.Message)) ? res.Message : "Login failed, please check email and token";
                    return;
                }

                // Stores cookies per SavePassword before closing, matching the password path.
                ServiceClientFactory.SetCookiesForDdService(SavePassword);

                TryCloseAsync();
            });
        }

        /// <summary>
        /// Everything, logging included, runs on the UI thread. It reads EmailAddress there for the
        /// log text.
        /// </summary>
        private void OnPasswordlessError(Exception ex) {
            Execute.BeginOnUIThread(()=> {
                IsBusy = false;
                LoginResult = false;
                ErrorMessage = "Login failed, please try again";
                Log.Error("Passwordless login fail with email" + EmailAddress, ex);
            });
        }

        #endregion
        #region Password Reset

        /// <summary>
        /// As the other actions, nothing is sent while a request is in flight.
        /// </summary>
        public void ShowRequestPassword() {
            // Unlike the other actions, the busy check comes before validation, so a click while
            // busy leaves ErrorMessage untouched.
            if (IsBusy) return;
            if (!ValidateEmail()) return;

            IsBusy = true;
            ErrorMessage = null;

            var authApi = IoC.Get<HttpAuthApi>();

            var request = new PasswordResetRequest {
                Email = EmailAddress
            };

            authApi.PasswordResetAsync(request)
                .Success(OnPasswordResetSuccess, true, TaskContinuationOptions.OnlyOnRanToCompletion)
                .Error(OnPasswordResetError, true, TaskContinuationOptions.OnlyOnFaulted);
        }
            
        private void OnPasswordResetSuccess(PasswordResetResponse response) {
            // OnUIThread waits for the delegate to finish, unlike the BeginOnUIThread used by the
            // login callbacks.
            Execute.OnUIThread(() => {
                IsBusy = false;
                ErrorMessage = null;
                MessageBox.Show("Please check your email for your password", WindowCaption);
            });
        }

        private void OnPasswordResetError(Exception ex) {
            NetEx.ErrorByTask(Log, "Password reset fail", ex);
            Execute.OnUIThread(() => {
                IsBusy = false;
                ErrorMessage = "Password Request Fail";
            });
        }
        
        #endregion

        /// <summary>
        /// Every deactivation publishes the current LoginResult, so listeners learn whether sign-in
        /// succeeded when the window goes away.
        /// </summary>
        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken) {
            if (_eventAggregator != null) {
                _eventAggregator.PublishOnUIThreadAsync(new LoginWindowClosed {
                    Result = LoginResult
                });
            }
            return base.OnDeactivateAsync(close, cancellationToken);
        }

        protected override Task OnActivatedAsync(CancellationToken cancellationToken) {
            var view = GetView() as LoginView;
            if (view != null) {
                view.Activate();
            }

            var adDao = IoC.Get<ActiveDirectoryDao>();

            // Starts loading the Active Directory profile that TokenAuth later reads for the SID.
            adDao.InitializeAsync();

            return base.OnActivatedAsync(cancellationToken);
        }

        public void Process(PasswordlessCredential message) {

            // Ignores a credential with a blank email or token, and ignores any credential once a
            // login has already succeeded.
            if (NetEx.AnyNullOrWhiteSpace(message.Email, message.Token)) return;

            if (LoginResult) return;

            // Switches to token mode and marks the token as sent before filling the fields.
            // TokenAuth then validates and submits as if the user had typed them.
            UsePasswordless = true;
            TokenSent = true;

            EmailAddress = message.Email;
            Token = message.Token;

            TokenAuth();
            
        }
    }
}
