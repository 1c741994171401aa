namespace Valnonia.Messaging.Core.Interfaces;

/// <summary>
/// Factory for creating platform-specific snippet windows.
/// </summary>
public interface ISnippetWindowFactory
{
    /// <summary>
    /// Creates a snippet window instance for a specific screen
    /// </summary>
    /// <param name="screen">Screen to capture</param>
    /// <param name="viewModel">Snippet view model</param>
    /// <returns>Platform-specific window</returns>
    object Create(object screen, object viewModel);
}
