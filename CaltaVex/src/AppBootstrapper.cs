/*
 * Starts the WPF client under Caliburn.Micro, with Autofac as the container: Configure builds the
 * registrations, and GetInstance, GetAllInstances and BuildUp then serve IoC lookups from them.
 * OnStartup either forwards command-line arguments to an already running instance and shuts down,
 * or prepares the process and shows the shell window plus a tray icon. Static helpers let other
 * code show one reusable information dialog, load the logo and icon from the executable's folder
 * once, and change the main window state. CloseApplication either minimizes the main window or
 * stops the messaging engine, waits one second and exits the process on the UI thread.
 */
using System.Threading;
using System.Threading.Tasks;
using BrideMex.Common;
using CaltaVex.Common;
using CaltaVex.Repository;
using CaltaVex.Repository.Server;
using ServiceStack.Logging;
using ILog = ServiceStack.Logging.ILog;
using LogManager = ServiceStack.Logging.LogManager;
using CaltaVex.Classes;
using CaltaVex.Classes.Cache;
using CaltaVex.Common.Browser;
using CaltaVex.Messaging;
using CaltaVex.ViewModels;
using CaltaVex.Views;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Autofac;
using ContainerBuilder = Autofac.ContainerBuilder;
using Application = System.Windows.Application;

namespace CaltaVex
{
    /// <summary>
    /// Caliburn.Micro calls Configure before OnStartup, so the container exists by the time the
    /// shell view model and IoC lookups need it.
    /// </summary>
    public class AppBootstrapper : Bootstrapper<IScreen>
    {
        private const String LogoFilename = "logo.png";
        public const String IconFilename = "icon.ico";

        private static readonly ILog Log = LogManager.GetLogger(typeof (AppBootstrapper));
        
        /// <summary>
        /// Public, mutable and static; OnStartup uses it to decide whether this process is the
        /// first instance.
        /// </summary>
        public static SingleInstanceManager SingleInstanceManager = new SingleInstanceManager();
        /// <summary>
        /// A single view model shared by every ShowInformationDialog call, created on first use.
        /// </summary>
        private static InfoModalViewModel _infoViewModel;
        private static BitmapImage _logo;
        /// <summary>
        /// Set after a failed icon load so Icon stops retrying and keeps returning null.
        /// </summary>
        private static bool _iconError;
        private static ImageSource _icon;

        /// <summary>
        /// Gets the Autofac container.
        /// </summary>
        protected IContainer Container { get; private set; }

        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            // Parsed before the instance check so the array is ready for the shell; a second
            // instance forwards the raw e.Args instead.
            var deepLinkingActions = DeepLinking.ParseArgs(e.Args).ToArray();

            if (SingleInstanceManager.InstanceAlreadyExist())
            {
                SingleInstanceManager.SendArgumentsToRunningInstance(e.Args);
                // Only the first instance goes on to the setup below; this one shuts down after
                // handing its arguments over.
                Application.Current.Shutdown();
            }
            else
            {
                ProxyFix.Check();
                BrowserFix.BrowserCheck();

                // Makes WPF formatting and conversions in bindings use the current culture instead
                // of the default en-US language; metadata for FrameworkElement can be overridden
                // only once per process.
                FrameworkElement.LanguageProperty.OverrideMetadata(typeof (FrameworkElement),
                    new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));

                // Faulted tasks nobody observed are marked observed and logged, so the runtime's
                // escalation policy for them does not end the process.
                TaskScheduler.UnobservedTaskException += (exSender, eventArgs) =>
                {
                    eventArgs.SetObserved();
                    HandleUnobservedException(eventArgs.Exception);
                };

                // Config is initialized before the shell view model is built with the parsed
                // deep-linking actions.
                Config.InitializeConfig();
                var shell = new ShellViewModel(IoC.Get<IEventAggregator>(), deepLinkingActions);
                // A minimize action starts the shell minimized and hidden, leaving only the tray
                // icon created below visible.
                if (deepLinkingActions.Any(action => action.IsMinimize()))
                {
                    WindowManager.ShowWindow(shell, null, new Dictionary<string, object>
                    {
                        { "WindowState", WindowState.Minimized },
                        { "Visibility", Visibility.Hidden }
                    });
                }
                else
                    WindowManager.ShowWindow(shell);

                SystemTray.CreateTrayIcon();
            }
        }

        /// <summary>
        /// Flattens nested AggregateExceptions so each leaf exception is logged as its own warning;
        /// Handle with an always-true predicate marks all of them handled and throws nothing.
        /// </summary>
        private static void HandleUnobservedException(AggregateException aex)
        {
            if (aex == null) return;
            var ex = aex.Flatten();
            ex.Handle(_ => true);
            foreach (var exception in ex.InnerExceptions)
            {
                Log.Warn("Unobserved thread error", exception);
            }
        }

        protected override void OnExit(object sender, EventArgs e)
        {
            Log.Debug("Application Exit");

            base.OnExit(sender, e);
        }

        protected override void OnUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            Log.ErrorByTask("Unhandled Application Exception", e.Exception);

            // Marked handled before the base call so the application keeps running after the
            // exception is logged.
            e.Handled = true;

            base.OnUnhandledException(sender, e);
        }
        /// <summary>
        /// Each registration resolves its dependencies lazily inside a lambda, so order here does
        /// not matter; MemCache, for example, uses MemoryCacheClient, which is registered further
        /// down. Components without SingleInstance get a new object on every resolve.
        /// </summary>
        protected override void Configure()
        {
            var builder = new ContainerBuilder();

            builder.Register(c => new MemCache(c.Resolve<MemoryCacheClient>()))
                .As<ICache>().SingleInstance();

            // OnActivating runs Initialize once, when the single instance is first created.
            builder.Register(c => new IconResourceManager())
                .SingleInstance()
                .OnActivating(rm => rm.Instance.Initialize());
            builder.Register(c => new EventAggregator()).As<IEventAggregator>().SingleInstance();
            builder.Register(c => new WindowManager()).As<IWindowManager>().SingleInstance();

            builder.Register(c => new MessagingEngine(c.Resolve<ServerConfig>(), c.Resolve<ICache>(), c.Resolve<IEventAggregator>()))
                .SingleInstance();
            builder.Register(c => new NonBlockPublisher(c.Resolve<MessagingEngine>(), c.Resolve<IEventAggregator>()))
                .SingleInstance();
            builder.Register(c => new MemoryCacheClient()).SingleInstance();
            // Autofac starts the three IStartable registrations when the container is built.
            builder.Register(c => new NetworkSystem(c.Resolve<IEventAggregator>()))
                .As<IStartable>().SingleInstance();
            builder.Register(c => new IdleDetection(c.Resolve<IEventAggregator>()))
                .As<IStartable>().SingleInstance();
            builder.Register(c => new BrowserStartable())
                .As<IStartable>().SingleInstance();

            builder.Register(c => new ContextBase()).SingleInstance();
            // Each Http API client is new per resolve, but they all share the single ContextBase.
            builder.Register(c => new HttpGeneralApi(c.Resolve<ContextBase>()));
            builder.Register(c => new HttpLearningApi(c.Resolve<ContextBase>()));
            builder.Register(c => new HttpTicketApi(c.Resolve<ContextBase>()));
            builder.Register(c => new HttpRecommendationApi(c.Resolve<ContextBase>()));
            builder.Register(c => new HttpAuthApi(c.Resolve<ContextBase>()));
            builder.Register(c => new HttpInvoiceApi(c.Resolve<ContextBase>()));
            builder.Register(c => new HttpNotificationApi(c.Resolve<ContextBase>()));
            builder.Register(c => new ServerConfig(c.Resolve<IEventAggregator>(), c.Resolve<ICache>())).SingleInstance();
                
            builder.Register(c => new ClientUiSettingCache());
            builder.Register(c => new JsonClientUiSettingsDao());
            builder.Register(c => new ActiveDirectoryDao()).SingleInstance();
            builder.Register(c => new ChatSessionsIndicator()).SingleInstance();
            builder.Register(c => new GlobalNotificationsViewModel()).SingleInstance();

            // Build the container
            Container = builder.Build();
        }

        /// <summary>
        /// Backs Caliburn's IoC.Get, and the key is ignored. Unregistered types and failed
        /// resolutions are logged and return null instead of throwing, so callers must handle null.
        /// </summary>
        protected override object GetInstance(Type service, string key)
        {
            if (Container.IsRegistered(service))
            {
                try
                {
                    return Container.Resolve(service);
                }
                catch (Exception ex)
                {
                    Log.Error(string.Format("Container resolve fail. Type: {0}", service), ex);
                    return null;
                }
            }
            Log.Error(string.Format("IoC container didn't register type. Type: {0}", service));
            return null;
        }

        protected override IEnumerable<object> GetAllInstances(Type service)
        {
            // Uses Autofac's implicit IEnumerable<T> support, which yields an empty sequence when
            // nothing is registered for service.
            return Container.Resolve(typeof(IEnumerable<>).MakeGenericType(service)) as IEnumerable<object>;
        }

        protected override void BuildUp(object instance)
        {
            // Fills the resolvable properties of an object that was created outside the container.
            Container.InjectProperties(instance);
        }

        public static void ShowInformationDialog(string title, string message)
        {
            // Does nothing while there is no main window, because the dialog is owned by it.
            if (Application.Current == null || Application.Current.MainWindow == null) return;

            // Title and Message are set on the calling thread; only the view work is posted to the
            // UI thread.
            _infoViewModel = _infoViewModel ?? new InfoModalViewModel();
            _infoViewModel.Title = title;
            _infoViewModel.Message = message;

            Execute.BeginOnUIThread(() =>
            {
                // A non-null view means the dialog already exists, so it is re-owned and activated
                // instead of opened again.
                var infoView = _infoViewModel.GetView() as InfoModalView;
                var windowStatus = Application.Current.MainWindow.WindowState;
                if (infoView == null)
                {
                    // When the main window is minimized, the dialog is centered on the screen
                    // rather than on its owner.
                    WindowManager.ShowWindow(_infoViewModel, null, new Dictionary<string, object>()
                    {
                        { "Owner", Application.Current.MainWindow },
                        { "WindowStartupLocation", (windowStatus == WindowState.Minimized) ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner }
                    });
                }
                else
                {
                    infoView.Owner = Application.Current.MainWindow;
                    infoView.Activate();
                }
            });
        }

        public static BitmapImage Logo
        {
            get
            {
                // Cached after the first successful load; when logo.png is missing, null is
                // returned and the file is checked again on the next call.
                if (_logo != null) return _logo;
                var asmPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                var logoPath = Path.Combine(asmPath, LogoFilename);

                if (!File.Exists(logoPath)) return null;

                // The bytes are copied into memory so the image does not keep the file open.
                var imageStream = new MemoryStream(File.ReadAllBytes(logoPath));
                _logo = new BitmapImage();
                _logo.BeginInit();
                _logo.StreamSource = imageStream;
                _logo.EndInit();

                return _logo;
            }
        }

        public static ImageSource Icon
        {
            get
            {
                // Returns the cached icon, or null once a load has failed; a missing file is not
                // recorded, so it is checked again next time.
                if (_icon != null || _iconError) return _icon;
                var asmPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (asmPath == null) return null;

                var iconPath = Path.Combine(asmPath, IconFilename);
                if (!File.Exists(iconPath)) return null;

                try
                {
                    // Loaded whole, so the file is closed once read.
                    using (var imageStream = File.OpenRead(iconPath))
                    {
                        _icon = BitmapFrame.Create(imageStream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    }
                    return _icon;
                }
                catch
                {
                    // Any read or decode error is remembered, so later calls return null without
                    // touching the file.
                    _iconError = true;
                    return null;
                }
            }
        }

        public static IWindowManager WindowManager
        {
            get
            {
                IWindowManager windowManager;
                // Falls back to a new WindowManager that is not registered in the container when
                // IoC.Get throws.
                try
                {
                    windowManager = IoC.Get<IWindowManager>();
                }
                catch
                {
                    windowManager = new WindowManager();
                }

                return windowManager;
            }
        }

        /// <summary>
        /// Applies the state through the shell view and, only when the window ends up minimized,
        /// asks the shell view model to check for a config update. Does nothing without a running
        /// application or a ShellView main window.
        /// </summary>
        public static void ChangeRootViewStatus(WindowState wstate, bool startAction = false)
        {
            if (Application.Current == null) return;

            var rootView = Application.Current.MainWindow as ShellView;
            if (rootView == null) return;

            rootView.ChangeWindowState(wstate, startAction);

            if (rootView.WindowState != WindowState.Minimized) return;

            var rootViewModel = rootView.DataContext as ShellViewModel;
            if (rootViewModel != null)
                rootViewModel.CheckConfigUpdate();
        }

        public static bool IsShuttingDown { get; private set; }
        /// <summary>
        /// Once shutdown has begun, IsShuttingDown turns repeated calls into no-ops. closeApp
        /// forces an exit; otherwise Config.ZipToSystemTray decides, where true minimizes the main
        /// window and false shuts down.
        /// </summary>
        public static void CloseApplication(bool closeApp)
        {
            if (IsShuttingDown) return;

            if (closeApp || !Config.ZipToSystemTray)
            {
                IsShuttingDown = true;
                Shutdown();
            }
            else
            {
                ChangeRootViewStatus(WindowState.Minimized);
            }
        }

        private static void Shutdown()
        {
            // The inner catch logs a failed Stop, and the finally always schedules the exit, so
            // the app closes even when the messaging engine cannot be resolved or stopped.
            try
            {
                try
                {
                    if (SynchronizationContext.Current == null) Log.Info("SynchronizationContext null");
                    var messagingEngine = IoC.Get<MessagingEngine>();
                    Log.Info("[App] before messaging stop initializing");
                    messagingEngine.Stop();
                }
                catch (Exception ex)
                {
                    Log.Error("Error on stop messaging engine.", ex);
                }
            }
            finally
            {
                Log.Info("[App] messaging stop initialized");
                // Waits one second after Stop returns, then runs AppShutdown in a continuation.
                TaskAsyncHelper.Delay(TimeSpan.FromSeconds(1)).ContinueWith(_ =>
                {
                    Log.Info("[App] before shutdown");
                    AppShutdown();
                });
            }
        }

        private static void AppShutdown()
        {
            // Posted to the UI thread. The steps run in order: remove the tray icon, close the
            // mutex, then call Environment.Exit(0), which ends the whole process.
            Execute.BeginOnUIThread(() =>
            {
                SystemTray.RemoveTrayIcon();
                Log.Info("[App] system tray remove triggered");
                EnvironmentHelper.CloseMutex();
                Log.Info("[App] mutext close triggered");
                if (Application.Current != null)
                {
                    Log.Info("[App] triggering shutdown");
                    try
                    {
                    Environment.Exit(0);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("[App] shutdown error", ex);
                    }
                }
                else Log.Error("Application.Current is null");
            });
        }
    }
}
