// Stand-in for the WPF platform part of Caliburn.Micro (not served here): the synchronous 1.x window manager the view models
// call (ShowWindow, ShowDialog), over Caliburn.Micro.Core 5's async activation and closing.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

namespace Caliburn.Micro
{
    public interface IWindowManager
    {
        void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null);
        bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }

    /// <summary>
    /// Shows a view model in a window: its view is found by name, bound to it and attached; a view that is not a window is
    /// hosted in a new one. The settings are set on the window's properties of the same names. The model is activated when
    /// shown, deactivated and closed when the window closes, and its window closes when the model is closed.
    /// </summary>
    public class WindowManager : IWindowManager
    {
        private static readonly HashSet<Window> Dialogs = new HashSet<Window>();

        public virtual void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            CreateWindow(rootModel, false, context, settings).Show();
        }

        public virtual bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            Window window = CreateWindow(rootModel, true, context, settings);
            Dialogs.Add(window);
            return window.ShowDialog();
        }

        internal static bool IsDialog(Window window)
        {
            return Dialogs.Contains(window);
        }

        private static Window CreateWindow(object rootModel, bool isDialog, object context, IDictionary<string, object> settings)
        {
            UIElement view = View.LocateForModel(rootModel);
            View.Bind(view, rootModel, context);

            Window window = view as Window;
            if (window == null)
                window = new Window { Content = view, SizeToContent = SizeToContent.WidthAndHeight, DataContext = rootModel };
            // A window that names no title of its own shows the model's display name.
            if (rootModel is IHaveDisplayName && string.IsNullOrEmpty(window.Title) && BindingOperations.GetBinding(window, Window.TitleProperty) == null)
                window.SetBinding(Window.TitleProperty, new Binding("DisplayName") { Mode = BindingMode.OneWay });

            // A dialog belongs to the window the user is in, so it stays in front of it and opens centred on it.
            if (isDialog)
            {
                Window owner = InferOwner(window);
                if (owner != null)
                {
                    window.Owner = owner;
                    window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
            }

            if (settings != null)
            {
                foreach (KeyValuePair<string, object> setting in settings)
                {
                    PropertyInfo property = window.GetType().GetProperty(setting.Key);
                    if (property != null) property.SetValue(window, setting.Value, null);
                }
            }

            new WindowBinding(rootModel, window);
            return window;
        }

        private static Window InferOwner(Window window)
        {
            Application application = Application.Current;
            if (application == null) return null;
            Window owner = application.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
            if (owner == null && application.MainWindow != null && application.MainWindow.IsVisible) owner = application.MainWindow;
            return owner == window ? null : owner;
        }

        /// <summary>
        /// Ties a shown window to its model for as long as the window is open.
        /// </summary>
        private sealed class WindowBinding
        {
            private readonly object _model;
            private readonly Window _window;
            private bool _windowClosed;
            private bool _closingFromModel;
            private bool _closeApproved;

            public WindowBinding(object model, Window window)
            {
                _model = model;
                _window = window;

                IActivate activate = model as IActivate;
                if (activate != null) activate.ActivateAsync(CancellationToken.None);

                window.Closing += OnWindowClosing;
                window.Closed += OnWindowClosed;
                IDeactivate deactivate = model as IDeactivate;
                if (deactivate != null) deactivate.Deactivated += OnModelDeactivated;
            }

            // A model that guards its closing is asked first; the window stays open if it refuses.
            private void OnWindowClosing(object sender, CancelEventArgs e)
            {
                IGuardClose guard = _model as IGuardClose;
                if (e.Cancel || guard == null || _closingFromModel) return;
                if (_closeApproved)
                {
                    _closeApproved = false;
                    return;
                }

                Task<bool> canClose = guard.CanCloseAsync(CancellationToken.None);
                if (canClose.IsCompleted)
                {
                    e.Cancel = !canClose.Result;
                    return;
                }

                e.Cancel = true;
                canClose.ContinueWith(t =>
                {
                    if (!t.Result || _windowClosed) return;
                    _closeApproved = true;
                    _window.Close();
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }

            private void OnWindowClosed(object sender, System.EventArgs e)
            {
                _windowClosed = true;
                _window.Closing -= OnWindowClosing;
                _window.Closed -= OnWindowClosed;
                Dialogs.Remove(_window);

                IDeactivate deactivate = _model as IDeactivate;
                if (deactivate == null) return;
                deactivate.Deactivated -= OnModelDeactivated;
                if (!_closingFromModel) deactivate.DeactivateAsync(true, CancellationToken.None);
            }

            // The model was closed by other means than its window: the window follows.
            private Task OnModelDeactivated(object sender, DeactivationEventArgs e)
            {
                if (!e.WasClosed || _windowClosed) return Task.CompletedTask;
                _closingFromModel = true;
                _window.Close();
                return Task.CompletedTask;
            }
        }
    }
}
