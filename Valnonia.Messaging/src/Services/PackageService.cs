using System;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;
using Windows.ApplicationModel;
using Windows.Storage;

namespace Valnonia.Messaging.Services;

/// <summary>
/// Tells whether the app runs with package identity (an MSIX install).
/// </summary>
public class PackageService : IPackageService
{
    private static readonly ILogger Logger = Log.ForContext<PackageService>();

    public PackageService()
    {
        try
        {
            // Package.Current throws when the process has no package identity.
            this.IsPackaged = Package.Current != null;
        }
        catch (Exception ex)
        {
            Logger.Debug(ex, "No package identity; running unpackaged.");
            this.IsPackaged = false;
        }
    }

    public bool IsPackaged { get; }

    public string? LocalCachePath => ApplicationData.Current.LocalCacheFolder.Path;
}
