// Stand-in for the WPF platform part of Caliburn.Micro (not served here): the Message.Attach attached property in its plain forms,
// for the views to call their view model's methods.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Caliburn.Micro
{
    /// <summary>
    /// cal:Message.Attach="Save", "Open($dataContext)" or "[Event MouseDoubleClick] = [Action Open($dataContext, $eventArgs, $source, 'text')]",
    /// several separated by ';'. Without a named event a button or menu item uses Click; other elements must name it.
    /// The method is called on the target: the DataContext of the element or of its first ancestor (visual, else logical
    /// parent) whose DataContext has a public method of that name taking that many parameters, so a list row reaches the
    /// list's view model. A bool property CanMethod on the target, if there is one, sets the element's IsEnabled and is
    /// read again whenever the target raises PropertyChanged for it.
    /// </summary>
    public static class Message
    {
        private static readonly Regex LongForm = new Regex(@"^\[\s*Event\s+(\w+)\s*\]\s*=\s*\[\s*Action\s+(.+?)\s*\]$");

        public static readonly DependencyProperty AttachProperty =
            DependencyProperty.RegisterAttached("Attach", typeof(string), typeof(Message), new PropertyMetadata(null, OnAttachChanged));

        public static string GetAttach(DependencyObject d)
        {
            return (string)d.GetValue(AttachProperty);
        }

        public static void SetAttach(DependencyObject d, string value)
        {
            d.SetValue(AttachProperty, value);
        }

        private static void OnAttachChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            string text = e.NewValue as string;
            if (string.IsNullOrWhiteSpace(text)) return;

            FrameworkElement element = (FrameworkElement)d;
            List<ActionMessage> messages = SplitOutsideQuotes(text, ';')
                .Where(part => part.Trim().Length > 0)
                .Select(part => Parse(part.Trim(), element))
                .ToList();
            new MessageBinding(element, messages);
        }

        private static ActionMessage Parse(string text, FrameworkElement element)
        {
            string eventName;
            string action;
            Match match = LongForm.Match(text);
            if (match.Success)
            {
                eventName = match.Groups[1].Value;
                action = match.Groups[2].Value;
            }
            else
            {
                if (!(element is ButtonBase) && !(element is MenuItem))
                    throw new InvalidOperationException(string.Format("Message.Attach \"{0}\" on a {1} must name its event: [Event E] = [Action M].", text, element.GetType().Name));
                eventName = "Click";
                action = text;
            }

            ActionMessage message = new ActionMessage { EventName = eventName, Parameters = new List<string>() };
            int open = action.IndexOf('(');
            if (open < 0)
            {
                message.MethodName = action.Trim();
                return message;
            }

            message.MethodName = action.Substring(0, open).Trim();
            string inner = action.Substring(open + 1, action.LastIndexOf(')') - open - 1);
            message.Parameters = SplitOutsideQuotes(inner, ',')
                .Select(parameter => parameter.Trim())
                .Where(parameter => parameter.Length > 0)
                .ToList();
            return message;
        }

        private static IEnumerable<string> SplitOutsideQuotes(string text, char separator)
        {
            StringBuilder current = new StringBuilder();
            bool quoted = false;
            foreach (char c in text)
            {
                if (c == '\'') quoted = !quoted;
                if (c == separator && !quoted)
                {
                    yield return current.ToString();
                    current.Clear();
                }
                else current.Append(c);
            }
            yield return current.ToString();
        }

        private class ActionMessage
        {
            public string EventName;
            public string MethodName;
            public List<string> Parameters;
        }

        /// <summary>
        /// Holds an element's messages: calls each on its event and keeps the element's IsEnabled in step with the guards.
        /// </summary>
        private sealed class MessageBinding
        {
            private static readonly MethodInfo FireMethod = typeof(Trigger).GetMethod("Fire");

            private readonly FrameworkElement _element;
            private readonly List<ActionMessage> _messages;
            private readonly List<INotifyPropertyChanged> _observed = new List<INotifyPropertyChanged>();

            public MessageBinding(FrameworkElement element, List<ActionMessage> messages)
            {
                _element = element;
                _messages = messages;

                foreach (ActionMessage message in messages)
                {
                    EventInfo eventInfo = element.GetType().GetEvent(message.EventName);
                    if (eventInfo == null)
                        throw new InvalidOperationException(string.Format("{0} has no event {1} for Message.Attach.", element.GetType().Name, message.EventName));
                    Trigger trigger = new Trigger(this, message);
                    eventInfo.AddEventHandler(element, Delegate.CreateDelegate(eventInfo.EventHandlerType, trigger, FireMethod));
                }

                // The ancestors, and so the targets, are known only once the element is in its tree.
                element.DataContextChanged += (sender, e) => Observe();
                element.Loaded += (sender, e) => Observe();
                Observe();
            }

            private void Observe()
            {
                foreach (INotifyPropertyChanged observed in _observed) observed.PropertyChanged -= OnTargetPropertyChanged;
                _observed.Clear();
                _observed.AddRange(_messages.Select(message => FindTarget(_element, message)).OfType<INotifyPropertyChanged>().Distinct());
                foreach (INotifyPropertyChanged observed in _observed) observed.PropertyChanged += OnTargetPropertyChanged;
                UpdateGuards();
            }

            private static object FindTarget(FrameworkElement element, ActionMessage message)
            {
                for (DependencyObject node = element; node != null; node = GetParent(node))
                {
                    object dataContext = node is FrameworkElement ? ((FrameworkElement)node).DataContext
                        : node is FrameworkContentElement ? ((FrameworkContentElement)node).DataContext : null;
                    if (dataContext != null && dataContext.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                            .Any(m => m.Name == message.MethodName && m.GetParameters().Length == message.Parameters.Count))
                        return dataContext;
                }
                return element.DataContext;
            }

            private static DependencyObject GetParent(DependencyObject node)
            {
                DependencyObject parent = node is Visual || node is Visual3D ? VisualTreeHelper.GetParent(node) : null;
                return parent ?? LogicalTreeHelper.GetParent(node);
            }

            private void OnTargetPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (string.IsNullOrEmpty(e.PropertyName) || _messages.Any(message => "Can" + message.MethodName == e.PropertyName))
                    UpdateGuards();
            }

            private void UpdateGuards()
            {
                foreach (ActionMessage message in _messages)
                {
                    object target = FindTarget(_element, message);
                    PropertyInfo guard = GetGuard(target, message);
                    if (guard != null) _element.IsEnabled = (bool)guard.GetValue(target, null);
                }
            }

            private static PropertyInfo GetGuard(object target, ActionMessage message)
            {
                if (target == null) return null;
                PropertyInfo guard = target.GetType().GetProperty("Can" + message.MethodName);
                return guard != null && guard.PropertyType == typeof(bool) ? guard : null;
            }

            public void Fire(ActionMessage message, EventArgs eventArgs)
            {
                object target = FindTarget(_element, message);
                PropertyInfo guard = GetGuard(target, message);
                if (guard != null && !(bool)guard.GetValue(target, null)) return;

                object[] arguments = message.Parameters.Select(parameter => Resolve(parameter, eventArgs)).ToArray();
                Action.CallMethod(target, message.MethodName, arguments);
            }

            private object Resolve(string parameter, EventArgs eventArgs)
            {
                switch (parameter.ToLowerInvariant())
                {
                    case "$datacontext":
                        return _element.DataContext;
                    case "$eventargs":
                        return eventArgs;
                    case "$source":
                        return _element;
                }
                if (parameter.Length >= 2 && parameter.StartsWith("'") && parameter.EndsWith("'"))
                    return parameter.Substring(1, parameter.Length - 2);
                return parameter;
            }
        }

        private sealed class Trigger
        {
            private readonly MessageBinding _binding;
            private readonly ActionMessage _message;

            public Trigger(MessageBinding binding, ActionMessage message)
            {
                _binding = binding;
                _message = message;
            }

            public void Fire(object sender, EventArgs e)
            {
                _binding.Fire(_message, e);
            }
        }
    }
}
