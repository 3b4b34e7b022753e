// Stand-in for the WPF platform part of Caliburn.Micro (not served here): the View.Model attached property the views use
// (cal:View.Model="{Binding ActiveItem}"), and the view lookup by name that it and the window manager share.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Caliburn.Micro
{
    public static class View
    {
        /// <summary>
        /// Set on a ContentControl: its content becomes the view of the model, bound to the model and attached to it.
        /// </summary>
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.RegisterAttached("Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelChanged));

        public static object GetModel(DependencyObject d)
        {
            return d.GetValue(ModelProperty);
        }

        public static void SetModel(DependencyObject d, object value)
        {
            d.SetValue(ModelProperty, value);
        }

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ContentControl host = (ContentControl)d;
            object model = e.NewValue;
            if (model == null)
            {
                host.Content = null;
                return;
            }

            // A view the model already has, and that is not shown elsewhere, is shown again, so a screen keeps its view
            // (and what it holds) when the user comes back to it.
            IViewAware viewAware = model as IViewAware;
            FrameworkElement cached = viewAware == null ? null : viewAware.GetView(null) as FrameworkElement;
            UIElement view = cached != null && !(cached is Window) && cached.Parent == null ? cached : LocateForModel(model);

            Bind(view, model, null);
            host.Content = view;
        }

        /// <summary>
        /// Finds the view of a model by name, in the model's assembly: X.ViewModels.FooViewModel gives X.Views.FooView, and a
        /// sub-namespace stays (X.ViewModels.Chat.FooViewModel gives X.Views.Chat.FooView). Without one, a text says so.
        /// </summary>
        internal static UIElement LocateForModel(object model)
        {
            Type modelType = model.GetType();
            string viewTypeName = modelType.FullName.Replace(".ViewModels.", ".Views.");
            if (viewTypeName.EndsWith("Model")) viewTypeName = viewTypeName.Substring(0, viewTypeName.Length - "Model".Length);

            Type viewType = modelType.Assembly.GetType(viewTypeName);
            if (viewType == null || !typeof(UIElement).IsAssignableFrom(viewType))
                return new TextBlock { Text = string.Format("Cannot find view for {0}.", modelType) };
            return (UIElement)Activator.CreateInstance(viewType);
        }

        /// <summary>
        /// The view's DataContext becomes the model, and a view-aware model gets the view attached.
        /// </summary>
        internal static void Bind(UIElement view, object model, object context)
        {
            FrameworkElement element = view as FrameworkElement;
            if (element != null) element.DataContext = model;

            IViewAware viewAware = model as IViewAware;
            if (viewAware != null) viewAware.AttachView(view, context);
        }
    }
}
