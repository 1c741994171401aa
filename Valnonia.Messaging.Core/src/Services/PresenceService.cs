/*
 * Holds the user's presence status and raises PresenceChanged when it changes, through two write
 * paths. The CurrentStatus setter only updates and notifies listeners. SetPresence also requires
 * the client to be ready, and then sends the new status to the bridge as its JSON property name.
 * Both ignore a value equal to the current one, so listeners never see a repeat.
 */
using System;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Enums;
using Serilog;

namespace Valnonia.Messaging.Core.Services;

public class PresenceService : IPresenceService
{
    private static readonly ILogger Logger = Log.ForContext<PresenceService>();
    private readonly IManaSSFBridge manaSSFBridge;
    private readonly Func<bool> isClientReadyProvider;

    private PresenceCategory currentStatus = PresenceCategory.NoPresence;

    public event Action<PresenceCategory>? PresenceChanged;

    public PresenceCategory CurrentStatus
    {
        get => currentStatus;
        set
        {
            if (currentStatus != value)
            {
                currentStatus = value;
                PresenceChanged?.Invoke(value);
                Logger.Information("Presence status changed via CurrentStatus to: {Status}", value);
            }
        }
    }

    public PresenceService(IManaSSFBridge manaSSFBridge, Func<bool> isClientReadyProvider)
    {
        this.manaSSFBridge = manaSSFBridge;
        this.isClientReadyProvider = isClientReadyProvider;
    }

    public virtual void SetPresence(PresenceCategory newStatus)
    {
        if (currentStatus != newStatus)
        {
            // When the client is not ready nothing changes, so a later call with the same value
            // still counts as a change and is retried.
            if (!isClientReadyProvider())
            {
                Logger.Warning("Client is not ready. Skipping presence status update and bridge notification: {Status}", newStatus);
                return;
            }

            currentStatus = newStatus;
            PresenceChanged?.Invoke(newStatus);
            Logger.Information("Presence status changed to: {Status}", newStatus);
            manaSSFBridge.SendPresenceStatus(newStatus.GetJsonPropertyName());
        }
    }
}
