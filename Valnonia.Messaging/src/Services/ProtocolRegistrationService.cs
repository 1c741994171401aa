using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Enums;

namespace Valnonia.Messaging.Services;

/// <summary>
/// Registers the app's link schemes for the current user under Software\Classes. Packaged
/// installs declare them in the package manifest instead, so nothing is written there.
/// </summary>
public class ProtocolRegistrationService : IProtocolRegistrationService
{
    private static readonly ILogger Logger = Log.ForContext<ProtocolRegistrationService>();

    private static readonly string[] Protocols = { "valnonia", "tel", "sms" };

    private readonly IRegistryConfigurationService registryConfigurationService;
    private readonly IPackageService packageService;

    public ProtocolRegistrationService(IRegistryConfigurationService registryConfigurationService, IPackageService packageService)
    {
        this.registryConfigurationService = registryConfigurationService;
        this.packageService = packageService;
    }

    public void RegisterProtocols(string? executablePath)
    {
        foreach (var scheme in Protocols)
        {
            this.Register(scheme, executablePath);
        }
    }

    public void RegisterPhoneNumberProtocols(IEnumerable<PhoneNumberProtocol> protocols)
    {
        foreach (var protocol in protocols)
        {
            this.Register(protocol.GetScheme(), null);
        }
    }

    private void Register(string scheme, string? executablePath)
    {
        if (this.packageService.IsPackaged)
        {
            Logger.Debug("Packaged install; protocol {Scheme} is declared in the manifest.", scheme);
            return;
        }

        var exe = executablePath ?? Environment.ProcessPath;
        if (string.IsNullOrEmpty(exe))
        {
            Logger.Warning("No executable path to register protocol {Scheme}.", scheme);
            return;
        }

        var keyPath = @"Software\Classes\" + scheme;
        // An empty value name writes the key's default value.
        this.registryConfigurationService.SetSubKeyValue(RegistryHive.CurrentUser, keyPath, string.Empty, "URL:" + scheme);
        this.registryConfigurationService.SetSubKeyValue(RegistryHive.CurrentUser, keyPath, "URL Protocol", string.Empty);
        this.registryConfigurationService.SetSubKeyValue(RegistryHive.CurrentUser, keyPath + @"\DefaultIcon", string.Empty, $"\"{exe}\",0");
        this.registryConfigurationService.SetSubKeyValue(RegistryHive.CurrentUser, keyPath + @"\shell\open\command", string.Empty, $"\"{exe}\" \"%1\"");
        Logger.Information("Registered protocol {Scheme} for {Executable}.", scheme, exe);
    }
}
