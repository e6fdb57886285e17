/*
 * Exercises the player and seating side of the provider. It covers seating by number or with names
 * through event-queue items, removing and swapping seats, bulk participation and player-data
 * updates, the player readers, the external player register, and how round 1 seats expand over the
 * movement. The two fields feed the provider's two callbacks, so a test can switch the register on
 * or off, or point it at a database it has just built with Register. Event builds the sample event
 * with those callbacks, while TwoSessions and the explicit-participation test build their own
 * events on a fresh database. The nested Movements subclass calls the inherited
 * ExpandParticipations directly on hand-built movements and seats.
 */
using BellaLin.Quavovio.EfSqLiteDataProvider.Context;
using BellaLin.Quavovio.EfSqLiteDataProvider.Entities;
using BellaLin.Quavovio3.Infrastructure.Interfaces;
using BellaLin.Quavovio3.Infrastructure.Models;
using BellaLin.Quavovio3.Infrastructure.Models.EventQueue;
using Microsoft.Data.Sqlite;

namespace BellaLin.Quavovio.EfSqLiteDataProvider.Tests;

public class PlayerTests
{
    /// <summary>
    /// Read through a lambda whenever the provider asks, so changing it mid-test switches the
    /// register for a provider that already exists.
    /// </summary>
    private bool _external = true;
    /// <summary>
    /// Path of the register database built by Register; it stays null in tests that build none.
    /// </summary>
    private string _register;

    private (IBwsWriter Writer, IBwsReader Reader, string SessionGuid) Event()
    {
        // Both callbacks close over this instance, so later changes to the fields reach the
        // provider.
        var (provider, _, sessionGuid) = TestDatabase.CreateSampleEvent(() => _external, () => _register);
        return (provider, provider, sessionGuid);
    }

    private void Register(params (int Number, string First, string Last)[] players)
    {
        // Each call writes a new file under a shared temp folder, named by a fresh guid.
        _register = Path.Combine(Path.GetTempPath(), "quavovio-tests", Guid.NewGuid().ToString("N") + ".db");
        Directory.CreateDirectory(Path.GetDirectoryName(_register)!);
        // Pooling is off, so disposing the connection closes the file rather than keeping it in a
        // pool.
        using var connection = new SqliteConnection($"Data Source={_register};Pooling=False");
        connection.Open();
        using var create = connection.CreateCommand();
        // The register table holds number, first name, last name and a country code, which is
        // fixed at BE for every row inserted below.
        create.CommandText = "CREATE TABLE Players(PlayerNumber INTEGER PRIMARY KEY, FirstName TEXT, LastName TEXT, CountryCode TEXT)";
        create.ExecuteNonQuery();
        foreach (var (number, first, last) in players)
        {
            using var insert = connection.CreateCommand();
            insert.CommandText = "INSERT INTO Players VALUES ($n, $f, $l, 'BE')";
            insert.Parameters.AddWithValue("$n", number);
            insert.Parameters.AddWithValue("$f", first);
            insert.Parameters.AddWithValue("$l", last);
            insert.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Seats a player number in round 1, in section A unless another section is given.
    /// </summary>
    private static SetPlayerNumberEventQueueItem Seat(string sessionGuid, string number, int table, B3I_Direction position, string section = "A") =>
        new() { SectionLetters = section, SessionGuid = sessionGuid, PlayerNumber = number, TableNumber = table, RoundNumber = 1, Position = position };

    private static SetPlayerDataEventQueueItem SeatWithData(string sessionGuid, string number, int table, B3I_Direction position, string first, string last) =>
        new() { SectionLetters = "A", SessionGuid = sessionGuid, PlayerNumber = number, TableNumber = table, RoundNumber = 1, Position = position, FirstName = first, LastName = last };

    /// <summary>
    /// Round, table, seat, number and first name of each participation the section reader returns;
    /// a set, so the checks ignore order.
    /// </summary>
    private static HashSet<(int Round, int Table, B3I_Direction Position, string Number, string Name)> Seats(IBwsReader reader) =>
        reader.GetParticipationsForSection("A", 1, false).Select(p => (p.RoundId, p.TableNumberId, p.Position, p.PlayerNumberId, p.PlayerFirstName)).ToHashSet();

    [Fact]
    public void SeatingByNumberFollowsThePairAndKeepsTheKnownPlayer()
    {
        // Player 201 exists only in the external register, which is switched on by default.
        Register((201, "Rita", "Reg"));
        var (writer, reader, sessionGuid) = Event();

        // Seating 201 north at table 2 in round 1 also seats the player north at table 2 in round
        // 2, where north-south pair 2 stays.
        var result = writer.HandlePlayerEventQueueItem(Seat(sessionGuid, "201", 2, B3I_Direction.North));

        Assert.True(result.Success);
        Assert.Equal(new[] { (1, 2, B3I_Direction.North), (2, 2, B3I_Direction.North) },
            result.Participations.Select(p => (p.RoundId, p.TableNumberId, p.Position)).Order());
        var seats = Seats(reader);
        Assert.Contains((1, 2, B3I_Direction.North, "201", "Rita"), seats);
        Assert.Contains((2, 2, B3I_Direction.North, "201", "Rita"), seats);

        // Without the register the player is still known, as a known player.
        _external = false;
        // With the register off, the number is answered by the known player copied when 201 was
        // seated.
        Assert.Equal("Reg", Assert.Single(reader.GetPlayersByNumbers(["201"])).LastName);
    }

    [Fact]
    public void SeatingWithDataStoresTheNamesAndABatchIsWrittenInOneCall()
    {
        var (writer, reader, sessionGuid) = Event();

        // Player 105 is neither registered nor known; the names come with the item itself.
        var result = writer.HandlePlayerEventQueueItem(SeatWithData(sessionGuid, "105", 2, B3I_Direction.South, "Sue", "Data"));
        Assert.True(result.Success);
        Assert.Contains((2, 2, B3I_Direction.South, "105", "Sue"), Seats(reader));

        // One result per item comes back in input order; the third fails on an unknown section
        // while the other two are written.
        var batch = writer.HandlePlayerEventQueueItems([
            SeatWithData(sessionGuid, "101", 1, B3I_Direction.North, "Anna", "Renamed"),
            SeatWithData(sessionGuid, "106", 2, B3I_Direction.East, "Ed", "East"),
            SeatWithData(sessionGuid, "107", 2, B3I_Direction.North, "Ned", "North") with { SectionLetters = "Z" },
        ]);
        Assert.Equal(new[] { true, true, false }, batch.Select(r => r.result.Success));
        Assert.Equal(CommunicationResult.SectionLettersNotFound, batch[2].result.Result);
        var seats = Seats(reader);
        // Player 101 takes the north seat at table 1 with the new first name, and the round 2
        // check shows the change was expanded too.
        Assert.Contains((2, 1, B3I_Direction.North, "101", "Anna"), seats);
        // The east-west pair of table 2 moves to table 1 in round 2.
        Assert.Contains((2, 1, B3I_Direction.East, "106", "Ed"), seats);
        Assert.DoesNotContain(seats, s => s.Number == "107");
    }

    [Fact]
    public void RemovingEmptiesTheSeatAndSwappingExchangesASide()
    {
        var (writer, reader, sessionGuid) = Event();

        // Removing 101 clears the round 1 seat and the round 2 seat it was expanded into, and both
        // are returned.
        var removed = writer.RemovePlayerFromSeat(Seat(sessionGuid, "101", 1, B3I_Direction.North));
        Assert.True(removed.Success);
        Assert.Equal(new[] { 1, 2 }, removed.Participations.Where(p => p.PlayerNumberId == "101").Select(p => p.RoundId).Order());
        Assert.DoesNotContain(Seats(reader), s => s.Number == "101");
        // Removing from an already empty seat still succeeds but returns nothing; an unknown
        // section gives NotAttached.
        var again = writer.RemovePlayerFromSeat(Seat(sessionGuid, "101", 1, B3I_Direction.North));
        Assert.True(again.Success);
        Assert.Empty(again.Participations);
        Assert.Equal(CommunicationResult.NotAttached, writer.RemovePlayerFromSeat(Seat(sessionGuid, "101", 1, B3I_Direction.North, "Z")).Result);

        // Swapping the east-west side at table 1 in round 1 exchanges 102 and 104, and round 2 at
        // table 2 follows, where east-west pair 1 plays.
        var swap = new SwapPlayersEventQueueItem { SectionLetters = "A", SessionGuid = sessionGuid, TableNumber = 1, RoundNumber = 1, ScoringSide = B3I_ScoringSide.EastWest };
        Assert.Equal(CommunicationResult.Acknowledged, writer.HandleEventQueueItem(swap, false));
        var seats = Seats(reader);
        Assert.Contains((1, 1, B3I_Direction.East, "104", "Dee"), seats);
        Assert.Contains((1, 1, B3I_Direction.West, "102", "Bob"), seats);
        Assert.Contains((2, 2, B3I_Direction.East, "104", "Dee"), seats);
        Assert.Contains((2, 2, B3I_Direction.West, "102", "Bob"), seats);
    }

    [Fact]
    public void UpdatingParticipationsReplacesRoundOneAndExpandsIt()
    {
        var (writer, reader, sessionGuid) = Event();
        // Players 105 and 106 are stored first so the seats below can show their names.
        Assert.True(writer.AddOrUpdatePlayerData([Player(sessionGuid, "105", "Eve"), Player(sessionGuid, "106", "Fay")], B3I_Source.ScoringProgram).Success);

        // Seats for table 2 in round 1; the empty number sent for east is stored under the
        // generated number for section A, table 2, round 1, east.
        var result = writer.AddOrUpdateParticipations([
            Participation("105", 2, B3I_Direction.North),
            Participation("106", 2, B3I_Direction.South),
            Participation("", 2, B3I_Direction.East),
        ]);

        Assert.True(result.Success);
        var seats = Seats(reader);
        // Round 2 shows the expansion: north-south pair 2 stays at table 2, while the east seat
        // moves with east-west pair 2 to table 1.
        Assert.Contains((1, 2, B3I_Direction.North, "105", "Eve"), seats);
        Assert.Contains((2, 2, B3I_Direction.South, "106", "Fay"), seats);
        var guest = ParticipationModel.GeneratedNumber("A", 2, 1, B3I_Direction.East);
        Assert.Contains(seats, s => s is (1, 2, B3I_Direction.East, _, _) && s.Number == guest);
        Assert.Contains(seats, s => s is (2, 1, B3I_Direction.East, _, _) && s.Number == guest);
        // Table 1 round 1 keeps its sample player, so only the seats sent are replaced.
        Assert.Contains((1, 1, B3I_Direction.North, "101", "Ann"), seats);
    }

    private static PlayerModel Player(string sessionGuid, string number, string first) =>
        new(number, B3I_Source.ScoringProgram) { SessionGuid = sessionGuid, FirstName = first, LastName = "Last", CountryCode = "NL" };

    /// <summary>
    /// Round defaults to 1; the last three string arguments are passed empty.
    /// </summary>
    private static ParticipationModel Participation(string number, int table, B3I_Direction position, int round = 1) =>
        new(number, "A", table, round, position, B3I_Source.ScoringProgram, B3I_Moment.Manual, "", "", "");

    [Fact]
    public void PlayerDataIsUpdatedAndTheReadersAnswerFromTheSeating()
    {
        var (writer, reader, sessionGuid) = Event();
        // The register is off, so every name below comes from the event's own data.
        _external = false;
        Assert.True(writer.AddOrUpdatePlayerData([Player(sessionGuid, "101", "Annie")], B3I_Source.ScoringProgram).Success);

        // Unknown number 999 produces no entry, so only two names come back.
        Assert.Equal(new[] { "Annie", "Bob" }, reader.GetPlayersByNumbers(["101", "102", "999"]).Select(p => p.FirstName).Order());
        var perSection = reader.GetPlayersPerSection(sessionGuid)["A"];
        // Players per section are keyed by table and seat; 104 sits west at table 1.
        Assert.Equal("Annie", perSection[(1, B3I_Direction.North)].FirstName);
        Assert.Equal("104", perSection[(1, B3I_Direction.West)].PlayerNumberId);
        // East-west pair 1 is 102 in the north-or-east slot and 104 in the south-or-west slot.
        var pair = reader.GetPairsWithPlayers().Single(p => p.ParticipantNumber == 1 && p.ScoringSide == B3I_ScoringSide.EastWest);
        Assert.Equal(("102", "104"), (pair.NorthOrEastPlayer.PlayerNumberId, pair.SouthOrWestPlayer.PlayerNumberId));
        Assert.Equal((1, B3I_ScoringSide.EastWest), reader.GetPairForPlayer("A", "104"));
        Assert.Equal(new[] { "101", "102", "103", "104" }, reader.GetFirstParticipations().Select(p => p.PlayerNumberId).Order());
        var first = reader.GetFirstParticipationForPlayer("103", "A");
        Assert.Equal((1, 1, B3I_Direction.South), (first.RoundId, first.TableNumberId, first.Position));
        // Table 1 in round 2 holds north-south pair 1 (101 and 103) and east-west pair 2, whose
        // players are not seated, so only two numbers come back.
        Assert.Equal(new[] { "101", "103" }, reader.GetParticipationsForRound("A", 1, 2).Select(p => p.PlayerNumberId).Order());
    }

    /// <summary>Sessions S1 (section A) and S2 (section B), each seating players 101 to 104 at table 1.</summary>
    private static IBwsReader TwoSessions()
    {
        // Builds its own event with two sessions on a fresh database.
        var path = TestDatabase.CreateFresh();
        var eventGuid = Guid.NewGuid().ToString("N");
        // The callbacks return false and null, so no external register is used.
        var provider = new EntityFrameworkSqLiteBwsDataProvider(eventGuid, () => false, () => null);
        var second = TestEvent.Session(eventGuid, "S2", "B");
        // S2 gets scoring group 2, set on its first group and on that group's first section
        // together.
        second.ScoringGroups[0].ScoringGroupNumber = second.ScoringGroups[0].Sections[0].ScoringGroupNumber = 2;
        Assert.True(((IBwsWriter)provider).CreateEvent([Example.SampleEvent.Session(eventGuid, "S1"), second], path,
            [.. Example.SampleEvent.Players("S1"), .. Example.SampleEvent.Players("S2")],
            [.. Example.SampleEvent.Participations("S1"), .. TestEvent.Participations("S2", "B")], [], [], []));
        return provider;
    }

    /// <summary>
    /// Asking for S1 leaves out section B, which belongs to S2.
    /// </summary>
    [Fact]
    public void PlayersPerSectionHoldOnlyTheSectionsOfTheGivenSession() =>
        Assert.Equal(["A"], TwoSessions().GetPlayersPerSection("S1").Keys);

    /// <summary>
    /// Players 101 to 104 are seated in section B of S2 as well as in S1.
    /// </summary>
    [Fact]
    public void APlayerInTwoSessionsIsStoredAndSeatedInBoth() =>
        Assert.Equal(new[] { "101", "102", "103", "104" }, TwoSessions().GetPlayersPerSection("S2")["B"].Values.Select(p => p.PlayerNumberId).Order());

    [Fact]
    public void TheExternalRegisterIsCopiedOnlyWhenSwitchedOn()
    {
        Register((201, "Rita", "Reg"), (202, "Ray", "Reg"));
        var (writer, _, _) = Event();

        // The register lookup takes the number as an int and returns null when the register lacks
        // it.
        Assert.Equal("Rita", writer.CopyExternalPlayer(201).FirstName);
        Assert.Null(writer.CopyExternalPlayer(999));
        // Copying all players also stores them among the event's players, as the context check
        // shows.
        Assert.Equal(new[] { "201", "202" }, writer.CopyExternalPlayers().Select(p => p.PlayerNumberId));
        using (var context = new BcsSqLiteDataContext())
        {
            Assert.Contains(context.Players, p => p.PlayerNumber == "202" && p.FirstName == "Ray");
        }

        // With the register off the copy yields nothing; switched on but pointing at a file that
        // is not there, the lookups give null or an empty list.
        _external = false;
        Assert.Empty(writer.CopyExternalPlayers());
        _external = true;
        _register = Path.Combine(Path.GetTempPath(), "missing.db");
        Assert.Null(writer.CopyExternalPlayer(201));
        Assert.Empty(writer.CopyExternalPlayers());
    }

    [Fact]
    public void ExplicitParticipationsReplaceRowsPerPlayerRoundAndSeatWithoutExpansion()
    {
        // A fresh event whose only section has explicit participations, so seats sent later are
        // not expanded into other rounds.
        var path = TestDatabase.CreateFresh();
        var (eventGuid, sessionGuid) = (Guid.NewGuid().ToString("N"), Guid.NewGuid().ToString("N"));
        var session = Example.SampleEvent.Session(eventGuid, sessionGuid);
        session.ScoringGroups[0].Sections[0].HasExplicitParticipations = true;
        var provider = new EntityFrameworkSqLiteBwsDataProvider(eventGuid, () => false, () => null);
        IBwsWriter writer = provider;
        Assert.True(writer.CreateEvent([session], path, Example.SampleEvent.Players(sessionGuid), Example.SampleEvent.Participations(sessionGuid), [], [], []));

        // The empty number for north becomes the generated number, and 102 is sent east at table 2
        // in round 2.
        Assert.True(writer.AddOrUpdateParticipations([
            Participation("101", 1, B3I_Direction.South),
            Participation("", 1, B3I_Direction.North),
            Participation("102", 2, B3I_Direction.East, round: 2),
        ]).Success);

        // Sample round 1 had 101 north, 103 south, 102 east and 104 west; 101 sent south loses its
        // north seat and displaces 103, and round 2 holds only the seat sent.
        Assert.Equal(new[] { (1, 1, B3I_Direction.North, ParticipationModel.GeneratedNumber("A", 1, 1, B3I_Direction.North)), (1, 1, B3I_Direction.East, "102"),
                (1, 1, B3I_Direction.South, "101"), (1, 1, B3I_Direction.West, "104"), (2, 2, B3I_Direction.East, "102") },
            Seats(provider).Select(s => (s.Round, s.Table, s.Position, s.Number)).Order());
    }

    [Fact]
    public void APlayerIsFoundAsEventPlayerThenKnownPlayerThenInTheRegister()
    {
        Register((105, "Reg", "One"), (106, "Reg", "Two"), (108, "Rob", "Reg"));
        var (writer, reader, sessionGuid) = Event();
        // 105 becomes an event player named Eve, while the register also holds a 105 named Reg.
        writer.AddOrUpdatePlayerData([Player(sessionGuid, "105", "Eve")], B3I_Source.ScoringProgram);
        using (var context = new BcsSqLiteDataContext())
        {
            // 106 is added as a known player only, under a different name than the register's.
            context.KnownPlayers.Add(new KnownPlayer { PlayerNumber = "106", FirstName = "Kim", LastName = "Known" });
            context.SaveChanges();
        }

        _external = false;
        // With the register off, 108 is found nowhere; the failure is reported as
        // SectionLettersNotFound.
        Assert.Equal(CommunicationResult.SectionLettersNotFound, writer.HandlePlayerEventQueueItem(Seat(sessionGuid, "108", 2, B3I_Direction.East)).Result);
        _external = true;
        // 109 is in no source and section Z is unknown, so both fail, and round 1 still holds only
        // the four sample seats.
        Assert.False(writer.HandlePlayerEventQueueItem(Seat(sessionGuid, "109", 2, B3I_Direction.West)).Success);
        Assert.False(writer.HandlePlayerEventQueueItem(Seat(sessionGuid, "105", 2, B3I_Direction.North, "Z")).Success);
        Assert.Equal(4, Seats(reader).Count(s => s.Round == 1));

        Assert.True(writer.HandlePlayerEventQueueItem(Seat(sessionGuid, "105", 2, B3I_Direction.North)).Success);
        Assert.True(writer.HandlePlayerEventQueueItem(Seat(sessionGuid, "106", 2, B3I_Direction.South)).Success);
        Assert.True(writer.HandlePlayerEventQueueItem(Seat(sessionGuid, "108", 2, B3I_Direction.East)).Success);
        // A number in the generated style is accepted along with the names sent with it.
        Assert.True(writer.HandlePlayerEventQueueItem(SeatWithData(sessionGuid, "*A-2-1-4", 2, B3I_Direction.West, "Gus", "Guest")).Success);
        var seats = Seats(reader);
        // Each name shows the source that won: event player Eve and known player Kim over the
        // register, and the register's Rob only when nothing else knows 108.
        Assert.Contains((1, 2, B3I_Direction.North, "105", "Eve"), seats);
        Assert.Contains((1, 2, B3I_Direction.South, "106", "Kim"), seats);
        Assert.Contains((1, 2, B3I_Direction.East, "108", "Rob"), seats);
        // The west seat of table 2 follows east-west pair 2 to table 1 in round 2.
        Assert.Contains((2, 1, B3I_Direction.West, "*A-2-1-4", "Gus"), seats);
        using (var context = new BcsSqLiteDataContext())
        {
            // 105 and 108 joined 106 among the known players, and the failed 109 left no player
            // row.
            Assert.Equal(new[] { "105", "106", "108" }, context.KnownPlayers.Select(p => p.PlayerNumber).Order());
            Assert.DoesNotContain(context.Players, p => p.PlayerNumber == "109");
        }
    }

    /// <summary>
    /// A subclass with a fixed event guid and callbacks that return false and null, used only to
    /// call the inherited ExpandParticipations.
    /// </summary>
    private sealed class Movements() : EntityFrameworkSqLiteBwsDataProvider("E", () => false, () => null)
    {
        /// <summary>
        /// Each pairs row is round, table, north-south pair, east-west pair; each seat becomes a
        /// round 1 participation, and the result is sorted as round, table, seat, number.
        /// </summary>
        public static List<(int Round, int Table, B3I_Direction Position, string Number)> Expand(WinnersType winners, int[][] pairs, params (int Table, B3I_Direction Position, string Number)[] seats) =>
            ExpandParticipations(winners,
                    pairs.Select(m => new Movement(1, m[1], m[0]) { PairNorthSouth = m[2], PairEastWest = m[3] }),
                    seats.Select(s => new Participation(1, s.Table, 1, s.Position, "S", s.Number, B3I_Source.ScoringProgram)))
                .Select(p => (p.RoundNumber, p.TableNumber, p.Position, p.PlayerNumber)).Order().ToList();
    }

    /// <summary>
    /// Only the round 2 seats produced come back. With one winner, east player 2e lands north and
    /// west player 2w south, while 3n and 3s take east and west. With two winners, pair 1
    /// north-south stays at table 1, east-west pair 1 moves to table 2 and pair 2 to table 1,
    /// keeping the east seat.
    /// </summary>
    [Fact]
    public void ExpandingFollowsPairsAcrossSidesForOneWinnerAndOnTheirSideForTwoWinners()
    {
        // One winner: pair 2 starts east-west at table 1 and plays north-south in round 2, pair 3 the other way round.
        Assert.Equal(new[] { (2, 1, B3I_Direction.North, "2e"), (2, 1, B3I_Direction.East, "3n"), (2, 1, B3I_Direction.South, "2w"), (2, 1, B3I_Direction.West, "3s") },
            Movements.Expand(WinnersType.OneWinner, [[1, 1, 1, 2], [1, 2, 3, 4], [2, 1, 2, 3]],
                (1, B3I_Direction.North, "1n"), (1, B3I_Direction.East, "2e"), (1, B3I_Direction.West, "2w"), (2, B3I_Direction.North, "3n"), (2, B3I_Direction.South, "3s")));
        // Two winners: north-south and east-west pair numbers overlap; each pair keeps its side.
        Assert.Equal(new[] { (2, 1, B3I_Direction.North, "1n"), (2, 1, B3I_Direction.East, "2e"), (2, 1, B3I_Direction.South, "1s"), (2, 2, B3I_Direction.East, "1e") },
            Movements.Expand(WinnersType.NorthSouthWins, [[1, 1, 1, 1], [1, 2, 2, 2], [2, 1, 1, 2], [2, 2, 2, 1]],
                (1, B3I_Direction.North, "1n"), (1, B3I_Direction.South, "1s"), (1, B3I_Direction.East, "1e"), (2, B3I_Direction.East, "2e")));
    }
}
