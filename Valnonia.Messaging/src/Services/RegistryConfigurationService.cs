using Microsoft.Win32;

namespace Valnonia.Messaging.Services;

/// <summary>
/// Reads and writes values in the Windows registry.
/// </summary>
public class RegistryConfigurationService : IRegistryConfigurationService
{
    /// <summary>
    /// keyName is a full key name starting with the hive, such as HKEY_CURRENT_USER\SOFTWARE\...;
    /// a missing key or value gives the default.
    /// </summary>
    public object GetValue(string keyName, string valueName, object defaultValue)
    {
        return Registry.GetValue(keyName, valueName, defaultValue) ?? defaultValue;
    }

    public void SetValue(string keyName, string valueName, object value, RegistryValueKind valueKind)
    {
        // Creates the key when it does not exist yet.
        Registry.SetValue(keyName, valueName, value, valueKind);
    }

    public object? GetSubKeyValue(RegistryHive hive, string subKeyPath, string valueName)
    {
        using var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default);
        using var key = baseKey.OpenSubKey(subKeyPath);
        return key?.GetValue(valueName);
    }

    /// <summary>
    /// An empty valueName sets the key's default value.
    /// </summary>
    public void SetSubKeyValue(RegistryHive hive, string subKeyPath, string valueName, object value)
    {
        using var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default);
        using var key = baseKey.CreateSubKey(subKeyPath, writable: true);
        key.SetValue(valueName, value);
    }

    public void DeleteSubKeyValue(RegistryHive hive, string subKeyPath, string valueName)
    {
        using var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default);
        using var key = baseKey.OpenSubKey(subKeyPath, writable: true);
        key?.DeleteValue(valueName, throwOnMissingValue: false);
    }

    public void DeleteSubKeyTree(RegistryHive hive, string subKeyPath)
    {
        using var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default);
        baseKey.DeleteSubKeyTree(subKeyPath, throwOnMissingSubKey: false);
    }
}
