using Valnonia.Messaging.Core.Application.DTOs.Common;

namespace Valnonia.Messaging.Core.Application.DTOs.Settings;

/// <summary>
/// One display as reported to the page; Index is 1-based.
/// </summary>
public class DisplayModel
{
    public string? Id { get; set; }
    public string? Name { get; set; }
    public bool IsPrimary { get; set; }
    public int Index { get; set; }
    public Rect? Bounds { get; set; }
    public Rect? WorkArea { get; set; }
}
