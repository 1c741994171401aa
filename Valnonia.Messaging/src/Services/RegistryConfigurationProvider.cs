using System;
using Microsoft.Win32;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Services;

/// <summary>
/// Serves the policy, machine and user setting sources from their registry keys. Multi-string
/// values come back as string[] and DWORDs as int.
/// </summary>
public class RegistryConfigurationProvider : IConfigurationProvider
{
    private static readonly ILogger Logger = Log.ForContext<RegistryConfigurationProvider>();

    private const string PolicyPath = @"SOFTWARE\Policies\Valnonia\Valnonia Messaging";
    private const string SettingsPath = @"SOFTWARE\Valnonia\Valnonia Messaging";

    private readonly IRegistryConfigurationService registryConfigurationService;

    public RegistryConfigurationProvider(IRegistryConfigurationService registryConfigurationService)
    {
        this.registryConfigurationService = registryConfigurationService;
    }

    public object? GetValue(SettingSource source, string key, object? defaultValue = null)
    {
        var keyName = GetKeyName(source);
        if (keyName == null) return defaultValue;

        try
        {
            return this.registryConfigurationService.GetValue(keyName, key, defaultValue!);
        }
        catch (Exception ex)
        {
            Logger.Warning(ex, "Failed to read {Key} from {Source}.", key, source);
            return defaultValue;
        }
    }

    public void SetValue(SettingSource source, string key, object value)
    {
        var keyName = GetKeyName(source);
        if (keyName == null)
        {
            Logger.Warning("Setting {Key} cannot be written to {Source}.", key, source);
            return;
        }

        // Booleans are stored as DWORD 0/1, which the settings service reads back as bool.
        var (data, kind) = value switch
        {
            bool b => ((object)(b ? 1 : 0), RegistryValueKind.DWord),
            int i => (i, RegistryValueKind.DWord),
            string[] strings => (strings, RegistryValueKind.MultiString),
            _ => (value.ToString() ?? string.Empty, RegistryValueKind.String)
        };

        try
        {
            this.registryConfigurationService.SetValue(keyName, key, data, kind);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Failed to write {Key} to {Source}.", key, source);
        }
    }

    /// <summary>
    /// Null for sources that are not in the registry.
    /// </summary>
    private static string? GetKeyName(SettingSource source) => source switch
    {
        SettingSource.GpoHklm => @"HKEY_LOCAL_MACHINE\" + PolicyPath,
        SettingSource.GpoHkcu => @"HKEY_CURRENT_USER\" + PolicyPath,
        SettingSource.Hklm => @"HKEY_LOCAL_MACHINE\" + SettingsPath,
        SettingSource.Hkcu => @"HKEY_CURRENT_USER\" + SettingsPath,
        _ => null
    };
}
