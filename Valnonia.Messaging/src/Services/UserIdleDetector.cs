using System;
using System.Runtime.InteropServices;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Services;

/// <summary>
/// Measures how long the user has been idle, from the time of the last keyboard or mouse input.
/// </summary>
public class UserIdleDetector : IUserIdleDetector
{
    [StructLayout(LayoutKind.Sequential)]
    private struct LASTINPUTINFO
    {
        public uint cbSize;
        public uint dwTime;
    }

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool GetLastInputInfo(ref LASTINPUTINFO info);

    /// <summary>
    /// Returns the idle time in milliseconds, which the activity service compares with its
    /// threshold; 0 when it cannot be read.
    /// </summary>
    public uint GetIdleTimeMs()
    {
        var info = new LASTINPUTINFO { cbSize = (uint)Marshal.SizeOf<LASTINPUTINFO>() };
        if (!GetLastInputInfo(ref info)) return 0;

        // Both are 32-bit tick counts, so the unsigned difference stays correct across wrap-around.
        return unchecked((uint)Environment.TickCount - info.dwTime);
    }
}
