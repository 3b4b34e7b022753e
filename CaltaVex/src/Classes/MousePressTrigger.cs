/*
 * A behaviors trigger that subscribes to either MouseUp or MouseDown on its attached element, as
 * chosen by MouseAction, and runs its actions only when that event matches the configured gesture.
 * MouseAction is read both on attach and on detach, so the handler is removed from the same event
 * it was added to only while the value stays unchanged. Gesture is stored as an InputGesture, but
 * only a MouseGesture can ever cause the actions to run.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace CaltaVex.Classes
{
    public class MousePressTrigger : TriggerBase<FrameworkElement>
    {
        public static readonly DependencyProperty MouseActionProperty =
          DependencyProperty.Register("MouseAction", typeof(MouseEventAction), typeof(MousePressTrigger));

        public static readonly DependencyProperty GestureProperty =
          DependencyProperty.Register("Gesture", typeof(InputGesture), typeof(MousePressTrigger));

        [TypeConverter(typeof(MouseGestureConverter))]
        [Category("MousePress Properties")]
        public InputGesture Gesture
        {
            get { return (InputGesture) GetValue(GestureProperty); }
            set { SetValue(GestureProperty, value); }
        }

        [Category("MousePress Properties")]
        public MouseEventAction MouseAction
        {
            get { return (MouseEventAction) GetValue(MouseActionProperty); }
            set { SetValue(MouseActionProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            // Any MouseAction other than MouseUp or MouseDown throws, so attaching fails unless
            // one of those two values is set.
            if (MouseAction == MouseEventAction.MouseUp)
                AssociatedObject.MouseUp += OnMousePress;
            else if (MouseAction == MouseEventAction.MouseDown)
                AssociatedObject.MouseDown += OnMousePress;
            else
                throw new ArgumentOutOfRangeException("KeyAction", string.Format("{0} is not support.", MouseAction));
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            // The same branches as in OnAttached pick the event to unsubscribe from.
            if (MouseAction == MouseEventAction.MouseUp)
                AssociatedObject.MouseUp -= OnMousePress;
            else if (MouseAction == MouseEventAction.MouseDown)
                AssociatedObject.MouseDown -= OnMousePress;
            else
                throw new ArgumentOutOfRangeException("KeyAction", string.Format("{0} is not support.", MouseAction));
        }

        private void OnMousePress(object sender, MouseEventArgs args)
        {
            // A null gesture, or one that is not a MouseGesture, makes the handler return without
            // running any action.
            var mouseGesture = Gesture as MouseGesture;
            if (mouseGesture == null)
                return;

            // Matches is given a null target, and each action receives null as its parameter.
            if (mouseGesture.Matches(null, args))
                InvokeActions(null);
        }
    }
}
