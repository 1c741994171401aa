/*
 * There are two phone link protocols: Tel is 0 and Sms is 1.
 */
namespace Valnonia.Messaging.Enums
{
    public enum PhoneNumberProtocol
    {
        Tel,
        Sms
    }
}
