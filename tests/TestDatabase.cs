using BellaLin.Quavovio.DataConnectorClasses.SharedDTO;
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

/// <summary>The example's session, section and seats under other section letters.</summary>
public static class TestEvent
{
    public static SessionDTO Session(string eventGuid, string sessionGuid, string letters)
    {
        var session = SampleEvent.Session(eventGuid, sessionGuid);
        session.ScoringGroups[0].Sections = [Section(letters)];
        return session;
    }

    public static SectionDTO Section(string letters)
    {
        var section = SampleEvent.Session(null, null).ScoringGroups[0].Sections[0];
        section.Letters = letters;
        Array.ForEach(section.Tables, table => table.SectionLetters = letters);
        return section;
    }

    public static ParticipationDTO[] Participations(string sessionGuid, string letters)
    {
        var seats = SampleEvent.Participations(sessionGuid);
        Array.ForEach(seats, seat => seat.SectionLetters = letters);
        return seats;
    }
}
