using System;
using System.Runtime.InteropServices;

namespace com.evritra.writeanywhere.Core
{
    /// <summary>The MSAA object ids a window event names (OBJID_ values).</summary>
    public enum AccessibilityObjectIds
    {
        OBJID_WINDOW = 0
    }

    /// <summary>
    /// Listens to one kind of window event of every process (SetWinEventHook, out of context, so the
    /// delegate runs on the thread that made the hook, which must pump messages) until Stop. The
    /// static members install and call on Windows hooks (SetWindowsHookEx).
    /// </summary>
    public class WinEventHook
    {
        public const uint EVENT_SYSTEM_FOREGROUND = 0x0003;
        public const uint EVENT_SYSTEM_ALERT = 0x0002;
        public const uint EVENT_SYSTEM_MOVESIZEEND = 0x000B;
        public const uint EVENT_SYSTEM_SCROLLINGEND = 0x0013;
        public const uint EVENT_OBJECT_LOCATIONCHANGE = 0x800B;
        public const uint EVENT_OBJECT_CONTENTSCROLLED = 0x8015;

        private const uint WINEVENT_OUTOFCONTEXT = 0x0000;

        public delegate void WinEventDelegate(IntPtr hWinEventHook, uint eventType, IntPtr hwnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime);

        public delegate int HookProc(int nCode, IntPtr wParam, IntPtr lParam);

        // Kept so the delegate lives as long as the native hook may call it.
        private readonly WinEventDelegate _callback;
        private IntPtr _hook;

        public WinEventHook(WinEventDelegate callback, uint eventType)
        {
            _callback = callback;
            _hook = SetWinEventHook(eventType, eventType, IntPtr.Zero, _callback, 0, 0, WINEVENT_OUTOFCONTEXT);
        }

        public void Stop()
        {
            if (_hook != IntPtr.Zero)
            {
                UnhookWinEvent(_hook);
                _hook = IntPtr.Zero;
            }
        }

        [DllImport("user32.dll")]
        private static extern IntPtr SetWinEventHook(uint eventMin, uint eventMax, IntPtr hmodWinEventProc, WinEventDelegate lpfnWinEventProc, uint idProcess, uint idThread, uint dwFlags);

        [DllImport("user32.dll")]
        private static extern bool UnhookWinEvent(IntPtr hWinEventHook);

        [DllImport("user32.dll")]
        public static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll")]
        public static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        public static extern int CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);
    }
}
