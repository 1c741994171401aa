/*
 * Tests three app services: the text sanitizer used for toast text, the startup-task sync and menu
 * toggle in AutoLaunchService, and the host whitelist of CertificateValidationService. Startup
 * behaviour is checked against StartupTask, an in-memory IStartupTaskService whose State records
 * what the service set, with settings built from a MemoryConfig.
 */
using Valnonia.Messaging.Core.Enums;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Services;
using Valnonia.Messaging.Services.Text;

namespace Valnonia.Messaging.Core.Tests;

/// <summary>
/// The app's pure rules, compiled from the app's own source files.
/// </summary>
public class AppRulesTests
{
    [Theory]
    [InlineData("1. one\n- two\n  * three\n+four", "1. one\ntwo\n  three\n+four")]
    [InlineData("<SCRIPT onLoad=a() onerror=b()>JavaScript:c<iframe>", "[script [blocked_onload]=a() [blocked_onerror]=b()>[blocked_javascript]:c[blocked_iframe]")]
    [InlineData("<IFRAME src=\"x\" width=1>", "[blocked_iframe]")]
    [InlineData("a\r\nb\rc\n", "a\nb\nc")]
    [InlineData("", "")]
    public void ToastTextKeepsNumberedListsDropsBulletsAndEscapesInjection(string input, string expected)
    {
        // Expected text is written with \n and turned into Environment.NewLine. The cases show
        // what the sanitizer does: numbered lines are kept; "- " and "* " bullets are dropped
        // while their indentation stays; "+four" without a space is left alone; tags, handler
        // attributes and the javascript scheme become bracketed markers whatever their case; CR
        // and CRLF become line breaks and a trailing one is removed.
        Assert.Equal(expected.Replace("\n", Environment.NewLine), new TextSanitizerService().Sanitize(input));
    }

    /// <summary>
    /// At start the saved setting drives the startup task, unless the task is held by the user,
    /// by policy or cannot be read.
    /// </summary>
    [Theory]
    [InlineData(true, StartupTaskState.Disabled, StartupTaskState.Enabled)]
    [InlineData(false, StartupTaskState.Enabled, StartupTaskState.Disabled)]
    [InlineData(true, StartupTaskState.DisabledByUser, StartupTaskState.DisabledByUser)]
    public async Task StartupTaskFollowsTheSettingWhenTheAppMayChangeIt(bool launchOnStartup, StartupTaskState? state, StartupTaskState? expected)
    {
        var task = new StartupTask { State = state };
        var settings = new MemoryConfig().With(SettingSource.Hkcu, "LaunchOnStartup", launchOnStartup).Settings();

        // The third case asks for launch, but a task disabled by the user keeps that state.
        await new AutoLaunchService(settings, task).InitializeAsync();

        Assert.Equal(expected, task.State);
    }

    [Fact]
    public async Task MenuToggleEnablesTheTaskAndSavesTheSetting()
    {
        var task = new StartupTask { State = StartupTaskState.Disabled };
        var config = new MemoryConfig().With(SettingSource.Hkcu, "LaunchOnStartup", false);
        var autoLaunch = new AutoLaunchService(config.Settings(), task);

        await autoLaunch.SetAutoLaunchAsync(true);

        // Both the task state and the saved HKCU value are checked, so the toggle must change
        // both.
        Assert.True(await autoLaunch.IsAutoLaunchEnabledAsync());
        Assert.Equal(true, config.Values[(SettingSource.Hkcu, "LaunchOnStartup")]);
    }

    [Theory]
    [InlineData("example.org", true)]
    [InlineData("chat.EXAMPLE.org", true)]
    [InlineData("badexample.org", false)]
    [InlineData("example.org.evil.test", false)]
    [InlineData(" ", false)]
    public void CertificateErrorsAreAllowedOnlyForWhitelistedHostsAndTheirSubdomains(string host, bool allowed)
    {
        // The whitelist entry is mixed case and the hosts match it regardless of case.
        // "badexample.org" and "example.org.evil.test" show that a host must equal the entry or
        // end in "." followed by it. A blank host is refused.
        Assert.Equal(allowed, new CertificateValidationService(new[] { "Example.org" }).IsHostWhitelisted(host));
    }

    private sealed class StartupTask : IStartupTaskService
    {
        /// <summary>
        /// A public field, so a test can seed the state and read it back; RequestEnableAsync and
        /// DisableAsync write it.
        /// </summary>
        public StartupTaskState? State;
        public Task<StartupTaskState?> GetStateAsync() => Task.FromResult(State);

        public Task<StartupTaskState> RequestEnableAsync()
        {
            State = StartupTaskState.Enabled;
            return Task.FromResult(StartupTaskState.Enabled);
        }

        public Task DisableAsync()
        {
            State = StartupTaskState.Disabled;
            return Task.CompletedTask;
        }
    }
}
