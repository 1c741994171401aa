/*
 * Window contract for annotating an image, shown modally, that exposes the annotated result as a
 * string.
 */
using System.Windows;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Interfaces;

public interface IAnnotationWindow : IWindow
{
    string AnnotatedImage { get; }

    Window Owner { get; set; }

    bool? ShowDialog();
}
