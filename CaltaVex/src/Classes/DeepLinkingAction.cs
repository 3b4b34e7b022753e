/*
 * Pairs a deep-link key and value with a callback that receives the value, a shell view model and
 * a start flag.
 */
using BrideMex.Common;
using CaltaVex.ViewModels;
using System;

namespace CaltaVex.Classes
{
    public class DeepLinkingAction
    {
        public String Key { get; private set; }
        public String Value { get; private set; }
        public Action<String, ShellViewModel, Boolean> Action { get; private set; }
        public DeepLinkingAction(String key, String value, Action<String, ShellViewModel, Boolean> action)
        {
            this.Key = key;
            this.Value = value;
            this.Action = action;
        }
        /// <summary>
        /// Passes Value, not Key, to the callback, and skips the call when NetEx.AnyNull returns
        /// true for the Action or the view model.
        /// </summary>
        public void Execute(ShellViewModel svm, Boolean startAction = false)
        {
            if (!NetEx.AnyNull(this.Action, svm))
                this.Action(this.Value, svm, startAction);
        }
        public bool IsMinimize()
        {
            return this.Key.EqualsEx("minimize");
        }
        public bool IsPasswordless()
        {
            return this.Key.Equals("passwordless");
        }
    }
}
