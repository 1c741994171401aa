/*
 * Exposes user32 and kernel32 functions as instance methods; each method forwards straight to one
 * native import, except FlashWindowEx, which first packs its arguments into the structure the
 * native call expects.
 */
using System;
using System.Runtime.InteropServices;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Services;

/// <summary>
/// Win32 calls used to bring a window to the foreground and to flash its taskbar button.
/// </summary>
public class NativeWindowApi : INativeWindowApi
{
    /// <summary>
    /// Sequential layout keeps the fields in declared order, matching the native FLASHWINFO.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct FLASHWINFO
    {
        /// <summary>
        /// Must hold the structure's unmanaged size in bytes, or the call fails.
        /// </summary>
        public uint cbSize;
        public IntPtr hwnd;
        /// <summary>
        /// Flash flags, passed through from the caller unchanged.
        /// </summary>
        public uint dwFlags;
        public uint uCount;
        /// <summary>
        /// Flash rate in milliseconds; zero uses the cursor blink rate.
        /// </summary>
        public uint dwTimeout;
    }

    /// <summary>
    /// EntryPoint binds the Native-suffixed managed name to the real export.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
    private static extern IntPtr GetForegroundWindowNative();

    [DllImport("kernel32.dll", EntryPoint = "GetCurrentThreadId")]
    private static extern uint GetCurrentThreadIdNative();

    /// <summary>
    /// Returns the id of the thread that created the window and writes its process id.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId")]
    private static extern uint GetWindowThreadProcessIdNative(IntPtr hWnd, out uint processId);

    /// <summary>
    /// The Bool marshalling maps the four-byte Win32 BOOL in both directions.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "AttachThreadInput")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool AttachThreadInputNative(uint idAttach, uint idAttachTo, [MarshalAs(UnmanagedType.Bool)] bool attach);

    [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool SetForegroundWindowNative(IntPtr hWnd);

    [DllImport("user32.dll", EntryPoint = "FlashWindowEx")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool FlashWindowExNative(ref FLASHWINFO info);

    public IntPtr GetForegroundWindow() => GetForegroundWindowNative();

    public uint GetCurrentThreadId() => GetCurrentThreadIdNative();

    public uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId) => GetWindowThreadProcessIdNative(hWnd, out processId);

    public bool AttachThreadInput(uint idAttach, uint idAttachTo, bool attach) => AttachThreadInputNative(idAttach, idAttachTo, attach);

    public bool SetForegroundWindow(IntPtr hWnd) => SetForegroundWindowNative(hWnd);

    public bool FlashWindowEx(IntPtr hWnd, uint flags, uint count, uint timeout)
    {
        // On a 64-bit process SizeOf gives 32: four 4-byte fields plus the 8-byte handle, with
        // padding before and after the handle.
        var info = new FLASHWINFO
        {
            cbSize = (uint)Marshal.SizeOf<FLASHWINFO>(),
            hwnd = hWnd,
            dwFlags = flags,
            uCount = count,
            dwTimeout = timeout
        };
        // Passed by ref because the native function takes a pointer to the structure.
        return FlashWindowExNative(ref info);
    }
}
