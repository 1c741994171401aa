using System.Threading.Tasks;

namespace Valnonia.Messaging.Core.Interfaces
{
    public interface IWebMessageService
    {
        /// <summary>
        /// Sends a message to page script; it does not wait for a reply.
        /// </summary>
        void PostMessage(object message);

        /// <summary>
        /// Evaluates a JavaScript expression in the web view
        /// </summary>
        /// <param name="script">The JavaScript expression to evaluate</param>
        Task ExecuteScriptAsync(string script);
    }
}
