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

        var seats = reader.GetParticipationsForSection("A", 1, false)
            .Select(p => (p.RoundId, p.TableNumberId, p.Position, p.PlayerNumberId)).ToHashSet();
        Assert.Equal(8, seats.Count);
        Assert.Contains((1, 1, B3I_Direction.North, "101"), seats);
        Assert.Contains((1, 1, B3I_Direction.West, "104"), seats);
        // North-south pair 1 stays at table 1, east-west pair 1 moves to table 2.
        Assert.Contains((2, 1, B3I_Direction.South, "103"), seats);
        Assert.Contains((2, 2, B3I_Direction.East, "102"), seats);

        Assert.Equal(CommunicationResult.Success, ((IBwsWriter)provider).HandleEventQueueItem(SampleEvent.Result(), false));
        var result = Assert.Single(reader.GetBoardResults("A", false, [1]));
        Assert.Equal(B3I_ScoringSide.NorthSouth, result.NorthSouthResult.ScoringSide);
        Assert.Equal(B3I_ScoringSide.EastWest, result.EastWestResult.ScoringSide);
        Assert.Equal(10, result.NorthSouthResult.Tricks);
        Assert.Same(result.EastWestResult, result.NorthSouthResult.Opponent);
    }
}
