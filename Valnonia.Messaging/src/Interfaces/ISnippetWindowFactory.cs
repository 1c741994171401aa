/*
 * Creates the annotation window for a given bitmap.
 */
using System.Drawing;

namespace Valnonia.Messaging.Interfaces;

public interface ISnippetWindowFactory
{
    IAnnotationWindow CreateAnnotationWindow(Bitmap bitmap);
}
