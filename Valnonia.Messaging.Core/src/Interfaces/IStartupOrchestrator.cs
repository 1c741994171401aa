using System.Threading.Tasks;

namespace Valnonia.Messaging.Core.Interfaces;

/// <summary>
/// Orchestrates application startup sequence
/// </summary>
public interface IStartupOrchestrator
{
    /// <summary>
    /// Executes the startup sequence asynchronously
    /// </summary>
    Task StartAsync();

    /// <summary>
    /// Executes command-line arguments
    /// </summary>
    /// <param name="args">Command-line arguments</param>
    /// <returns>True if arguments were handled, false to continue startup</returns>
    bool Execute(string[] args);
}
