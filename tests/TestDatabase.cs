using BellaLin.Quavovio.EfSqLiteDataProvider.Context;
using Example;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BellaLin.Quavovio.EfSqLiteDataProvider.Tests;

/// <summary>
/// Points the data context at a fresh temporary database file and migrates it, as the host does at start.
/// The context keeps its path in a static, so tests run one at a time.
/// </summary>
public static class TestDatabase
{
    public static string CreateFresh()
    {
        var path = Path.Combine(Path.GetTempPath(), "quavovio-tests", Guid.NewGuid().ToString("N"), "event.db");
        BcsSqLiteDataContext.FullDbatabasePath = path;
        // Migrate() can wait forever on a left-over migration lock, so it runs under a timeout.
        Assert.True(Task.Run(BcsSqLiteDataContext.UpdateDatabase).Wait(TimeSpan.FromMinutes(2)), "migration timed out");
        return path;
    }

    /// <summary>A fresh database holding the example's event; the provider is built as the host builds it.</summary>
    public static (EntityFrameworkSqLiteBwsDataProvider Provider, string EventGuid, string SessionGuid) CreateSampleEvent(
        Func<bool> useExternalPlayerData = null, Func<string> externalPlayerDataFilePath = null)
    {
        var path = CreateFresh();
        var eventGuid = Guid.NewGuid().ToString("N").ToUpperInvariant();
        var sessionGuid = Guid.NewGuid().ToString("N").ToUpperInvariant();
        var provider = new EntityFrameworkSqLiteBwsDataProvider(eventGuid, useExternalPlayerData ?? (() => false), externalPlayerDataFilePath ?? (() => null));
        Assert.True(((Quavovio3.Infrastructure.Interfaces.IBwsWriter)provider).CreateEvent([SampleEvent.Session(eventGuid, sessionGuid)], path,
            SampleEvent.Players(sessionGuid), SampleEvent.Participations(sessionGuid), [], [], []));
        return (provider, eventGuid, sessionGuid);
    }
}
