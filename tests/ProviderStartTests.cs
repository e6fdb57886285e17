/*
 * Builds the example event in a fresh database through TestDatabase, then reads its session, its
 * one section, two tables and eight seats back, and saves the example's queued result, all through
 * one provider cast to the host's reader and writer interfaces.
 */
using BellaLin.Quavovio3.Infrastructure.Interfaces;
using Example;

namespace BellaLin.Quavovio.EfSqLiteDataProvider.Tests;

public class ProviderStartTests
{
    [Fact]
    public void TheExampleEventIsStoredAndReadBackThroughTheHostInterfaces()
    {
        var (provider, _, sessionGuid) = TestDatabase.CreateSampleEvent();
        IBwsReader reader = provider;

        var session = Assert.Single(reader.GetEventsOverview());
        Assert.Equal(sessionGuid, session.SessionGuid);
        var section = Assert.Single(session.Sections);
        Assert.Equal("A", section.SectionLetterId);
        Assert.Equal(new[] { 1, 2 }, section.Tables.Select(table => table.TableNumberId).Order());

        Assert.Equal(8, reader.GetParticipationsForSection("A", 1, false).Count);

        Assert.Equal(CommunicationResult.Success, ((IBwsWriter)provider).HandleEventQueueItem(SampleEvent.Result(), false));
        // Board 1 is asked for, so the example's result must be on board 1 with ten tricks.
        Assert.Equal(10, Assert.Single(reader.GetBoardResults("A", false, [1])).NorthSouthResult.Tricks);
    }
}
