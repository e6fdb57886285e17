/*
 * Covers the life of an event in the database: creating it from DTOs, adding a session, storing a
 * full model again through ModelToEntityConverter and CreateEvent, and deleting one event while
 * another shares the same file. The richest fixture has a plain section, a section with explicit
 * participations whose round points at a mates table, and a combi section built from the other
 * two. Shape turns a model into a sorted list of text lines, so a whole event can be compared
 * before and after a store. Several tests also show that refused input leaves stored data as it
 * was, and that unknown letters or guids give empty, null or default results.
 */
using BellaLin.Quavovio.DataConnectorClasses.SharedDTO;
using BellaLin.Quavovio.EfSqLiteDataProvider.Context;
using BellaLin.Quavovio3.Infrastructure.Interfaces;
using BellaLin.Quavovio3.Infrastructure.Models;
using BellaLin.Quavovio3.Infrastructure.Models.EventQueue;
using Example;

namespace BellaLin.Quavovio.EfSqLiteDataProvider.Tests;

public class EventLifecycleTests
{
    /// <summary>
    /// Guids are written as upper-case hex with no separators.
    /// </summary>
    private static string NewGuid() => Guid.NewGuid().ToString("N").ToUpperInvariant();

    private static EntityFrameworkSqLiteBwsDataProvider Provider(string eventGuid) => new(eventGuid, () => false, () => null);

    /// <summary>
    /// Every seat is at table 1; a null player number with a first name gives an unnumbered player,
    /// whose seat later receives a generated number.
    /// </summary>
    private static ParticipationDTO Seat(string sessionGuid, string letters, int round, B3I_Direction direction, string number, string firstName = null) =>
        new() { SessionGuid = sessionGuid, SectionLetters = letters, TableNumber = 1, RoundNumber = round, Direction = direction, PlayerNumber = number, FirstName = firstName };

    /// <summary>
    /// Section A as in the example; B has explicit participations and its table 1 round 1 names A's table 1 round 1 as
    /// mates table; C is the combi section of A's north-south pairs and B's east-west pairs.
    /// </summary>
    private static (SessionDTO Session, PlayerDataDTO[] Players, ParticipationDTO[] Participations) ThreeSectionEvent(string eventGuid, string sessionGuid)
    {
        var session = SampleEvent.Session(eventGuid, sessionGuid);
        var b = TestEvent.Section("B");
        b.HasExplicitParticipations = true;
        // Checked at the end of the first test: B's board 2 at table 1 round 1 stores A's section
        // id, table, round and board number as its mates board.
        b.Tables[0].Rounds[0].MatesTableSectionLetters = "A";
        b.Tables[0].Rounds[0].MatesTableTableNumber = 1;
        b.Tables[0].Rounds[0].MatesTableRoundNumber = 1;
        // C has no tables of its own; it takes its north-south pairs from A and its east-west
        // pairs from B.
        var c = new SectionDTO
        {
            Letters = "C", ScoringGroupNumber = 1, Winners = 1, IsCombiSection = true, TimeStamp = "3",
            NorthSouthPairSectionLetters = "A", EastWestPairSectionLetters = "B", Tables = [],
        };
        // Replacing the section list puts A, B and C in the same scoring group 1.
        session.ScoringGroups[0].Sections = [session.ScoringGroups[0].Sections[0], b, c];
        // Players 201 (Fay) and 202 (Gus) are added for section B; Gus is given no seat.
        var players = SampleEvent.Players(sessionGuid)
            .Append(new PlayerDataDTO { SessionGuid = sessionGuid, PlayerNumber = "201", FirstName = "Fay" })
            .Append(new PlayerDataDTO { SessionGuid = sessionGuid, PlayerNumber = "202", FirstName = "Gus" }).ToArray();
        // In B, Fay sits North in rounds 1 and 2, and South in round 1 is Eve, who has a first
        // name but no player number.
        var participations = SampleEvent.Participations(sessionGuid)
            .Append(Seat(sessionGuid, "B", 1, B3I_Direction.North, "201"))
            .Append(Seat(sessionGuid, "B", 2, B3I_Direction.North, "201"))
            .Append(Seat(sessionGuid, "B", 1, B3I_Direction.South, null, "Eve"))
            .ToArray();
        return (session, players, participations);
    }

    [Fact]
    public void CreateEventFromDtosStoresTheEventAndTheReadersReturnIt()
    {
        var path = TestDatabase.CreateFresh();
        var (eventGuid, sessionGuid) = (NewGuid(), NewGuid());
        var provider = Provider(eventGuid);
        IBwsReader reader = provider;
        var (session, players, participations) = ThreeSectionEvent(eventGuid, sessionGuid);
        // The hand record belongs to scoring group 1, not to a section, so it is later read
        // through section B.
        var handrecord = new HandrecordDTO { EventGuid = eventGuid, ScoringGroupNumber = 1, BoardNumber = 1, NorthSpades = "AKQ", WestClubs = "JT9" };

        Assert.True(((IBwsWriter)provider).CreateEvent([session], path, players, participations, [handrecord],
            [new Quavovio2SettingsDTO { SectionLetters = "A", AutoShutDownBPC = true, BM2PINcode = "1234" }],
            [new Quavovio3SettingsDTO { SectionLetters = "B", BM3PINcode = "5678" }]));

        Assert.True(provider.DoesEventExist(eventGuid));
        Assert.Equal([sessionGuid], reader.GetSessionGuids());
        Assert.Equal(sessionGuid, reader.GetSessionGuid("B"));
        var overview = Assert.Single(reader.GetEventsOverview());
        Assert.Equal(("Monday pairs", new DateTime(2026, 12, 13, 19, 30, 0)), (overview.Name, overview.EventDate));
        // The overview does not fix the order of its sections, so the letters are sorted before
        // comparing.
        Assert.Equal(["A", "B", "C"], overview.Sections.Select(s => s.SectionLetterId).Order());

        var sections = Assert.Single(reader.GetSessionsWithSections()).Sections.ToDictionary(s => s.SectionLetterId);
        Assert.True(sections["C"].IsCombiSection);
        // A and B each point at C, with the direction taken from C's north-south and east-west
        // source letters: North for A, East for B.
        Assert.Equal(("C", B3I_Direction.North), (sections["A"].UsesCombiSection, sections["A"].CombinedSectionDirection));
        Assert.Equal(("C", B3I_Direction.East), (sections["B"].UsesCombiSection, sections["B"].CombinedSectionDirection));
        Assert.Equal((ScoringTypes)1, sections["A"].IntendedScoringType);
        var mapping = reader.GetSectionMapping();
        Assert.Equal("A", mapping.GetCombiSourceSectionLetter("C", B3I_ScoringSide.NorthSouth));
        Assert.Equal("B", mapping.GetCombiSourceSectionLetter("C", B3I_ScoringSide.EastWest));
        Assert.Equal(WinnersType.NorthSouthWins, reader.GetWinnersForSection("B"));
        // Only B was created with HasExplicitParticipations set.
        Assert.Equal(["B"], reader.GetSectionLettersWithExplicitParticipations());

        var tables = reader.GetAllTables("B");
        Assert.Equal([1, 2], tables.Select(t => t.TableNumberId).Order());

        // A: round 1 expanded over the movement; B: explicit rounds kept, the empty seat gets a generated number and player.
        var seatsA = reader.GetParticipationsForSection("A", 1, false).Select(p => (p.RoundId, p.TableNumberId, p.Position, p.PlayerNumberId)).ToHashSet();
        Assert.Contains((2, 2, B3I_Direction.East, "102"), seatsA);
        var seatsB = reader.GetParticipationsForSection("B", 1, false);
        // GeneratedNumber derives the unnamed seat's number from section, table, round and
        // position.
        var generated = ParticipationModel.GeneratedNumber("B", 1, 1, B3I_Direction.South);
        Assert.Equal([(1, B3I_Direction.North, "201"), (1, B3I_Direction.South, generated), (2, B3I_Direction.North, "201")],
            seatsB.Select(p => (p.RoundId, p.Position, p.PlayerNumberId)).OrderBy(s => s.RoundId).ThenBy(s => s.Position));
        Assert.Equal("Eve", seatsB.Single(p => p.PlayerNumberId == generated).PlayerFirstName);
        // Fay sits alone in round 2; the swap would move her onto Eve's seat in round 1, so it fails and her seats stay.
        Assert.Equal(CommunicationResult.AnotherError, ((IBwsWriter)provider).HandleEventQueueItem(new SwapPlayersEventQueueItem
            { SectionLetters = "B", SessionGuid = sessionGuid, TableNumber = 1, RoundNumber = 2, ScoringSide = B3I_ScoringSide.NorthSouth }, false));
        // The participation count is unchanged after the failed swap.
        Assert.Equal(seatsB.Count, reader.GetParticipationsForSection("B", 1, false).Count);

        var hand = Assert.Single(reader.GetHandrecords("B", [1], false));
        Assert.Equal(("AKQ", "JT9"), (hand.NorthSpades, hand.WestClubs));
        Assert.Equal("1234", reader.GetQuavovio2SettingsDictionary(["A"])["A"]["BM2PINcode"]);
        Assert.Equal("5678", reader.GetQuavovio3SettingsDictionary(["B"])["B"]["tdPinCode"]);
        Assert.True(reader.AutoShutDownBPC());

        using var context = new BcsSqLiteDataContext();
        var ids = context.Sections.ToDictionary(s => s.Letters, s => s.Id);
        // Board 2 of B's table 1 round 1 must carry A's section id, table 1, round 1 and board 2
        // as its mates board.
        var board = context.Boards.Single(b => b.SectionId == ids["B"] && b.TableNumber == 1 && b.RoundNumber == 1 && b.BoardNumber == 2);
        Assert.Equal((ids["A"], 1, 1, 2), (board.MatesBoardSectionId, board.MatesBoardTableNumber, board.MatesBoardRoundNumber, board.MatesBoardBoardNumber));
        // Each of A's two tables got a North-South device.
        Assert.Equal([1, 2], context.Quavovios.Where(q => q.SectionId == ids["A"] && q.Direction == B3I_Direction.NorthSouth).Select(q => q.TableNumber).Order());
    }

    [Fact]
    public void AddSessionAddsASessionAndLeavesTheOthers()
    {
        var (provider, eventGuid, firstSessionGuid) = TestDatabase.CreateSampleEvent();
        IBwsReader reader = provider;
        var sessionGuid = NewGuid();
        // The new session holds only section B, next to the sample event's section A.
        var session = TestEvent.Session(eventGuid, sessionGuid, "B");

        Assert.True(((IBwsWriter)provider).AddSession(new AddSessionDTO
        {
            EventGuid = eventGuid, Session = session, PlayerData = SampleEvent.Players(sessionGuid),
            Participations = TestEvent.Participations(sessionGuid, "B"),
        }));

        Assert.Equal(new[] { firstSessionGuid, sessionGuid }.Order(), reader.GetSessionGuids().Order());
        Assert.Equal((firstSessionGuid, sessionGuid), (reader.GetSessionGuid("A"), reader.GetSessionGuid("B")));
        // Section A of the first session keeps its 8 participations after the second session is
        // added.
        Assert.Equal(8, reader.GetParticipationsForSection("A", 1, false).Count);
        // B's participations are expanded over its movement too, so player 102 appears at table 2
        // in round 2.
        Assert.Contains(reader.GetParticipationsForSection("B", 1, false), p => (p.RoundId, p.TableNumberId, p.PlayerNumberId) == (2, 2, "102"));
    }

    [Fact]
    public void SessionsSharingAScoringGroupAreCreatedTogether()
    {
        var path = TestDatabase.CreateFresh();
        var (eventGuid, first, second) = (NewGuid(), NewGuid(), NewGuid());
        var provider = Provider(eventGuid);

        // Both sessions are in scoring group 1, and players and participations are given only for
        // the first.
        Assert.True(((IBwsWriter)provider).CreateEvent([SampleEvent.Session(eventGuid, first), TestEvent.Session(eventGuid, second, "B")], path,
            SampleEvent.Players(first), SampleEvent.Participations(first), [new HandrecordDTO { EventGuid = eventGuid, ScoringGroupNumber = 1, BoardNumber = 1, NorthSpades = "AK" }], [], []));

        Assert.Equal((first, second), (((IBwsReader)provider).GetSessionGuid("A"), ((IBwsReader)provider).GetSessionGuid("B")));
        // The hand record stored once for scoring group 1 is returned through section B of the
        // second session.
        Assert.Equal("AK", Assert.Single(((IBwsReader)provider).GetHandrecords("B", [1], false)).NorthSpades);
    }

    [Fact]
    public void AModelStoredWithCreateEventComesBackTheSame()
    {
        var path = TestDatabase.CreateFresh();
        var (eventGuid, sessionGuid) = (NewGuid(), NewGuid());
        var provider = Provider(eventGuid);
        IBwsReader reader = provider;
        var (session, players, participations) = ThreeSectionEvent(eventGuid, sessionGuid);
        Assert.True(((IBwsWriter)provider).CreateEvent([session], path, players, participations,
            [new HandrecordDTO { EventGuid = eventGuid, ScoringGroupNumber = 1, BoardNumber = 1, NorthSpades = "AKQ" }], [], []));
        // A result is stored before the first snapshot, so the round trip also has to keep
        // results.
        Assert.Equal(CommunicationResult.Success, ((IBwsWriter)provider).HandleEventQueueItem(SampleEvent.Result(), false));
        var before = Shape(reader.GetFullSessions(true, null));

        // A model that seats Ann twice in round 1 of section A is refused, and the stored event stays as it was.
        var twice = reader.GetFullSessions(true, null);
        // Player 103's round 1 seat is renamed to 101, so one model holds the same player twice in
        // one round.
        twice.Sessions[0].Sections.Single(s => s.SectionLetterId == "A").Tables.SelectMany(t => t.Rounds).SelectMany(r => r.Movements)
            .SelectMany(m => m.Participations).First(p => p.PlayerNumberId == "103" && p.RoundId == 1).PlayerNumberId = "101";
        Assert.False(provider.CreateEvent(new ModelToEntityConverter().Convert(twice)));
        Assert.Equal(before, Shape(reader.GetFullSessions(true, null)));

        // Storing the unchanged model read straight from the database must succeed.
        Assert.True(provider.CreateEvent(new ModelToEntityConverter().Convert(reader.GetFullSessions(true, null))));

        var after = Shape(reader.GetFullSessions(true, null));
        // These two lines make sure the comparison below covers results and full section settings,
        // not an empty shape.
        Assert.Contains("result A 1 1 1 NorthSouth 10", after);
        Assert.Contains("section B 1 NorthSouthWins C East explicit True combi False", after);
        Assert.Equal(before, after);

        // Without results on request, and the opening is stamped in the database.
        var start = DateTime.UtcNow;
        var withoutResults = reader.GetFullSession(sessionGuid, false);
        // Passing false leaves out only the result lines; every other line stays the same.
        Assert.Equal(before.Where(line => !line.StartsWith("result")), Shape(withoutResults));
        using var context = new BcsSqLiteDataContext();
        Assert.InRange(context.Sessions.Single().LastOpened, start, DateTime.UtcNow);
    }

    [Fact]
    public async Task DeleteEventRemovesTheEventAndItsPlayersAndLeavesAnotherEvent()
    {
        var (provider, eventGuid, _) = TestDatabase.CreateSampleEvent();
        var (otherEventGuid, otherSessionGuid) = (NewGuid(), NewGuid());
        var other = Provider(otherEventGuid);
        // The second event is written into the same database file as the first.
        Assert.True(((IBwsWriter)other).CreateEvent([SampleEvent.Session(otherEventGuid, otherSessionGuid)], provider.GetFullDbPath(),
            SampleEvent.Players(otherSessionGuid), SampleEvent.Participations(otherSessionGuid), [], [], []));

        Assert.True(await ((IEventManagement)provider).DeleteEvent(eventGuid, provider.GetFullDbPath()));

        Assert.False(provider.DoesEventExist(eventGuid));
        Assert.Equal(otherSessionGuid, Assert.Single(((IBwsReader)provider).GetEventsOverview()).SessionGuid);
        Assert.Equal(8, ((IBwsReader)other).GetParticipationsForSection("A", 1, false).Count);
        using var context = new BcsSqLiteDataContext();
        Assert.Equal(otherEventGuid, Assert.Single(context.Sections).EventGuid);
        // The remaining row counts are those of the one sample event that is left.
        Assert.Equal((2, 4, 8, 4, 8), (context.BridgeTables.Count(), context.Rounds.Count(), context.Boards.Count(), context.Movements.Count(), context.Participations.Count()));
        // The deleted session's players are removed too, leaving the other session's 4.
        Assert.All(context.Players, p => Assert.Equal(otherSessionGuid, p.SessionGuid));
        Assert.Equal(4, context.Players.Count());
    }

    [Fact]
    public void UnknownPlayersSectionsAndSessionsGiveNoEventAndEmptyResults()
    {
        var (provider, eventGuid, sessionGuid) = TestDatabase.CreateSampleEvent();
        IBwsReader reader = provider;
        var (otherEventGuid, otherSessionGuid) = (NewGuid(), NewGuid());
        // Player 999 is not among the players passed in, so CreateEvent refuses the whole event.
        var participations = SampleEvent.Participations(otherSessionGuid).Append(Seat(otherSessionGuid, "B", 1, B3I_Direction.North, "999")).ToArray();
        Assert.False(((IBwsWriter)Provider(otherEventGuid)).CreateEvent([TestEvent.Session(otherEventGuid, otherSessionGuid, "B")],
            provider.GetFullDbPath(), SampleEvent.Players(otherSessionGuid), participations, [], [], []));
        Assert.False(provider.DoesEventExist(otherEventGuid));
        using (var context = new BcsSqLiteDataContext())
        {
            // Nothing of the refused event remains: still one session, one scoring group and 4
            // players.
            Assert.Equal((1, 1, 4), (context.Sessions.Count(), context.ScoringGroups.Count(), context.Players.Count()));
        }

        Assert.Empty(reader.GetAllTables("Z"));
        Assert.Null(reader.GetSessionGuid("Z"));
        // An unknown section gives the enum's default value rather than an error.
        Assert.Equal(default, reader.GetWinnersForSection("Z"));
        Assert.Empty(reader.GetHandrecords("Z", [1], false));
        Assert.Empty(reader.GetQuavovio2SettingsDictionary(["Z"]));
        // An unknown session guid gives a model with no sessions, while the known guid returns
        // exactly its own session.
        Assert.Empty(reader.GetFullSession(NewGuid(), true).Sessions);
        Assert.Equal(sessionGuid, Assert.Single(reader.GetFullSession(sessionGuid, true).Sessions).SessionGuid);
    }

    /// <summary>The model's sessions, sections, tables, rounds, movements, participations, players, hand records and results as lines.</summary>
    private static List<string> Shape(ModelBasedEventData model)
    {
        // Dates use the sortable "s" format, so the text does not depend on culture.
        var lines = model.Sessions.Select(s => $"session {s.SessionGuid} {s.Name} {s.EventDate:s} {s.ShowInApp}").ToList();
        foreach (var section in model.Sessions.SelectMany(s => s.Sections))
        {
            lines.Add($"section {section.SectionLetterId} {section.ScoringGroupId} {section.Winners} {section.UsesCombiSection} {section.CombinedSectionDirection} explicit {section.HasExplicitParticipations} combi {section.IsCombiSection}");
            foreach (var table in section.Tables)
            {
                lines.Add($"table {section.SectionLetterId} {table.TableNumberId} {string.Join(",", table.Quavovios.Select(q => q.Direction))}");
                foreach (var round in table.Rounds)
                {
                    lines.Add($"round {section.SectionLetterId} {table.TableNumberId} {round.RoundId} boards {string.Join(",", round.GetBoardIds())}");
                    lines.AddRange(round.Movements.Select(m => $"movement {section.SectionLetterId} {m.TableNumberId} {m.RoundId} {m.Moment} {m.PairNorthSouth}-{m.PairEastWest}"));
                    lines.AddRange(round.Movements.SelectMany(m => m.Participations).Select(p =>
                        $"seat {p.SectionLetterId} {p.TableNumberId} {p.RoundId} {p.Position} {p.PlayerNumberId} {p.PlayerFirstName} {p.PlayerLastName}"));
                    // Each board result adds two lines, one for its north-south result and one for
                    // its east-west result.
                    lines.AddRange(round.BoardModel.BoardResults.SelectMany(r => new[] { r.NorthSouthResult, r.EastWestResult }).Select(r =>
                        $"result {r.SectionLetterId} {r.TableNumberId} {r.RoundId} {r.BoardId} {r.ScoringSide} {r.Tricks}"));
                }
            }
        }
        lines.AddRange(model.Players.Select(p => $"player {p.PlayerNumberId} {p.FirstName} {p.LastName} {p.CountryCode}"));
        lines.AddRange(model.ScoringGroups.SelectMany(g => g.HandRecords).Select(h => $"hand {h.ScoringGroupId} {h.BoardNumberId} {h.NorthSpades}"));
        // Sorting removes any dependence on the order rows come back in; duplicate lines are kept,
        // so a doubled row would still show up.
        return lines.Order().ToList();
    }
}
