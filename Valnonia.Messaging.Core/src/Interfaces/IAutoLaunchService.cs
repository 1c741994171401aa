/*
 * Async contract to initialize, query and turn the app's auto-launch on or off.
 */
namespace Valnonia.Messaging.Core.Interfaces
{
    public interface IAutoLaunchService
    {
        Task InitializeAsync();
        Task<bool> IsAutoLaunchEnabledAsync();
        Task SetAutoLaunchAsync(bool enabled);
    }
}
