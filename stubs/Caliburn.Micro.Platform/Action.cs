// Stand-in for the WPF platform part of Caliburn.Micro (not served here): Action.Invoke, which a view's code-behind calls to run a
// view model method by name (Views/ChatSessionView.xaml.cs), and the method call that Message.Attach shares.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Caliburn.Micro
{
    public static class Action
    {
        /// <summary>
        /// Calls the target's public method of that name that takes as many arguments as are given.
        /// </summary>
        public static void Invoke(object target, string methodName, DependencyObject view = null, FrameworkElement source = null, object eventArgs = null, object[] parameters = null)
        {
            CallMethod(target, methodName, parameters ?? new object[0]);
        }

        /// <summary>
        /// Among overloads with as many parameters, the one whose parameter types take the arguments is preferred. A text
        /// argument is converted to the parameter's type when it is not of that type already. A method's returned task is
        /// left to run.
        /// </summary>
        internal static object CallMethod(object target, string methodName, object[] arguments)
        {
            MethodInfo method = target == null ? null : target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == methodName && m.GetParameters().Length == arguments.Length)
                .OrderBy(m => m.GetParameters().Where((p, i) => arguments[i] == null || p.ParameterType.IsInstanceOfType(arguments[i])).Count() == arguments.Length ? 0 : 1)
                .FirstOrDefault();
            if (method == null) throw new InvalidOperationException(string.Format("No target found for method {0}.", methodName));

            ParameterInfo[] parameterInfos = method.GetParameters();
            object[] values = new object[arguments.Length];
            for (int i = 0; i < arguments.Length; i++)
            {
                object argument = arguments[i];
                Type parameterType = parameterInfos[i].ParameterType;
                if (argument is string && !parameterType.IsInstanceOfType(argument))
                    argument = TypeDescriptor.GetConverter(parameterType).ConvertFrom(null, CultureInfo.InvariantCulture, argument);
                values[i] = argument;
            }
            return method.Invoke(target, values);
        }
    }
}
