/*
 * Exercises the movement side of the SQLite data provider through its reader, writer and
 * table-management interfaces. It covers reading the stored movement, updating, adding and
 * deleting sections, tables and rounds, scoring groups, combi sections, and how seats follow a
 * changed movement. Every test starts from TestDatabase.CreateSampleEvent, acts through the
 * provider, and checks the outcome through the reader or a new BcsSqLiteDataContext. The private
 * helpers Update, Table, Round and Seat build the DTOs, and Rounds reads back one section's
 * (table, round) pairs.
 */
using BellaLin.Quavovio.DataConnectorClasses.SharedDTO;
using BellaLin.Quavovio.EfSqLiteDataProvider.Context;
using BellaLin.Quavovio3.Infrastructure.Interfaces;
using BellaLin.Quavovio3.Infrastructure.Models;
using Example;

namespace BellaLin.Quavovio.EfSqLiteDataProvider.Tests;

public class MovementTests
{
    [Fact]
    public void MovementReadersReturnTheStoredMovement()
    {
        var (provider, _, _) = TestDatabase.CreateSampleEvent();
        IBwsReader reader = provider;

        // Table 2 in round 2 of the sample event holds one movement row, north-south pair 2
        // against east-west pair 1, on boards 1 and 2.
        var round = reader.GetMovementForRound("A", 2, 2);
        Assert.Equal(new[] { 1, 2 }, round.BoardModel.BoardNumbers);
        var movement = Assert.Single(round.Movements);
        Assert.Equal((2, 1), (movement.PairNorthSouth, movement.PairEastWest));

        // Table 1 in round 2 yields a single seating, and its east-west pair is 2, so the two
        // east-west pairs swap tables between rounds.
        var seatings = reader.GetSeatingsForTable("A", 1, 2, false);
        Assert.Equal((2, 2), (Assert.Single(seatings).RoundId, seatings[0].Movements.Single().PairEastWest));

        // Pair 1 exists on both sides; the side argument picks which one is looked up, here
        // east-west pair 1 at table 2 and north-south pair 1 at table 1.
        Assert.Equal((2, B3I_ScoringSide.EastWest), reader.GetTableForPair("A", 2, 1, B3I_ScoringSide.EastWest));
        Assert.Equal((1, B3I_ScoringSide.NorthSouth), reader.GetTableForPair("A", 2, 1, B3I_ScoringSide.NorthSouth));
        // One entry per round the pair plays, each as section letters, table, round and side;
        // north-south pair 1 stays at table 1 in both rounds.
        Assert.Equal(new[] { ("A", 1, 1, B3I_ScoringSide.NorthSouth), ("A", 1, 2, B3I_ScoringSide.NorthSouth) },
            reader.GetTablesForPair("A", (1, B3I_ScoringSide.NorthSouth)));

        // An unknown section gives null or an empty list from the movement and seating readers,
        // but both pair lookups throw ArgumentOutOfRangeException instead.
        Assert.Null(reader.GetMovementForRound("Z", 1, 1));
        Assert.Empty(reader.GetSeatingsForTable("Z", 1, null, false));
        Assert.Throws<ArgumentOutOfRangeException>(() => reader.GetTableForPair("Z", 1, 1, B3I_ScoringSide.NorthSouth));
        Assert.Throws<ArgumentOutOfRangeException>(() => reader.GetTablesForPair("Z", (1, B3I_ScoringSide.NorthSouth)));
    }

    [Fact]
    public void UpdateMovementOfAnExistingSectionReplacesTablesAndRoundsAndExpandsRoundOne()
    {
        var (provider, _, sessionGuid) = TestDatabase.CreateSampleEvent();
        IBwsWriter writer = provider;

        // Table 2 goes, table 3 comes; table 1 keeps round 1 and gets a new round 2 against pair 3.
        var update = Update(sessionGuid, "A", Table("A", 1, Round(1, 2, 1, 3)), Table("A", 3, Round(3, 1, 3, 3), Round(3, 2, 3, 1)));
        // A table is deleted by appending an entry for it flagged IsDeleted with no rounds, next
        // to the tables that stay.
        update.Tables = [.. update.Tables, new TableDTO { TableNumber = 2, SectionLetters = "A", IsDeleted = true, Rounds = [] }];
        // The asserts below expect this flag on the section and on the Quavovio row of table 1.
        update.KeepQuavoviosAlive = true;
        Assert.True(writer.UpdateMovement(update, null));

        // The stored rows are read straight from the database through a new context rather than
        // through the reader.
        using var context = new BcsSqLiteDataContext();
        var sectionId = context.Sections.Single(s => s.Letters == "A").Id;
        // Table rows and Quavovio rows both end up with tables 1 and 3 only, so deleting table 2
        // also removed its Quavovio row.
        Assert.Equal(new[] { 1, 3 }, context.BridgeTables.Where(t => t.SectionId == sectionId).Select(t => t.TableNumber).Order());
        Assert.Equal(new[] { 1, 3 }, context.Quavovios.Where(q => q.SectionId == sectionId).Select(q => q.TableNumber).Order());
        Assert.True(context.Sections.Single(s => s.Id == sectionId).KeepQuavoviosAlive);
        Assert.True(context.Quavovios.Single(q => q.SectionId == sectionId && q.TableNumber == 1).KeepAlive);
        // Table 1 round 1 (pairs 1 against 1) survives although the update sent only round 2 for
        // table 1; the other three rows come from the update.
        Assert.Equal(new[] { (1, 1, 1, 1), (1, 2, 1, 3), (3, 1, 3, 3), (3, 2, 3, 1) },
            context.Movements.Where(m => m.SectionId == sectionId).AsEnumerable()
                .Select(m => (m.TableNumber, m.RoundNumber, m.PairNorthSouth, m.PairEastWest)).Order());
        // Boards follow the Round helper: east-west pair 3 gives low board 2*3-1 = 5 and high
        // board 6.
        Assert.Equal(new[] { 5, 6 }, context.Boards.Where(b => b.SectionId == sectionId && b.TableNumber == 1 && b.RoundNumber == 2)
            .Select(b => b.BoardNumber).Order());

        // Round 1 at table 1 is expanded over the new movement: east-west pair 1 now meets pair 3 at table 3.
        var seats = ((IBwsReader)provider).GetParticipationsForSection("A", 2, false)
            .Select(p => (p.TableNumberId, p.Position, p.PlayerNumberId)).Order();
        // Seats are read with 2 as the second argument; 102 and 104, east-west at table 1 in the
        // sample, now sit east and west at table 3.
        Assert.Equal(new[]
        {
            (1, B3I_Direction.North, "101"), (1, B3I_Direction.South, "103"),
            (3, B3I_Direction.East, "102"), (3, B3I_Direction.West, "104"),
        }, seats);
    }

    [Fact]
    public void UpdateMovementAddsNewAndCombiSectionsAndRemovesDeletedOnes()
    {
        var (provider, _, sessionGuid) = TestDatabase.CreateSampleEvent();
        IBwsWriter writer = provider;
        IBwsReader reader = provider;

        // New section B has one table with pairs 1 against 1 in both rounds, and explicit
        // participations so the seats sent are stored as given.
        var sectionB = Update(sessionGuid, "B", Table("B", 1, Round(1, 1, 1, 1), Round(1, 2, 1, 1)));
        sectionB.HasExplicitParticipations = true;
        // The east seat has no player number; the check below expects the generated number for
        // section B, table 1, round 1, east in its place.
        sectionB.Participations = [Seat(sessionGuid, "B", "101", 2, B3I_Direction.North), Seat(sessionGuid, "B", null, 1, B3I_Direction.East)];
        Assert.True(writer.UpdateMovement(sectionB, null));
        // Only the two seats sent exist afterwards; the round 2 north seat is not derived from
        // round 1, and nothing else is added.
        Assert.Equal(new[] { (1, B3I_Direction.East, ParticipationModel.GeneratedNumber("B", 1, 1, B3I_Direction.East)), (2, B3I_Direction.North, "101") },
            reader.GetParticipationsForSection("B", 1, false).Select(p => (p.RoundId, p.Position, p.PlayerNumberId)).Order());

        // Sent again from round 2 with no participations, the explicit section keeps its round 1 seat.
        sectionB.Participations = [];
        // The table now carries only round 2, against east-west pair 2 instead of pair 1.
        sectionB.Tables = [Table("B", 1, Round(1, 2, 1, 2))];
        Assert.True(writer.UpdateMovement(sectionB, null));
        // The round 2 seat of player 101 is gone, while the generated round 1 east seat remains.
        Assert.Equal((1, B3I_Direction.East), reader.GetParticipationsForSection("B", 1, false).Select(p => (p.RoundId, p.Position)).Single());
        Assert.Equal(2, reader.GetMovementForRound("B", 1, 2).Movements.Single().PairEastWest);

        // Section C has no tables; as a combi section it takes its north-south pairs from A and
        // its east-west pairs from B.
        var combi = Update(sessionGuid, "C");
        (combi.IsCombiSection, combi.NorthSouthPairSectionLetters, combi.EastWestPairSectionLetters) = (true, "A", "B");
        Assert.True(writer.UpdateMovement(combi, null));
        using (var context = new BcsSqLiteDataContext())
        {
            // The combi link is stored on the source sections: A points at C through its
            // north-south field, B through its east-west field.
            var ids = context.Sections.ToDictionary(s => s.Letters);
            Assert.Equal(ids["C"].Id, ids["A"].NorthSouthPairsCombiSectionId);
            Assert.Equal(ids["C"].Id, ids["B"].EastWestPairsCombiSectionId);
        }

        // The combi section is deleted before section B; afterwards A is the only section left and
        // its combi link is cleared.
        combi.IsDeleted = true;
        Assert.True(writer.UpdateMovement(combi, null));
        sectionB.IsDeleted = true;
        Assert.True(writer.UpdateMovement(sectionB, null));
        using (var context = new BcsSqLiteDataContext())
        {
            var a = context.Sections.Single();
            Assert.Equal(("A", null), (a.Letters, a.NorthSouthPairsCombiSectionId));
            // No round or participation rows of any other section remain, so deleting B removed
            // its rows as well.
            Assert.False(context.Rounds.Any(r => r.SectionId != a.Id) || context.Participations.Any(p => p.SectionId != a.Id));
        }
    }

    [Fact]
    public void UpdateMovementRefusesAnUnknownSessionAndACombiSectionWithoutSources()
    {
        var (provider, _, sessionGuid) = TestDatabase.CreateSampleEvent();
        IBwsWriter writer = provider;

        // An unknown session guid makes UpdateMovement return false, and section B is never
        // created, as the last check confirms.
        Assert.False(writer.UpdateMovement(Update("unknown", "B", Table("B", 1, Round(1, 1, 1, 1))), null));
        // Source section X does not exist, so the combi section is refused and A keeps no combi
        // link.
        var combi = Update(sessionGuid, "C");
        (combi.IsCombiSection, combi.NorthSouthPairSectionLetters, combi.EastWestPairSectionLetters) = (true, "A", "X");
        Assert.False(writer.UpdateMovement(combi, null));
        // Deleting a section that does not exist also returns false.
        Assert.False(writer.UpdateMovement(new SectionUpdateDTO { SessionGuid = sessionGuid, Letters = "Z", IsDeleted = true }, null));

        using var context = new BcsSqLiteDataContext();
        Assert.DoesNotContain(context.Sections, s => s.Letters == "B");
        Assert.Null(context.Sections.Single(s => s.Letters == "A").NorthSouthPairsCombiSectionId);
    }

    [Fact]
    public async Task DeletesRemoveRoundsTablesSectionsAndOrphanedScoringGroups()
    {
        var (provider, _, sessionGuid) = TestDatabase.CreateSampleEvent();
        IBwsWriter writer = provider;

        // Arguments are section letters, table and round; table 1 round 1 is removed alone,
        // leaving the other three rounds.
        Assert.Equal(CommunicationResult.Success, writer.DeleteRoundData("A", 1, 1, false));
        Assert.Equal(new[] { (1, 2), (2, 1), (2, 2) }, Rounds());
        // With the flag set, deleting table 2 from round 1 also removes its round 2, leaving only
        // (1, 2).
        Assert.Equal(CommunicationResult.Success, writer.DeleteRoundData("A", 2, 1, true));
        Assert.Equal(new[] { (1, 2) }, Rounds());
        // A null round removes every remaining round of table 1.
        Assert.Equal(CommunicationResult.Success, writer.DeleteRoundData("A", 1, null, false));
        Assert.Empty(Rounds());

        Assert.True(writer.UpdateMovement(Update(sessionGuid, "B", Table("B", 1, Round(1, 1, 1, 1)), Table("B", 2, Round(2, 1, 2, 2))), null));
        // A null table with round 1 clears round 1 at every table of section B, which had no other
        // rounds.
        Assert.Equal(CommunicationResult.Success, writer.DeleteRoundData("B", null, 1, false));
        Assert.Empty(Rounds("B"));

        // Section B moves to a new scoring group 2; the update overload moves it on to group 3 and adds section D there.
        Assert.True(writer.UpdateScoringGroup("B", 2, ScoringTypes.UnknownOrNotRelevant));
        // Winners 1 is read back below as WinnersType.Single for B, while D keeps the helper's
        // default of 2, read back as NorthSouthWins.
        var update = Update(sessionGuid, "B");
        (update.ScoringGroupNumber, update.Winners) = (3, 1);
        Assert.True(writer.UpdateScoringGroup(update));
        // Section D does not exist yet; this update creates it with its table and round, as the
        // Rounds check on D confirms.
        update = Update(sessionGuid, "D", Table("D", 1, Round(1, 1, 1, 1)));
        update.ScoringGroupNumber = 3;
        Assert.True(writer.UpdateScoringGroup(update));
        using (var context = new BcsSqLiteDataContext())
        {
            Assert.Equal(new[] { ("A", 1, WinnersType.NorthSouthWins), ("B", 3, WinnersType.Single), ("D", 3, WinnersType.NorthSouthWins) },
                context.Sections.AsEnumerable().Select(s => (s.Letters, s.ScoringGroupNumber, s.Winners)).Order());
            Assert.Equal(new[] { 1, 2, 3 }, context.ScoringGroups.Select(g => g.ScoringGroupNumber).Order());
        }
        Assert.Equal(new[] { (1, 1) }, Rounds("D"));
        // Group 3 still holds sections B and D and is refused; group 2 was left empty when B moved
        // on, so it is deleted.
        Assert.False(writer.DeleteOrphanedScoringGroup(3));
        Assert.True(writer.DeleteOrphanedScoringGroup(2));

        // Table 7 does not exist in section B, yet the call still reports success.
        Assert.Equal(CommunicationResult.Success, writer.DeleteTables("B", [1, 7]));
        // The table-management path reports a ResultCode instead of a CommunicationResult.
        Assert.Equal(ResultCode.OK, await ((ITableManagement)provider).DeleteTablesAsync("B", [2]));
        Assert.Equal(CommunicationResult.Success, writer.DeleteSection("D"));
        using (var context = new BcsSqLiteDataContext())
        {
            // Only A's tables 1 and 2 remain, since deleting round data earlier left A's tables in
            // place.
            Assert.Equal(new[] { "A", "B" }, context.Sections.Select(s => s.Letters).Order());
            Assert.Equal(new[] { 1, 2 }, context.BridgeTables.Select(t => t.TableNumber).Order());
        }

        // An unknown section gives SectionLetterNotFound from each writer delete, E2InvalidSection
        // from the asynchronous one, and false from UpdateScoringGroup.
        Assert.Equal(CommunicationResult.SectionLetterNotFound, writer.DeleteRoundData("Z", null, null, false));
        Assert.Equal(CommunicationResult.SectionLetterNotFound, writer.DeleteSection("Z"));
        Assert.Equal(CommunicationResult.SectionLetterNotFound, writer.DeleteTables("Z", [1]));
        Assert.Equal(ResultCode.E2InvalidSection, await ((ITableManagement)provider).DeleteTablesAsync("Z", [1]));
        Assert.False(writer.UpdateScoringGroup("Z", 1, ScoringTypes.UnknownOrNotRelevant));
    }

    [Fact]
    public void GetTableForPairReturnsTheSideAskedFor()
    {
        // In round 1 of the sample, pair 1 plays both sides at table 1, so only the side argument
        // tells the two apart.
        IBwsReader reader = TestDatabase.CreateSampleEvent().Provider;
        Assert.Equal((1, B3I_ScoringSide.EastWest), reader.GetTableForPair("A", 1, 1, B3I_ScoringSide.EastWest));
        Assert.Equal(B3I_ScoringSide.EastWest, reader.GetTablesForPair("A", (1, B3I_ScoringSide.EastWest))[0].Item4);
    }

    [Fact]
    public void ARefusedCombiSectionLeavesNothingAndCanBeSentAgain()
    {
        // Sections B and D are added without tables, each with Winners set to the integer value of
        // WinnersType.NorthSouthPair.
        var (provider, _, sessionGuid) = TestDatabase.CreateSampleEvent();
        // Two sections of north-south pairs in the event.
        foreach (var letters in new[] { "B", "D" })
        {
            var pairs = Update(sessionGuid, letters);
            pairs.Winners = (int)WinnersType.NorthSouthPair;
            Assert.True(((IBwsWriter)provider).UpdateMovement(pairs, null));
        }
        // Source section Q is unknown, so the first attempt is refused.
        var combi = Update(sessionGuid, "X");
        (combi.IsCombiSection, combi.NorthSouthPairSectionLetters, combi.EastWestPairSectionLetters) = (true, "Q", "A");
        Assert.False(((IBwsWriter)provider).UpdateMovement(combi, null));
        combi.NorthSouthPairSectionLetters = "A";
        // The same DTO sent again with A as north-south source is accepted, and X is linked from
        // A.
        Assert.True(((IBwsWriter)provider).UpdateMovement(combi, null));
        using var context = new BcsSqLiteDataContext();
        Assert.Equal(context.Sections.Single(s => s.Letters == "X").Id, context.Sections.Single(s => s.Letters == "A").NorthSouthPairsCombiSectionId);
    }

    [Fact]
    public void UpdateMovementFromRoundOneKeepsTheRoundOneSeats()
    {
        // The whole movement is sent again from round 1, adding table 3 with pairs 3 against 3 in
        // round 1.
        var (provider, _, sessionGuid) = TestDatabase.CreateSampleEvent();
        Assert.True(((IBwsWriter)provider).UpdateMovement(Update(sessionGuid, "A", Table("A", 1, Round(1, 1, 1, 1), Round(1, 2, 1, 2)),
            Table("A", 2, Round(2, 1, 2, 2), Round(2, 2, 2, 1)), Table("A", 3, Round(3, 1, 3, 3))), null));
        // The round 1 seats are kept: 101 and 103 are still at table 1 in round 2, and the section
        // still returns eight participations.
        Assert.Equal(new[] { "101", "103" }, ((IBwsReader)provider).GetParticipationsForSection("A", 2, false).Where(p => p.TableNumberId == 1).Select(p => p.PlayerNumberId).Order());
        Assert.Equal(8, ((IBwsReader)provider).GetParticipationsForSection("A", 1, false).Count);
    }

    [Fact]
    public void GetFullSessionsKeepsOnlyTheFilteredSections()
    {
        var (provider, _, sessionGuid) = TestDatabase.CreateSampleEvent();
        Assert.True(((IBwsWriter)provider).UpdateMovement(Update(sessionGuid, "B", Table("B", 1, Round(1, 1, 1, 1))), null));
        // Filtering on B returns one session holding only section B, although section A is stored
        // too.
        Assert.Equal(["B"], ((IBwsReader)provider).GetFullSessions(false, ["B"]).Sessions.Single().Sections.Select(s => s.SectionLetterId));
    }

    [Fact]
    public void GetFullSessionsWithASectionFilterBringsItsResults()
    {
        var provider = TestDatabase.CreateSampleEvent().Provider;
        // A board result is stored through the event queue before the two filtered reads.
        Assert.Equal(CommunicationResult.Success, ((IBwsWriter)provider).HandleEventQueueItem(SampleEvent.Result(), false));
        Assert.Single(Results(((IBwsReader)provider).GetFullSessions(false, ["A"])));
        // The single section comes back with results only when a section filter is given; without
        // one, no board results are brought.
        Assert.Empty(Results(((IBwsReader)provider).GetFullSessions(false, null)));

        static IEnumerable<TwinnedBoardResult> Results(ModelBasedEventData model) =>
            model.Sessions.Single().Sections.Single().Tables.SelectMany(t => t.Rounds).SelectMany(r => r.BoardModel.BoardResults);
    }

    /// <summary>
    /// Reads one section's rounds from a new context as sorted (table, round) pairs; the letters
    /// must match exactly one section, or Single throws.
    /// </summary>
    private static (int Table, int Round)[] Rounds(string letters = "A")
    {
        using var context = new BcsSqLiteDataContext();
        var id = context.Sections.Single(s => s.Letters == letters).Id;
        return context.Rounds.Where(r => r.SectionId == id).AsEnumerable().Select(r => (r.TableNumber, r.RoundNumber)).Order().ToArray();
    }

    /// <summary>
    /// Defaults for every update: scoring group 1, scoring method 1, winners 2, game type 1, no
    /// participations and the tables given.
    /// </summary>
    private static SectionUpdateDTO Update(string sessionGuid, string letters, params TableDTO[] tables) => new()
    {
        SessionGuid = sessionGuid, Letters = letters, ScoringGroupNumber = 1, ScoringGroupScoringMethod = 1, Winners = 2, GameType = 1,
        Participations = [], Tables = tables,
    };

    private static TableDTO Table(string letters, int number, params RoundDTO[] rounds) =>
        new() { TableNumber = number, SectionLetters = letters, Rounds = rounds };

    /// <summary>
    /// Each round plays two boards chosen by the east-west pair: pair 1 gets boards 1 and 2, pair 3
    /// gets boards 5 and 6.
    /// </summary>
    private static RoundDTO Round(int table, int round, int pairNorthSouth, int pairEastWest) => new()
    {
        TableNumber = table, RoundNumber = round, PairNS = pairNorthSouth, PairEW = pairEastWest,
        LowBoardNumber = 2 * pairEastWest - 1, HighBoardNumber = 2 * pairEastWest,
    };

    /// <summary>
    /// Every seat built here is at table 1; only the round, seat and player number vary.
    /// </summary>
    private static ParticipationDTO Seat(string sessionGuid, string letters, string number, int round, B3I_Direction direction) => new()
    {
        SessionGuid = sessionGuid, SectionLetters = letters, PlayerNumber = number, TableNumber = 1, RoundNumber = round, Direction = direction,
    };
}
