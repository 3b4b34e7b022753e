// Stand-in for the WPF platform part of Caliburn.Micro (not served here): the platform provider Caliburn.Micro.Core 5 calls for
// Execute.*OnUIThread, InDesignMode, view loading and a view model's TryCloseAsync.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    /// <summary>
    /// Runs Execute.OnUIThread/BeginOnUIThread/OnUIThreadAsync on the WPF dispatcher of the application and closes the
    /// windows of a view model that asks to close.
    /// </summary>
    internal class WpfPlatformProvider : IPlatformProvider
    {
        private readonly Dispatcher _dispatcher;

        public WpfPlatformProvider(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public bool InDesignMode
        {
            get { return DesignerProperties.GetIsInDesignMode(new DependencyObject()); }
        }

        // Property changes raised on a worker thread reach the bindings on the UI thread.
        public bool PropertyChangeNotificationsOnUIThread
        {
            get { return true; }
        }

        public void BeginOnUIThread(System.Action action)
        {
            _dispatcher.BeginInvoke(action);
        }

        public Task OnUIThreadAsync(Func<Task> action)
        {
            if (_dispatcher.CheckAccess()) return action();
            return _dispatcher.InvokeAsync(action).Task.Unwrap();
        }

        public void OnUIThread(System.Action action)
        {
            if (_dispatcher.CheckAccess()) action();
            else _dispatcher.Invoke(action);
        }

        // The window manager attaches the view itself, never a window it made to host it.
        public object GetFirstNonGeneratedView(object view)
        {
            return view;
        }

        public void ExecuteOnFirstLoad(object view, Action<object> handler)
        {
            FrameworkElement element = view as FrameworkElement;
            if (element == null) return;
            if (element.IsLoaded)
            {
                handler(element);
                return;
            }

            RoutedEventHandler loaded = null;
            loaded = (sender, e) =>
            {
                element.Loaded -= loaded;
                handler(element);
            };
            element.Loaded += loaded;
        }

        public void ExecuteOnLayoutUpdated(object view, Action<object> handler)
        {
            FrameworkElement element = view as FrameworkElement;
            if (element == null) return;

            EventHandler updated = null;
            updated = (sender, e) =>
            {
                element.LayoutUpdated -= updated;
                handler(element);
            };
            element.LayoutUpdated += updated;
        }

        /// <summary>
        /// Caliburn.Micro.Core closes a conducted screen through its parent itself; what is left here is the window that
        /// shows the view: the view when it is a window, or the window the window manager made to host it. A dialog gets
        /// the dialog result, which ShowDialog then returns.
        /// </summary>
        public Func<CancellationToken, Task> GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult)
        {
            return cancellationToken =>
            {
                foreach (object view in views)
                {
                    Window window = view as Window;
                    if (window == null)
                    {
                        FrameworkElement element = view as FrameworkElement;
                        if (element != null) window = element.Parent as Window;
                    }
                    if (window == null) continue;

                    if (dialogResult.HasValue && WindowManager.IsDialog(window)) window.DialogResult = dialogResult;
                    else window.Close();
                    break;
                }
                return Task.CompletedTask;
            };
        }
    }
}
