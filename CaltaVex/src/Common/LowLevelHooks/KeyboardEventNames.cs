namespace CaltaVex.Common.LowLevelHooks
{
    /// <summary>
    /// Keyboard messages a low-level keyboard hook receives in wParam, named by their WM_ value.
    /// </summary>
    public enum KeyboardEventNames
    {
        KeyDown = 0x0100,
        KeyUp = 0x0101,
        SystemKeyDown = 0x0104,
        SystemKeyUp = 0x0105
    }
}
