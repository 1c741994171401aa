/*
 * The explicit values 0 to 4 let an integer cast between this and the mirrored enum keep each
 * state.
 */
namespace Valnonia.Messaging.Core.Enums
{
    /// <summary>
    /// Values mirror Windows.ApplicationModel.StartupTaskState.
    /// </summary>
    public enum StartupTaskState
    {
        Disabled = 0,
        DisabledByUser = 1,
        Enabled = 2,
        DisabledByPolicy = 3,
        EnabledByPolicy = 4
    }
}
