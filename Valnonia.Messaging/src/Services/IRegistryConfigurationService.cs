/*
 * Reads, writes and deletes Windows registry values, either by a key name or by a hive plus a
 * subkey path.
 */
using Microsoft.Win32;

namespace Valnonia.Messaging.Services;

public interface IRegistryConfigurationService
{
    object GetValue(string keyName, string valueName, object defaultValue);

    /// <summary>
    /// valueKind picks the registry data type to store, such as string or DWORD.
    /// </summary>
    void SetValue(string keyName, string valueName, object value, RegistryValueKind valueKind);

    object GetSubKeyValue(RegistryHive hive, string subKeyPath, string valueName);

    void SetSubKeyValue(RegistryHive hive, string subKeyPath, string valueName, object value);

    void DeleteSubKeyValue(RegistryHive hive, string subKeyPath, string valueName);

    void DeleteSubKeyTree(RegistryHive hive, string subKeyPath);
}
