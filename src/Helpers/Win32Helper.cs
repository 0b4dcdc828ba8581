/*
 * Installs global low-level mouse and keyboard hooks through SetWindowsHookEx. The mouse hook
 * comes back as an IDisposable that unhooks and frees its delegate. The keyboard hook lives in
 * static fields and closes every screenshot overlay on Escape. UninstallKeyBoardHook removes it,
 * and it should pair with each InstallKeyBoardHook because the fields hold only one hook.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reactive.Disposables;
using System.Runtime.InteropServices;
using FendeNo.Interop;

namespace FendeNo.Helpers
{
    public static class Win32Helper
    {
        private const string TAG = "Win32Helper";
        /// <summary>
        /// Keeps the keyboard delegate reachable while Windows can still call it.
        /// </summary>
        public static GCHandle mGcKeyBoardHandle;
        public static IntPtr mKeyBoardHookId;
        /// <summary>
        /// Virtual-key code compared against each key event's vkCode.
        /// </summary>
        public static int VK_ESCAPE = 0x001B;
        public static IDisposable SubscribeMouseHook(Action<MouseMessage, NativeMethods.MOUSEHOOKSTRUCT> callback)
        {
            // The GCHandle keeps this delegate alive while the hook is installed. The returned
            // disposable frees it only after unhooking.
            var gcHandle = GCHandle.Alloc((NativeMethods.HookProc)((int nCode, IntPtr wParam, IntPtr lParam) =>
            {
                if (nCode >= 0)
                {
                    NativeMethods.MOUSEHOOKSTRUCT hookStruct =
                    (NativeMethods.MOUSEHOOKSTRUCT)Marshal.PtrToStructure(lParam, typeof(NativeMethods.MOUSEHOOKSTRUCT));
                    // wParam carries the mouse message identifier, cast directly to MouseMessage.
                    callback((MouseMessage)(int)wParam, hookStruct);
                }

                // Every event is passed on, so other hooks and applications still receive it.
                return NativeMethods.CallNextHookEx(IntPtr.Zero, nCode, wParam, lParam);
            }));

            IntPtr hookId = NativeMethods.SetWindowsHookEx(
                    NativeMethods.HookType.WH_MOUSE_LL,
                    (NativeMethods.HookProc)gcHandle.Target,
                    Process.GetCurrentProcess().MainModule.BaseAddress,
                    0);

            if (hookId == IntPtr.Zero)
            {
                // A failed install throws with the Win32 error code instead of returning a
                // disposable.
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            return Disposable.Create(() =>
            {
                NativeMethods.UnhookWindowsHookEx(hookId);
                gcHandle.Free();

            });
        }


        public static NativeMethods.POINT GetPhysicalMousePosition()
        {
            NativeMethods.POINT pt = new NativeMethods.POINT();
            // Physical coordinates match the physical monitor rectangles that ScreenshotHelper
            // uses.
            NativeMethods.GetPhysicalCursorPos(ref pt);
            return pt;
        }

        public static void InstallKeyBoardHook(Action<MouseMessage, NativeMethods.MOUSEHOOKSTRUCT> callback)
        {
            mGcKeyBoardHandle = GCHandle.Alloc((NativeMethods.HookProc)KeyBoardHookProc);

            mKeyBoardHookId = NativeMethods.SetWindowsHookEx(
                    NativeMethods.HookType.WH_KEYBOARD_LL,
                    (NativeMethods.HookProc)mGcKeyBoardHandle.Target,
                    Process.GetCurrentProcess().MainModule.BaseAddress,
                    0);

            // Failure is only logged. The delegate handle stays allocated and mKeyBoardHookId
            // stays zero.
            if (mKeyBoardHookId == IntPtr.Zero)
            {
                Logger.Error(TAG, Marshal.GetLastWin32Error().ToString());
            }
        }

        public static IntPtr KeyBoardHookProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0)
            {
                NativeMethods.KEYBOARDHOOKSTRUCT keyBoardData =
                       (NativeMethods.KEYBOARDHOOKSTRUCT)Marshal.PtrToStructure(lParam, typeof(NativeMethods.KEYBOARDHOOKSTRUCT));
                // Any process's key press matching VK_ESCAPE closes every overlay, because this is
                // a global low-level hook.
                if (keyBoardData.vkCode == VK_ESCAPE)
                {
                    ScreenshotHelper.CloseAllScreenShotWindow();
                }
            }
            // Keys, Escape included, are still passed on to the next hook.
            return NativeMethods.CallNextHookEx(mKeyBoardHookId, nCode, wParam, lParam);
        }

        public static void UninstallKeyBoardHook()
        {
            try
            {
                if (mKeyBoardHookId != IntPtr.Zero)
                {
                    NativeMethods.UnhookWindowsHookEx(mKeyBoardHookId);
                }
                // Freed even when no hook was installed, since InstallKeyBoardHook allocates the
                // handle first. The catch covers Free on a handle that was already freed or never
                // allocated.
                mGcKeyBoardHandle.Free();
            }
            catch (Exception e)
            {
                Logger.Exception(TAG, e);
            }
        }
    }
}
