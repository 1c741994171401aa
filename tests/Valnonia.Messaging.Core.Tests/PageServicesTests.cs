/*
 * Sends page messages through the real handlers into the activity, localization and analytics
 * services, then checks the results on recorders: the bridge call log, the page's posted JSON, the
 * manually fired timers and the in-memory settings. Timers never tick on their own. A test
 * advances time by setting IdleClock.IdleMs and calling Fire on the main or the fast timer. Each
 * test builds its own services over these recorders.
 */
using System.Globalization;
using System.Text.Json;
using Valnonia.Messaging.Core.Api.Handlers;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Core.Resources;
using Valnonia.Messaging.Core.Services;

namespace Valnonia.Messaging.Core.Tests;

/// <summary>
/// Services the page drives through its messages: activity detection, locale and analytics.
/// LocalizationManager changes process-wide culture, so these tests do not run in parallel with
/// each other.
/// </summary>
public class PageServicesTests
{
    private readonly RecordingBridge bridge = new();
    private readonly RecordingPage page = new();

    /// <summary>
    /// The JsonDocument is never disposed, so the returned element stays valid for the whole test.
    /// </summary>
    private static JsonElement Json(string json) => JsonDocument.Parse(json).RootElement;

    /// <summary>
    /// Reports whatever idle time the test last set; it is 0 until set.
    /// </summary>
    private sealed class IdleClock : IUserIdleDetector
    {
        public uint IdleMs;
        public uint GetIdleTimeMs() => IdleMs;
    }

    [Fact]
    public async Task IdleThresholdFromThePageStartsPollingAndFastPollsWhileIdle()
    {
        var clock = new IdleClock { IdleMs = 500 };
        var timers = new ManualTimerFactory();
        var activity = new UserActivityService(bridge, clock, timers, new InlineDispatcher(), page);

        // A 60000 ms threshold creates two timers in this order: the main poll at the threshold,
        // running, and a 1000 ms fast poll, stopped. Starting also reports the current idle time
        // of 500 once, to both the bridge and the page.
        await new SetUserActivityThresholdHandler(activity).HandleAsync(Json("{\"idleThreshold\":60000}"), page);

        var (main, fast) = (timers.Created[0], timers.Created[1]);
        Assert.Equal((60000d, true), (main.Interval, main.IsRunning));
        Assert.Equal((1000d, false), (fast.Interval, fast.IsRunning));
        Assert.Equal(new[] { "activity:500" }, bridge.Calls);
        Assert.Equal("{\"type\":\"activity-detection\",\"idleTimeInMs\":500}", Assert.Single(page.Posted));

        // An idle time of 61000 exceeds the 60000 threshold. The main tick therefore stops the
        // main timer and starts fast polling, and sends nothing.
        clock.IdleMs = 61000;
        main.Fire();
        Assert.Equal((false, true), (main.IsRunning, fast.IsRunning));
        Assert.Single(bridge.Calls);

        // An idle time of 200 means the user is back. The fast tick switches back to the main
        // timer and reports 200 to the bridge.
        clock.IdleMs = 200;
        fast.Fire();
        Assert.Equal((true, false), (main.IsRunning, fast.IsRunning));
        Assert.Equal("activity:200", bridge.Calls[^1]);
    }

    [Fact]
    public async Task ActivityStillReachesThePageWhenTheBridgeFails()
    {
        var failing = Fake<IManaSSFBridge>.Create();
        // SendActivity returns a faulted task. The handler must still complete and still post the
        // activity to the page.
        failing.Answers["SendActivity"] = () => Task.FromException(new InvalidOperationException("bridge gone"));
        var activity = new UserActivityService(failing.Object, new IdleClock { IdleMs = 500 }, new ManualTimerFactory(), new InlineDispatcher(), page);

        await new SetUserActivityThresholdHandler(activity).HandleAsync(Json("{\"idleThreshold\":60000}"), page);

        Assert.Equal("{\"type\":\"activity-detection\",\"idleTimeInMs\":500}", Assert.Single(page.Posted));
    }

    /// <summary>
    /// A zero threshold and a missing one are both rejected before any timer exists or the bridge
    /// is called.
    /// </summary>
    [Theory]
    [InlineData("{\"idleThreshold\":0}")]
    [InlineData("{}")]
    public async Task MissingOrNonPositiveThresholdStartsNothing(string payload)
    {
        var timers = new ManualTimerFactory();
        var activity = new UserActivityService(bridge, new IdleClock(), timers, new InlineDispatcher(), page);

        await new SetUserActivityThresholdHandler(activity).HandleAsync(Json(payload), page);

        Assert.Empty(timers.Created);
        Assert.Empty(bridge.Calls);
    }

    [Fact]
    public async Task LocaleFromThePageSwitchesStringsAndIsSaved()
    {
        var config = new MemoryConfig();
        var localization = new LocalizationManager(config.Settings());
        var changed = 0;
        localization.CultureChanged += (_, _) => changed++;

        // Switching to fr-FR sets both the manager's culture and the thread's UI culture. It
        // raises CultureChanged once and stores the name under HKCU Language.
        await new SetLocaleHandler(localization).HandleAsync(Json("{\"locale\":\"fr-FR\"}"), page);

        Assert.Equal("fr-FR", localization.CurrentCulture.Name);
        Assert.Equal("fr-FR", CultureInfo.CurrentUICulture.Name);
        Assert.Equal(1, changed);
        Assert.Equal("fr-FR", config.Values[(SettingSource.Hkcu, "Language")]);
        // Only English texts ship, so every culture resolves to them.
        Assert.Equal("Download Logs", localization.GetString("Troubleshooting_DownloadLogs_Title"));
        Assert.Equal("Download Logs", Strings.Troubleshooting_DownloadLogs_Title);
        // An unknown key returns the key text itself.
        Assert.Equal("No_Such_Key", localization.GetString("No_Such_Key"));
    }

    /// <summary>
    /// The cases are an unknown culture name, a blank string and a non-string value. Each one
    /// leaves de-DE from HKCU in effect, and the stored value is unchanged.
    /// </summary>
    [Theory]
    [InlineData("{\"locale\":\"xx-NOPE\"}")]
    [InlineData("{\"locale\":\"  \"}")]
    [InlineData("{\"locale\":5}")]
    public async Task UnknownOrBlankLocaleKeepsTheCurrentOne(string payload)
    {
        var config = new MemoryConfig().With(SettingSource.Hkcu, "Language", "de-DE");
        var localization = new LocalizationManager(config.Settings());

        await new SetLocaleHandler(localization).HandleAsync(Json(payload), page);

        Assert.Equal("de-DE", localization.CurrentCulture.Name);
        Assert.Equal("de-DE", config.Values[(SettingSource.Hkcu, "Language")]);
    }

    [Fact]
    public void UnknownStoredLanguageStartsInEnglish()
    {
        // The stored language here comes from HKLM. An unrecognised name falls back to en-US.
        var localization = new LocalizationManager(new MemoryConfig().With(SettingSource.Hklm, "Language", "zz-QQ").Settings());

        Assert.Equal("en-US", localization.CurrentCulture.Name);
    }

    [Fact]
    public async Task AnalyticsQueueUntilThePageRegistersThenPostInOrder()
    {
        var analytics = new AnalyticsService();
        // These three events are tracked before any page registers, so they are held back.
        // Registering flushes them in tracking order, and the event tracked afterwards is posted
        // at once.
        analytics.TrackSessionEvent("Start", null, null);
        analytics.TrackSessionEvent("End", "Closed", "ForceKilled");
        analytics.TrackCrashEvent("renderer", "main", "crashed");

        await new RegisterAnalyticsHandler(analytics).HandleAsync(Json("{}"), page);
        analytics.TrackEvent("screen_capture_annotate", "screenshot_taken");

        // A session event uses element session, with its arguments as action_type, action_result
        // and extra_data.reason in that order. Crash events map their arguments to element,
        // action_type and action_result; plain events map theirs to element and action_type.
        Assert.Equal(new[]
        {
            "{\"type\":\"analytics-event\",\"payload\":{\"action_result\":null,\"element\":\"session\",\"action_type\":\"Start\",\"extra_data\":{}}}",
            "{\"type\":\"analytics-event\",\"payload\":{\"action_result\":\"Closed\",\"element\":\"session\",\"action_type\":\"End\",\"extra_data\":{\"reason\":\"ForceKilled\"}}}",
            "{\"type\":\"analytics-event\",\"payload\":{\"action_result\":\"crashed\",\"element\":\"renderer\",\"action_type\":\"main\",\"extra_data\":{}}}",
            "{\"type\":\"analytics-event\",\"payload\":{\"action_result\":null,\"element\":\"screen_capture_annotate\",\"action_type\":\"screenshot_taken\",\"extra_data\":{}}}",
        }, page.Posted);
    }
}
