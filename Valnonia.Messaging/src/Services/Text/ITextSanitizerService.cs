/*
 * One-method contract that returns a sanitized form of the given text.
 */
namespace Valnonia.Messaging.Services.Text;

public interface ITextSanitizerService
{
    string Sanitize(string inputText);
}
