using System;

namespace CaltaVex.Common.LowLevelHooks
{
    /// <summary>
    /// Modifier keys held with a hotkey. Values are flags, so a set such as Ctrl | Alt is one
    /// value; the numbers match the stored registry value ActivateKeyModifier.
    /// </summary>
    [Flags]
    public enum KeyModifier
    {
        NoMod = 0,
        Alt = 1,
        Ctrl = 2,
        Shift = 4,
        Win = 8
    }
}
