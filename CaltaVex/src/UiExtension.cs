using System;
using System.Windows;
using System.Windows.Interop;
using ServiceStack.Logging;

namespace CaltaVex
{
    public static class UiExtension
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof (UIElement));

        public static IntPtr Handle(this Window window)
        {
            if (window == null) return IntPtr.Zero;
            try
            {
                var helper = new WindowInteropHelper(window);
                return helper.Handle;
            }
            catch (Exception ex)
            {
                Log.Error("Get handle for given Window throw exception.", ex);
                return IntPtr.Zero;
            }
        }
    }
}
