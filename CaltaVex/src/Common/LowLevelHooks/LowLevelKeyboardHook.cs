/*
 * Installs a system-wide low-level keyboard hook and publishes a KeyMsg through the Caliburn event
 * aggregator when the configured activation key is pressed with exactly the configured modifiers.
 * The native callback decodes each keystroke into a KeyMsg and reads the Ctrl, Alt, Shift and Win
 * state only for the activation key. It always passes the keystroke on to the next hook. Hook must
 * be called to start listening, and Unhook, Dispose or the finalizer removes the hook.
 */
using Caliburn.Micro;
using BrideMex.Common;
using ServiceStack.Logging;
using ILog = ServiceStack.Logging.ILog;
using LogManager = ServiceStack.Logging.LogManager;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Input;

namespace CaltaVex.Common.LowLevelHooks
{
    #region Structure

    /// <summary>
    /// The sequential layout and field order match the native low-level keyboard hook structure, so
    /// Marshal.PtrToStructure can copy it from the lParam pointer. Reordering the fields would
    /// break that copy.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct KBDLLHOOKSTRUCT
    {
        private int vkCode;
        private uint scanCode;
        private uint flags;
        private uint time;
        private IntPtr dwExtraInfo;

        public int VkCode
        {
            get { return vkCode; }
            set { vkCode = value; }
        }

        public uint ScanCode
        {
            get { return scanCode; }
            set { scanCode = value; }
        }

        public uint Flags
        {
            get { return flags; }
            set { flags = value; }
        }

        public uint Time
        {
            get { return time; }
            set { time = value; }
        }

        public IntPtr DwExtraInfo
        {
            get { return dwExtraInfo; }
            set { dwExtraInfo = value; }
        }
    }

    #endregion

    #region KeyboardHook

    public sealed class KeyboardHook : IDisposable, IHook
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof (KeyboardHook));

        private IntPtr _hookId = IntPtr.Zero;
        /// <summary>
        /// The delegate is kept in a field for the life of the object. A delegate handed to native
        /// code only as a temporary could be garbage collected while Windows still calls it.
        /// </summary>
        private readonly LowLevelProc _callback;
        private bool _hooked;
        private readonly IEventAggregator _eventAggregator;

        public KeyboardHook(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            if (_eventAggregator == null) Log.Warn("KeyboardHook construction fail with EventAggregator equals to null.");
            _callback = KeyboardHookCallback;
        }

        /// <summary>
        /// The finalizer removes the hook if Dispose was never called. Dispose suppresses
        /// finalization once the hook is already removed.
        /// </summary>
        ~KeyboardHook()
        {
            Unhook();
        }

        #region IDisposable members

        public void Dispose()
        {
            Unhook();
            GC.SuppressFinalize(this);
        }

        #endregion

        #region IHook members

        public void Hook()
        {
            _hookId = Win32.SetWindowsHook(Win32.Hooks.WH_KEYBOARD_LL, _callback);
            _hooked = true;
        }

        public void Unhook()
        {
            // The _hooked flag makes repeated Unhook, Dispose and finalizer calls remove the hook
            // at most once.
            if (!_hooked) return;
            NativeMethods.UnhookWindowsHookEx(_hookId);
            _hooked = false;
        }

        #endregion

        #region private method

        private IntPtr KeyboardHookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            // A negative nCode means the message must not be processed here and only goes on to
            // CallNextHookEx.
            if (nCode >= 0) {
                var eventName = KeyboardEx.ConvertName(wParam);
                var message = CreateKeyDownMsg(eventName, lParam);
                // Only key-down events count. SystemKeyDown is included because a key pressed
                // while Alt is held arrives as a system key-down instead of a normal key-down.
                if (message.Key == Config.ActivateKey && (message.KeyboardEventName == KeyboardEventNames.KeyDown || message.KeyboardEventName == KeyboardEventNames.SystemKeyDown)) {
                    // determine modifier only if the message is able to publish
                    message.Modifier = KeyboardEx.CheckModifier();
                    // The modifier match is exact: with an activation modifier of Ctrl|Alt,
                    // holding Ctrl+Alt+Shift adds Shift to the result, so nothing is published.
                    if (message.Modifier == Config.ActivateKeyModifier) Publish(message);
                }
            }

            // Calling the next hook on every path lets other hooks and applications still receive
            // the key, even one that has been published.
            return NativeMethods.CallNextHookEx(_hookId, nCode, wParam, lParam);
        }

        private KeyMsg CreateKeyDownMsg(KeyboardEventNames eventName, IntPtr lParam)
        {
            try {
                var hookStruct = (KBDLLHOOKSTRUCT) Marshal.PtrToStructure(lParam, typeof (KBDLLHOOKSTRUCT));
                var key = KeyInterop.KeyFromVirtualKey(hookStruct.VkCode);
                return new KeyMsg {Key = key, KeyboardEventName = eventName};
            }
            catch (Exception ex) {
                Log.Warn("Convert to key message fail. lParam: " + lParam, ex);
                // If decoding fails, the default KeyMsg has Key.None, which does not match an
                // activation key other than None.
                return new KeyMsg();
            }
        }

        private void Publish(KeyMsg message)
        {
            if (_eventAggregator == null) return;
            // The handler runs as a new task, which keeps the work off the hook callback. Faults
            // from that task are sent to Log.Handle instead of being thrown.
            _eventAggregator.PublishAsync(message, action => Task.Factory.StartNew(action).Unwrap().Catch(aex => Log.Handle("Low Level Key hook publish Execute Fail", aex)));
        }

        #endregion
    }

    #endregion

    #region KeyboardEx

    public static class KeyboardEx
    {
        public const int VK_SHIFT = 0x10;
        public const int VK_CONTROL = 0x11;
        public const int VK_ALT = 0x12;
        public const int VK_LWIN = 0x5B;
        public const int VK_RWIN = 0x5C;

        private static IntPtr WM_KEYDOWN = new IntPtr(0x0100);
        private static IntPtr WM_KEYUP = new IntPtr(0x0101);
        private static IntPtr WM_SYS_KEYDOWN = new IntPtr(0x0104);
        private static IntPtr WM_SYS_KEYUP = new IntPtr(0x0105);

        public static bool CheckKey(int vkcode)
        {
            short vk = NativeMethods.GetKeyState(vkcode);
            // GetKeyState sets the high-order bit (0x8000) while the key is held down.
            return ((vk & 0x8000) != 0);
        }

        public static bool CheckCtrl()
        {
            return CheckKey(VK_CONTROL);
        }

        /// <summary>
        /// These private extension overloads each OR one modifier flag into the value when that key
        /// is down, so CheckModifier can chain them.
        /// </summary>
        private static KeyModifier CheckCtrl(this KeyModifier value)
        {
            if (CheckCtrl()) return value | KeyModifier.Ctrl;
            return value;
        }

        public static bool CheckAlt()
        {
            return CheckKey(VK_ALT);
        }

        private static KeyModifier CheckAlt(this KeyModifier value)
        {
            if (CheckAlt()) return value | KeyModifier.Alt;
            return value;
        }

        public static bool CheckShift()
        {
            return CheckKey(VK_SHIFT);
        }

        private static KeyModifier CheckShift(this KeyModifier value)
        {
            if (CheckShift()) return value | KeyModifier.Shift;
            return value;
        }

        public static bool CheckWin()
        {
            return CheckKey(VK_LWIN) || CheckKey(VK_RWIN);
        }

        private static KeyModifier CheckWin(this KeyModifier value)
        {
            if (CheckWin()) return value | KeyModifier.Win;
            return value;
        }

        public static KeyModifier CheckModifier()
        {
            var result = KeyModifier.NoMod;
            // For example, with only Ctrl and the left Win key held, this returns Ctrl|Win.
            result = result.CheckCtrl().CheckAlt().CheckShift().CheckWin();
            return result;
        }

        public static KeyboardEventNames ConvertName(IntPtr wParam)
        {
            if (wParam.Equals(WM_KEYDOWN)) return KeyboardEventNames.KeyDown;
            if (wParam.Equals(WM_KEYUP)) return KeyboardEventNames.KeyUp;
            if (wParam.Equals(WM_SYS_KEYDOWN)) return KeyboardEventNames.SystemKeyDown;
            if (wParam.Equals(WM_SYS_KEYUP)) return KeyboardEventNames.SystemKeyUp;
            // Any unrecognized message is treated as KeyDown.
            return KeyboardEventNames.KeyDown;
        }
    }

    #endregion

    #region KeyMsg

    public struct KeyMsg
    {
        #region Members

        private KeyModifier modifier;
        private KeyboardEventNames keyboardEventName;
        private Key key;

        public KeyModifier Modifier
        {
            get { return modifier; }
            set { modifier = value; }
        }

        public KeyboardEventNames KeyboardEventName
        {
            get { return keyboardEventName; }
            set { keyboardEventName = value; }
        }

        public Key Key
        {
            get { return key; }
            set { key = value; }
        }

        #endregion
    }

    #endregion

    #region Win32

    internal static class Win32
    {
        public static IntPtr SetWindowsHook(int hookType, LowLevelProc callback)
        {
            IntPtr result;
            using (Process curProcess = Process.GetCurrentProcess())
            using (ProcessModule curModule = curProcess.MainModule)
            {
                var moduleHandle = NativeMethods.GetModuleHandle(curModule.ModuleName);
                // Passing thread id 0 with the current module's handle makes the hook global, so
                // it sees keystrokes from all desktop threads and not just this process.
                result = NativeMethods.SetWindowsHookEx(hookType, callback, moduleHandle, 0);
            }
            return result;
        }

        public static class Hooks
        {
            public const int WH_KEYBOARD_LL = 13;
            public const int WH_MOUSE_LL = 14;
        }
    }

    #endregion
}
