using System.Text.Json;
using System.Text.Json.Serialization;

namespace Valnonia.Messaging.Core.Helpers
{
    /// <summary>
    /// Provides centralized JSON serialization options for the application.
    /// </summary>
    public static class JsonSerializationHelper
    {
        /// <summary>
        /// Gets the default JSON serializer options used throughout the application.
        /// </summary>
        public static JsonSerializerOptions DefaultOptions { get; } = CreateDefaultOptions();

        /// <summary>
        /// Built once and shared; changing these options affects every caller, including property
        /// matching that ignores case.
        /// </summary>
        private static JsonSerializerOptions CreateDefaultOptions()
        {
            return new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                Converters = { new SafeStringConverter() }
            };
        }
    }
}
