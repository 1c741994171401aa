using System.Threading.Tasks;
using Valnonia.Messaging.Core.Enums;

namespace Valnonia.Messaging.Core.Interfaces;

/// <summary>
/// Service for managing application startup task.
/// </summary>
public interface IStartupTaskService
{
    /// <summary>
    /// Gets the current state of the startup task.
    /// Returns null if the state cannot be determined.
    /// </summary>
    Task<StartupTaskState?> GetStateAsync();

    /// <summary>
    /// Requests to enable the startup task. May prompt the user on some platforms.
    /// </summary>
    Task<StartupTaskState> RequestEnableAsync();

    /// <summary>
    /// Disables the startup task.
    /// </summary>
    Task DisableAsync();
}
