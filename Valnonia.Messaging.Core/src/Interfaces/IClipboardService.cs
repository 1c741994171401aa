/*
 * Text-only clipboard access: read the current text or replace it.
 */
namespace Valnonia.Messaging.Core.Interfaces
{
    public interface IClipboardService
    {
        string GetText();
        void SetText(string text);
    }
}
