/*
 * Taskbar contracts that keep overlays and progress state untyped, so no UI framework type appears
 * here. ITaskbarUIFactory builds overlay objects from a presence and a badge count, and thumb
 * buttons from a description and an image URI. ITaskbarItemInfo exposes matching properties.
 */
using System.Collections.Generic;

namespace Valnonia.Messaging.Core.Interfaces
{
    public interface ITaskbarDependencies
    {
        void SetOverlay(object overlay);

        void ClearOverlay();

        void SetProgressState(object state);

        void SetProgressValue(double value);
    }

    public interface ITaskbarItemInfo
    {
        object? Overlay { get; set; }

        object ProgressState { get; set; }

        double ProgressValue { get; set; }

        ICollection<IThumbButtonInfo> ThumbButtonInfos { get; }
    }

    public interface ITaskbarUIFactory
    {
        object CreateCompositeOverlay(Valnonia.Messaging.Enums.PresenceCategory presence, int badgeCount);
        IThumbButtonInfo CreateThumbButton(string description, string imageUri);
    }

    public interface IThumbButtonInfo
    {
        event System.EventHandler Click;
    }
}
