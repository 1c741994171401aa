/*
 * Checks AppSettingsService over in-memory registry values. It covers which source supplies a
 * setting, how packaged builds replace HKCU with packaged storage, how user changes are written
 * and raised, and how raw stored values of mixed types become typed properties. A second Settings
 * call over the same MemoryConfig acts as a restart that reads back what the first instance wrote.
 */
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Core.Services;

namespace Valnonia.Messaging.Core.Tests;

public class SettingsTests
{
    /// <summary>
    /// Each listed source holds its own pod URL; the first in policy, user, machine order wins.
    /// </summary>
    [Theory]
    [InlineData(SettingSource.GpoHklm, SettingSource.GpoHklm, SettingSource.GpoHkcu, SettingSource.Hkcu, SettingSource.Hklm)]
    [InlineData(SettingSource.GpoHkcu, SettingSource.GpoHkcu, SettingSource.Hkcu, SettingSource.Hklm)]
    [InlineData(SettingSource.Hkcu, SettingSource.Hkcu, SettingSource.Hklm)]
    [InlineData(SettingSource.Hklm, SettingSource.Hklm)]
    [InlineData(SettingSource.Default)]
    public void PolicyWinsOverUserOverMachineOverDefaultAndSourceIsRecorded(SettingSource expected, params SettingSource[] stored)
    {
        var config = new MemoryConfig();
        foreach (var source in stored)
        {
            // Each source stores a URL naming itself, so the value read shows which source won.
            // For example, with GpoHkcu, Hkcu and Hklm stored, the result is the GpoHkcu URL and
            // the recorded source is GpoHkcu.
            config.With(source, "PodUrl", $"https://{source}.pod.example");
        }

        var settings = config.Settings();

        // With nothing stored, the URL is the built-in tenant default and the source is Default.
        Assert.Equal(expected == SettingSource.Default ? "https://<tenant>.pod.example" : $"https://{expected}.pod.example", settings.PodUrl);
        Assert.Equal(expected, settings.GetSettingSource("PodUrl"));
    }

    [Fact]
    public void PackagedBuildReadsAndWritesPackagedStorageInsteadOfHkcu()
    {
        var packaged = new PackagedStore();
        packaged.Values["AlwaysOnTop"] = true;
        var config = new MemoryConfig().With(SettingSource.Hkcu, "AlwaysOnTop", false).With(SettingSource.Hkcu, "PodUrl", "https://hkcu.pod.example");

        // Supplying a packaged store builds a packaged Package. Msix then takes the place of HKCU
        // for both reading and writing.
        var settings = config.Settings(packaged);
        Assert.True(settings.AlwaysOnTop);
        Assert.Equal(SettingSource.Msix, settings.GetSettingSource("AlwaysOnTop"));
        // A value only in HKCU, left by an unpackaged install, is never read.
        Assert.Equal(("https://<tenant>.pod.example", SettingSource.Default), (settings.PodUrl, settings.GetSettingSource("PodUrl")));

        // The write goes to the packaged store as a bool, and HKCU never receives the key.
        settings.MinimizeOnClose = false;
        Assert.Equal(false, packaged.Values["MinimizeOnClose"]);
        Assert.False(config.Values.ContainsKey((SettingSource.Hkcu, "MinimizeOnClose")));
    }

    /// <summary>
    /// A user change is saved under the key the next start reads, and raises one notification.
    /// </summary>
    [Theory]
    [InlineData(nameof(AppSettingsService.LaunchOnStartup))]
    [InlineData(nameof(AppSettingsService.FlashNotificationInTaskbar))]
    [InlineData(nameof(AppSettingsService.MinimizeOnClose))]
    [InlineData(nameof(AppSettingsService.AlwaysOnTop))]
    [InlineData(nameof(AppSettingsService.IsHardwareAccelerationEnabled))]
    [InlineData(nameof(AppSettingsService.UseClient2Daily))]
    [InlineData(nameof(AppSettingsService.Language))]
    [InlineData(nameof(AppSettingsService.NotificationPosition))]
    [InlineData(nameof(AppSettingsService.NotificationDisplay))]
    public void UserChangePersistsAcrossRestart(string property)
    {
        var config = new MemoryConfig();
        var settings = config.Settings();
        var changes = new List<string>();
        settings.OnAppSettingsChanged += changes.Add;
        var info = typeof(AppSettingsService).GetProperty(property)!;
        // Boolean properties are flipped. Every other listed property receives the string de-DE,
        // which reflection's SetValue accepts only on a string-typed property.
        object changed = info.GetValue(settings) is bool b ? !b : "de-DE";

        info.SetValue(settings, changed);
        // The second identical set must not raise another change, so the name appears in changes
        // once.
        info.SetValue(settings, changed);

        Assert.Equal(new[] { property }, changes);
        // A fresh service over the same config reads the written value back and reports HKCU as
        // its source.
        var restarted = config.Settings();
        Assert.Equal(changed, info.GetValue(restarted));
        Assert.Equal(SettingSource.Hkcu, restarted.GetSettingSource(property));
    }

    /// <summary>
    /// Each row gives the registry key, the raw stored value, the property read and that property's
    /// value as text. Note that the CtWhitelist key feeds the CertificateWhitelist property.
    /// </summary>
    public static TheoryData<string, object, string, string> StoredValues => new()
    {
        // Booleans: bool, int or text; text that is neither keeps the default (true here).
        { "MinimizeOnClose", 0, "MinimizeOnClose", "False" },
        { "MinimizeOnClose", "false", "MinimizeOnClose", "False" },
        { "AlwaysOnTop", "2", "AlwaysOnTop", "True" },
        { "MinimizeOnClose", "yes", "MinimizeOnClose", "True" },
        // Logging level: 0..5, numeric text or a name in any case; anything else is Verbose.
        { "LoggingLevel", 3, "LoggingLevel", "Warning" },
        { "LoggingLevel", " 4 ", "LoggingLevel", "Error" },
        { "LoggingLevel", "information", "LoggingLevel", "Information" },
        { "LoggingLevel", 9, "LoggingLevel", "Verbose" },
        // Only "native" selects native toasts.
        { "NotificationStyle", "NATIVE", "NotificationStyle", "native" },
        { "NotificationStyle", 1, "NotificationStyle", "custom" },
        // Whitelists: multi-strings trimmed, lower-cased, blanks dropped; other types give nothing.
        { "CtWhitelist", new[] { " Pod.Example.COM ", " ", "x.example" }, "CertificateWhitelist", "pod.example.com,x.example" },
        { "CtWhitelist", "pod.example.com", "CertificateWhitelist", "" },
        // The support link must be http(s).
        { "CustomSupportLinkAddress", " https://help.example/a ", "CustomSupportLinkAddress", "https://help.example/a" },
        { "CustomSupportLinkAddress", "javascript:alert(1)", "CustomSupportLinkAddress", "<null>" },
    };

    [Theory]
    [MemberData(nameof(StoredValues))]
    public void StoredValuesConvertToTheSettingType(string key, object stored, string property, string expected)
    {
        // The value is stored under HKLM, the lowest non-default source, and no other source holds
        // the key.
        var settings = new MemoryConfig().With(SettingSource.Hklm, key, stored).Settings();

        var value = typeof(AppSettingsService).GetProperty(property)!.GetValue(settings);

        // Null becomes <null> and string lists are comma-joined, so every row compares as a single
        // string.
        Assert.Equal(expected, value switch
        {
            null => "<null>",
            IEnumerable<string> list => string.Join(",", list),
            _ => value.ToString(),
        });
    }
}
