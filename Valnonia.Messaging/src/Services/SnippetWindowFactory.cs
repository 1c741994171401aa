/*
 * Creates an annotation window for a captured bitmap and hands it the analytics service given at
 * construction, so callers get an IAnnotationWindow without depending on the concrete window type.
 */
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Interfaces;
using ISnippetWindowFactory = Valnonia.Messaging.Interfaces.ISnippetWindowFactory;
using Valnonia.Messaging.UI;
using System.Drawing;

namespace Valnonia.Messaging.Services;

public class SnippetWindowFactory : ISnippetWindowFactory
{
    private readonly IAnalyticsService analyticsService;
    public SnippetWindowFactory(IAnalyticsService analyticsService)
    {
        this.analyticsService = analyticsService;
    }
    public IAnnotationWindow CreateAnnotationWindow(Bitmap image)
    {
        return new AnnotationWindow(image, analyticsService);
    }
}
