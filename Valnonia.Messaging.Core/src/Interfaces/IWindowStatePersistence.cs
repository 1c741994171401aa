/*
 * Declares where a setting came from and how window placement is saved and restored, separately
 * for normal and mini view. SettingSource numbers are set explicitly.
 */
namespace Valnonia.Messaging.Core.Interfaces
{
    public enum SettingSource
    {
        Default = 0,
        Hklm = 1,
        Hkcu = 2,
        Msix = 3,
        GpoHkcu = 4,
        GpoHklm = 5,
        CommandLine = 6
    }

    public interface IWindowStatePersistence
    {
        void SaveWindowState();

        bool RestoreWindowState();

        void SaveWindowStateInMiniView();

        bool RestoreWindowStateInMiniView();

        void SaveMiniViewFlag(bool isMiniView);

        bool WasRestoredInMiniView { get; }
    }
}
