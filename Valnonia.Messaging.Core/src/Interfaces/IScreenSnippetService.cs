using System.Threading.Tasks;

namespace Valnonia.Messaging.Core.Interfaces;

/// <summary>
/// Service for capturing screen snippet/regions
/// </summary>
public interface IScreenSnippetService
{
    /// <summary>
    /// Capture a screenshot of a selected region of the screen
    /// </summary>
    /// <param name="hideApp">If true, hides the main window during capture</param>
    /// <returns>Task that completes when the snippet operation finishes</returns>
    Task DoScreenSnippetAsync(bool hideApp);
}
