using System;

namespace Valnonia.Messaging.Core.Interfaces;

/// <summary>
/// Service for managing snippet windows across screens
/// </summary>
public interface ISnippetWindows
{
    /// <summary>
    /// Event raised when snippet is captured
    /// </summary>
    event EventHandler<string> SnippetCaptured;

    /// <summary>
    /// Event raised when snippet capture is cancelled
    /// </summary>
    event EventHandler Cancelled;

    /// <summary>
    /// Shows snippet windows
    /// </summary>
    void Show();

    /// <summary>
    /// Closes all snippet windows
    /// </summary>
    void Close();
}
