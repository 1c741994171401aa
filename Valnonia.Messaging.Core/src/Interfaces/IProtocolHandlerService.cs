using Valnonia.Messaging.Enums;

namespace Valnonia.Messaging.Core.Interfaces
{
    public interface IProtocolHandlerService
    {
        void ProcessArgs(string[] args);
        void NotifyBridgeAvailable(IManaSSFBridge bridge);
        void RegisterPhoneNumberServices(IManaSSFBridge bridge, IEnumerable<PhoneNumberProtocol> protocols);
        void UnregisterPhoneNumberServices(IEnumerable<PhoneNumberProtocol> protocols);
        void CacheForRetry(string uri);
        void CachePhoneNumberForRetry(string uri);
    }

    /// <summary>
    /// Registers the app with the operating system as the handler of its link schemes.
    /// </summary>
    public interface IProtocolRegistrationService
    {
        /// <summary>
        /// Registers valnonia, tel and sms for the given executable; null means the running one.
        /// </summary>
        void RegisterProtocols(string? executablePath);

        void RegisterPhoneNumberProtocols(IEnumerable<PhoneNumberProtocol> protocols);
    }
}
