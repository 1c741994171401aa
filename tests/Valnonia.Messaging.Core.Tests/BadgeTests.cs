using System.Text.Json;
using Valnonia.Messaging.Core.Api.Handlers;
using Valnonia.Messaging.Core.Services;

namespace Valnonia.Messaging.Core.Tests;

public class BadgeTests
{
    [Fact]
    public async Task SetBadgeUpdatesCountAndRaisesBadgeChanged()
    {
        var badge = new BadgeService();
        int? raised = null;
        badge.BadgeChanged += count => raised = count;

        using var doc = JsonDocument.Parse("{\"count\":7}");
        await new SetBadgeHandler(badge).HandleAsync(doc.RootElement, null!);

        Assert.Equal(7, badge.CurrentCount);
        Assert.Equal(7, raised);
    }
}
