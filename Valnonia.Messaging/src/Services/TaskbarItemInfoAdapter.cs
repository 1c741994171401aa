using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using System.Windows.Shell;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Services;

/// <summary>
/// ITaskbarItemInfo over the main window's WPF TaskbarItemInfo, so services can set the overlay,
/// progress and thumb buttons without WPF types. Must be used on the UI thread.
/// </summary>
public class TaskbarItemInfoAdapter : ITaskbarItemInfo
{
    private readonly TaskbarItemInfo taskbarItemInfo;
    private readonly ObservableCollection<IThumbButtonInfo> thumbButtonInfos = new();

    public TaskbarItemInfoAdapter(TaskbarItemInfo taskbarItemInfo)
    {
        this.taskbarItemInfo = taskbarItemInfo;
        // The WPF collection is rebuilt from this one on every change; only buttons made by
        // TaskbarUIFactory carry a WPF button to show.
        thumbButtonInfos.CollectionChanged += (s, e) =>
        {
            this.taskbarItemInfo.ThumbButtonInfos.Clear();
            foreach (var button in thumbButtonInfos.OfType<ThumbButtonInfoAdapter>())
                this.taskbarItemInfo.ThumbButtonInfos.Add(button.Button);
        };
    }

    /// <summary>
    /// Takes an ImageSource; null or any other value clears the overlay.
    /// </summary>
    public object? Overlay
    {
        get => taskbarItemInfo.Overlay;
        set => taskbarItemInfo.Overlay = value as ImageSource;
    }

    public object ProgressState
    {
        get => taskbarItemInfo.ProgressState;
        set => taskbarItemInfo.ProgressState = value is TaskbarItemProgressState state ? state : TaskbarItemProgressState.None;
    }

    public double ProgressValue
    {
        get => taskbarItemInfo.ProgressValue;
        set => taskbarItemInfo.ProgressValue = value;
    }

    public ICollection<IThumbButtonInfo> ThumbButtonInfos => thumbButtonInfos;
}
