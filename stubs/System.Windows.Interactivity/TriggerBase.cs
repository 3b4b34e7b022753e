// Stand-in for System.Windows.Interactivity (Blend SDK, not served here): TriggerBase and
// TriggerBase<T> as Classes/MousePressTrigger uses them, with Attach/Detach and the actions a trigger
// invokes.
using System.Collections.Generic;
using System.Windows;

namespace System.Windows.Interactivity
{
    public abstract class TriggerAction : DependencyObject
    {
        protected internal abstract void Invoke(object parameter);
    }

    public abstract class TriggerBase : DependencyObject
    {
        private readonly List<TriggerAction> _actions = new List<TriggerAction>();

        public List<TriggerAction> Actions
        {
            get { return _actions; }
        }

        protected DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected void InvokeActions(object parameter)
        {
            foreach (TriggerAction action in _actions)
            {
                action.Invoke(parameter);
            }
        }
    }

    public abstract class TriggerBase<T> : TriggerBase where T : DependencyObject
    {
        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }
}
