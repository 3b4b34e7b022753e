// Stand-in for the WPF platform part of Caliburn.Micro (not served here): the 1.x-style bootstrapper, written from AppBootstrapper,
// its only caller. The program creates it from the resources of App.xaml.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    /// <summary>
    /// Hooks the WPF application's start, exit and unhandled UI exceptions. On start it gives Caliburn.Micro.Core the WPF
    /// platform provider, lets the derived class configure its container, points IoC at it and then calls OnStartup.
    /// The derived class shows its root model itself.
    /// </summary>
    public class Bootstrapper<TRootModel>
    {
        public Bootstrapper()
        {
            Application application = Application.Current;
            application.Startup += OnApplicationStartup;
            application.Exit += OnExit;
            application.DispatcherUnhandledException += OnUnhandledException;
        }

        private void OnApplicationStartup(object sender, StartupEventArgs e)
        {
            PlatformProvider.Current = new WpfPlatformProvider(Application.Current.Dispatcher);
            Configure();
            IoC.GetInstance = GetInstance;
            IoC.GetAllInstances = GetAllInstances;
            IoC.BuildUp = BuildUp;
            OnStartup(sender, e);
        }

        protected virtual void Configure()
        {
        }

        protected virtual object GetInstance(Type service, string key)
        {
            return Activator.CreateInstance(service);
        }

        protected virtual IEnumerable<object> GetAllInstances(Type service)
        {
            return new[] { Activator.CreateInstance(service) };
        }

        protected virtual void BuildUp(object instance)
        {
        }

        protected virtual void OnStartup(object sender, StartupEventArgs e)
        {
        }

        protected virtual void OnExit(object sender, EventArgs e)
        {
        }

        protected virtual void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
        }
    }
}
