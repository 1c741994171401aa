/*
 * Runs StartupOrchestrator.Execute against in-memory settings and a scripted configuration dialog.
 * The tests check when the pod URL prompt appears, what gets saved and when the app shuts down.
 * Execute returns true when start-up may continue, and in those cases protocol registration is
 * counted once. The package here always reports unpackaged.
 */
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Core.Services;

namespace Valnonia.Messaging.Core.Tests;

public class StartupTests
{
    private readonly MemoryConfig config = new();
    private readonly AppHost host = new();
    private readonly ConfigurationDialog dialog = new();
    private readonly ProtocolRegistration registration = new();

    /// <summary>
    /// The settings are built first and the same instance is returned, so tests can read what
    /// Execute changed on it.
    /// </summary>
    private (bool Result, AppSettingsService Settings) Start(params string[] args)
    {
        var settings = config.Settings();
        var orchestrator = new StartupOrchestrator(host, config, settings, dialog, new Package(false), registration);
        return (orchestrator.Execute(args), settings);
    }

    [Theory]
    [InlineData(SettingSource.GpoHklm)]
    [InlineData(SettingSource.GpoHkcu)]
    public void PolicyUrlNeverPromptsEvenWithPlaceholder(SettingSource policy)
    {
        // A policy-sourced URL is accepted even when it still holds the tenant placeholder. No
        // dialog appears and start-up completes.
        config.With(policy, "PodUrl", "https://<tenant>.pod.example");

        var (result, _) = Start();

        Assert.True(result);
        Assert.Empty(dialog.Shown);
        Assert.Equal(1, registration.Registered);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("https://<tenant>.pod.example")]
    [InlineData("")]
    public void DefaultOrTenantUrlShowsConfigurationAndSavesTheAnswer(string? storedUserUrl)
    {
        // A missing, placeholder or empty user URL all count as unconfigured.
        if (storedUserUrl != null)
        {
            config.With(SettingSource.Hkcu, "PodUrl", storedUserUrl);
        }

        // Answering true confirms the dialog. The answered URL is written to HKCU and applied to
        // the live settings.
        dialog.Answer = (true, "https://acme.pod.example");

        var (result, settings) = Start();

        Assert.True(result);
        Assert.Single(dialog.Shown);
        Assert.Equal("https://acme.pod.example", settings.PodUrl);
        Assert.Equal("https://acme.pod.example", config.Values[(SettingSource.Hkcu, "PodUrl")]);
        Assert.Equal(0, host.Shutdowns);
        Assert.Equal(1, registration.Registered);
    }

    [Fact]
    public void CancellingConfigurationShutsDown()
    {
        // Answering false cancels. Execute returns false, requests one shutdown and saves nothing,
        // leaving the default URL.
        dialog.Answer = (false, "https://ignored.pod.example");

        var (result, settings) = Start();

        Assert.False(result);
        Assert.Equal(1, host.Shutdowns);
        Assert.Equal("https://<tenant>.pod.example", settings.PodUrl);
        Assert.False(config.Values.ContainsKey((SettingSource.Hkcu, "PodUrl")));
    }

    [Fact]
    public void PodUrlArgumentWinsOverPolicyWithoutPrompt()
    {
        config.With(SettingSource.GpoHklm, "PodUrl", "https://policy.pod.example");

        // The /pod_url: switch overrides even a machine policy and is recorded as CommandLine. The
        // --startup argument does not get in its way.
        var (result, settings) = Start("--startup", "/pod_url:https://cmd.pod.example");

        Assert.True(result);
        Assert.Empty(dialog.Shown);
        Assert.Equal("https://cmd.pod.example", settings.PodUrl);
        Assert.Equal(SettingSource.CommandLine, settings.GetSettingSource("PodUrl"));
    }

    [Fact]
    public void BlankPodUrlArgumentIsIgnored()
    {
        // The switch name matches regardless of case, but its blank value is ignored. The dialog
        // therefore opens, and with Answer left at (null, "") Execute returns false.
        var (result, _) = Start("/POD_URL: ");

        Assert.False(result);
        Assert.Single(dialog.Shown);
    }

    private sealed class ConfigurationDialog : IWindowFactory
    {
        public readonly List<string> Shown = new();
        /// <summary>
        /// By default the dialog returns no decision and an empty URL.
        /// </summary>
        public (bool?, string) Answer = (null, "");

        public (bool? podUpdated, string podUrl) ShowConfigurationWindow(string defaultPodUrl)
        {
            Shown.Add(defaultPodUrl);
            return Answer;
        }

        /// <summary>
        /// Any call to these members throws NotSupportedException, which fails the test.
        /// </summary>
        public IWindow CreateMainWindow() => throw new NotSupportedException();
        public IWindow CreatePopoutWindow(string name, string url) => throw new NotSupportedException();
        public void ShowConfigurationWindow() => throw new NotSupportedException();
        public void ShowAboutWindow() => throw new NotSupportedException();
    }
}
