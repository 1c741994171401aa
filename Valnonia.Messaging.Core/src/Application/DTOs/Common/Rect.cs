/*
 * Immutable rectangle: X and Y give the position and Width and Height give the size, all set once
 * by the constructor.
 */
namespace Valnonia.Messaging.Core.Application.DTOs.Common;

/// <summary>
/// Screen rectangle in device-independent pixels.
/// </summary>
public readonly struct Rect
{
    public Rect(double x, double y, double width, double height)
    {
        X = x;
        Y = y;
        Width = width;
        Height = height;
    }

    public double X { get; }
    public double Y { get; }
    public double Width { get; }
    public double Height { get; }
}
