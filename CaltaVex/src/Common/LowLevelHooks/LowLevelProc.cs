using System;

namespace CaltaVex.Common.LowLevelHooks
{
    /// <summary>
    /// Callback of a low-level Windows hook (SetWindowsHookEx).
    /// </summary>
    public delegate IntPtr LowLevelProc(int nCode, IntPtr wParam, IntPtr lParam);
}
