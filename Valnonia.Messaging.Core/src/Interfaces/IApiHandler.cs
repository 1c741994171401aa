using System.Text.Json;

namespace Valnonia.Messaging.Core.Interfaces
{
    /// <summary>
    /// Handles one kind of message from the page, chosen by its "type".
    /// </summary>
    public interface IApiHandler
    {
        string MessageType { get; }

        Task HandleAsync(JsonElement payload, IWebMessageService webMessageService);
    }
}
