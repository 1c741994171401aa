/*
 * Idle-tracking contracts; the start threshold and the reported idle time are both in
 * milliseconds.
 */
using System;

namespace Valnonia.Messaging.Core.Interfaces
{
    public interface IUserActivityService : System.IDisposable
    {
        void SetThresholdAndStart(int thresholdMs);
    }

    public interface IUserIdleDetector
    {
        uint GetIdleTimeMs();
    }
}
