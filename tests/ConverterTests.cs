using BellaLin.Quavovio.EfSqLiteDataProvider.Entities;
using BellaLin.Quavovio3.Infrastructure.Models;

namespace BellaLin.Quavovio.EfSqLiteDataProvider.Tests;

public class ConverterTests
{
    private const string SessionGuid = "S1";
    private static readonly DateTime EventDate = new(2024, 5, 20, 19, 30, 0);
    private static readonly long ResultTicks = new DateTime(2024, 5, 20, 20, 0, 0).Ticks;

    // Player numbers: pair p of side NS sits "1p1"/"1p2", of side EW "2p1"/"2p2"; a section prefix tells sections apart.
    private static string Number(string prefix, B3I_ScoringSide side, int pair, int seatInPair) =>
        $"{prefix}{(side == B3I_ScoringSide.NorthSouth ? 1 : 2)}{pair}{seatInPair}";

    private static MovementModel Movement(string letters, int table, int round, int pairNs, int pairEw, string prefix)
    {
        var movement = new MovementModel(letters, table, round, B3I_Moment.Original) { PairNorthSouth = pairNs, PairEastWest = pairEw };
        if (prefix == null) return movement;
        foreach (var (seat, side, pair, inPair) in new[]
                 {
                     (B3I_Direction.North, B3I_ScoringSide.NorthSouth, pairNs, 1), (B3I_Direction.South, B3I_ScoringSide.NorthSouth, pairNs, 2),
                     (B3I_Direction.East, B3I_ScoringSide.EastWest, pairEw, 1), (B3I_Direction.West, B3I_ScoringSide.EastWest, pairEw, 2),
                 })
        {
            var number = Number(prefix, side, pair, inPair);
            movement.Participations.Add(new ParticipationModel(number, letters, table, round, seat, B3I_Source.ScoringProgram, B3I_Moment.Original,
                "F" + number, "L" + number, "NL"));
        }
        return movement;
    }

    private static SectionModel Section(string letters, WinnersType winners, params BridgeTableModel[] tables) => new()
    {
        SessionGuid = SessionGuid, SectionLetterId = letters, SectionName = "Section " + letters, ScoringGroupId = 1, Winners = winners,
        GameType = GameTypes.Pairs, Tables = new BridgeTableListModel(tables),
    };

    private static BridgeTableModel Table(string letters, int table, params RoundModel[] rounds) =>
        new() { SectionLetterId = letters, TableNumberId = table, Rounds = new RoundListModel(rounds) };

    private static ModelBasedEventData Event(params SectionModel[] sections)
    {
        var session = new SessionModel(SessionGuid, "Club night") { EventGuid = "E1", EventDate = EventDate, ShowInApp = true };
        session.Sections.AddRange(sections);
        var group = new ScoringGroupModel(1, ScoringTypes.Matchpoints) { Name = "Open" };
        group.HandRecords.Add(new HandRecordModel(1, 1, B3I_Source.ScoringProgram)
        {
            NorthSpades = "AKQ", EastHearts = "J109", SouthDiamonds = "876", WestClubs = "5432", dd_NorthSpades = 10, dd_WestNoTrump = 3,
        });
        var data = new ModelBasedEventData();
        data.Sessions.Add(session);
        data.ScoringGroups.Add(group);
        return data;
    }

    private static Dictionary<int, string> SetSectionIds(BM3BasedEntityModel entities)
    {
        var id = 1;
        foreach (var section in entities.GetSections()) section.Id = id++;
        foreach (var section in entities.GetSections())
        {
            section.NorthSouthPairsCombiSectionId = section.NorthSouthPairsCombiSection?.Id;
            section.EastWestPairsCombiSectionId = section.EastWestPairsCombiSection?.Id;
        }
        return entities.GetSections().ToDictionary(section => section.Id, section => section.Letters);
    }

    private static HashSet<(int, int, B3I_Direction, string, string)> Seats(IEnumerable<ParticipationModel> participations) =>
        participations.Select(p => (p.TableNumberId, p.RoundId, p.Position, p.PlayerNumberId, p.PlayerFirstName)).ToHashSet();

    [Fact]
    public void AnEventModelConvertsToEntitiesAndBack()
    {
        // Section A: NS pairs 1-2 stay, EW pairs 1-2 swap tables in round 2; boards 1-2 in round 1, 3-4 in round 2.
        var rounds = new List<RoundModel>();
        RoundModel Round(int table, int round, int pairEw)
        {
            var model = new RoundModel("A", table, round, round == 1 ? [1, 2] : [3, 4], [Movement("A", table, round, table, pairEw, "")]);
            rounds.Add(model);
            return model;
        }
        var data = Event(Section("A", WinnersType.NorthSouthWins,
            Table("A", 1, Round(1, 1, 1), Round(1, 2, 2)), Table("A", 2, Round(2, 1, 2), Round(2, 2, 1))));
        var northSouth = new BoardResultModel(timestamp: ResultTicks, deviceId: 1, "A", 1, 1, 1, B3I_ScoringSide.NorthSouth, B3I_Source.BWS, false)
        {
            PairPlayer = 1, DeclarerDirection = B3I_Direction.North, Denomination = B3I_Denomination.Spades, Level = (B3I_ContractLevel)4,
            Stake = B3I_Stake.Doubled, Tricks = 10, LeadCardSuit = B3I_Suit.Hearts, LeadCardRank = B3I_CardRank.Two, Complete = 1,
        };
        var eastWest = northSouth.GetInvertedClone(null, true, false);
        eastWest.PairPlayer = 1;
        rounds[0].BoardModel.BoardResults.Add(new TwinnedBoardResult(northSouth, eastWest));
        var seats = Seats(rounds.SelectMany(r => r.Movements).SelectMany(m => m.Participations));
        // Player 2 of EW pair 2 is only seated, not listed: its entity comes from the participation's names.
        var listed = seats.Select(s => s.Item4).Distinct().Where(n => n != "222").ToList();
        data.Players.AddRange(listed.Select(n => new PlayerModel(n, B3I_Source.PlayerInformation)
            { SessionGuid = SessionGuid, FirstName = "F" + n, LastName = "L" + n, CountryCode = "NL" }));

        var entities = new ModelToEntityConverter().Convert(data);

        var session = Assert.Single(entities.Sessions);
        Assert.Equal((SessionGuid, "Club night", "E1", EventDate, true),
            (session.SessionGuid, session.SessionName, session.EventGuid, session.SessionDateTime, session.ShowInApp));
        var section = Assert.Single(session.Sections);
        Assert.Equal(("A", "E1", 1, WinnersType.NorthSouthWins, GameTypes.Pairs, "Section A", false),
            (section.Letters, section.EventGuid, section.ScoringGroupNumber, section.Winners, section.GameType, section.SectionName, section.IsCombiSection));
        Assert.Equal([(1, 1, 1, 1, "1,2"), (1, 2, 1, 2, "3,4"), (2, 1, 2, 2, "1,2"), (2, 2, 2, 1, "3,4")], section.Tables
            .SelectMany(t => t.Rounds.Select(r => (t.TableNumber, r.RoundNumber, r.Movements.Single().PairNorthSouth, r.Movements.Single().PairEastWest,
                string.Join(",", r.Boards.Where(b => b.TableNumber == t.TableNumber && b.RoundNumber == r.RoundNumber).Select(b => b.BoardNumber))))));
        var participations = entities.GetParticipations().ToList();
        Assert.Equal(seats, participations.Select(p => (p.TableNumber, p.RoundNumber, p.Position, p.PlayerNumber, p.Player.FirstName)).ToHashSet());
        Assert.All(participations, p => Assert.Equal((SessionGuid, B3I_Source.ScoringProgram), (p.SessionGuid, p.Source)));
        Assert.Equal(8, entities.Players.Count);
        Assert.All(participations, p => Assert.Same(entities.Players.Single(pl => pl.PlayerNumber == p.PlayerNumber), p.Player));
        Assert.Equal((SessionGuid, "F222", "L222", "NL"), entities.Players.Where(p => p.PlayerNumber == "222")
            .Select(p => (p.SessionGuid, p.FirstName, p.LastName, p.CountryCode)).Single());
        var results = entities.GetBoardResults().ToList();
        Assert.Equal([(B3I_ScoringSide.NorthSouth, 1), (B3I_ScoringSide.EastWest, 1)], results.Select(r => (r.ScoringSide, r.PairPlayer)));
        Assert.All(results, r => Assert.Equal((1, 1, 1, B3I_Denomination.Spades, (B3I_ContractLevel)4, B3I_Stake.Doubled, 10, new DateTime(ResultTicks)),
            (r.TableNumber, r.RoundNumber, r.BoardNumber, r.Denomination, r.Level, r.Stake, r.TotalTricks, r.CreateDate)));
        var group = Assert.Single(entities.ScoringGroups);
        Assert.Equal(("E1", 1, ScoringTypes.Matchpoints, "Open"), (group.EventGuid, group.ScoringGroupNumber, group.ScoringMethod, group.Name));
        var handrecord = Assert.Single(entities.GetHandrecords("E1", 1));
        Assert.Equal((1, "AKQ", "5432", 10, 3, 255), (handrecord.BoardNumber, handrecord.NorthSpades, handrecord.WestClubs,
            handrecord.dd_NorthSpades, handrecord.dd_WestNoTrump, handrecord.dd_EastClubs));

        var back = new BM3EntityToModelConverter().Convert(entities, SetSectionIds(entities));

        var sessionModel = Assert.Single(back.Sessions);
        Assert.Equal((SessionGuid, "Club night", "E1", EventDate, true),
            (sessionModel.SessionGuid, sessionModel.Name, sessionModel.EventGuid, sessionModel.EventDate, sessionModel.ShowInApp));
        var sectionModel = Assert.Single(sessionModel.Sections);
        Assert.Equal(("A", SessionGuid, 1, WinnersType.NorthSouthWins, ScoringTypes.Matchpoints, B3I_Direction.Unknown),
            (sectionModel.SectionLetterId, sectionModel.SessionGuid, sectionModel.ScoringGroupId, sectionModel.Winners, sectionModel.IntendedScoringType,
                sectionModel.CombinedSectionDirection));
        Assert.Same(sectionModel, Assert.Single(Assert.Single(back.ScoringGroups).Sections));
        var backRounds = sectionModel.Tables.SelectMany(t => t.Rounds).ToList();
        Assert.Equal(rounds.Select(r => (r.TableNumberId, r.RoundId, string.Join(",", r.GetBoardIds()))),
            backRounds.Select(r => (r.TableNumberId, r.RoundId, string.Join(",", r.GetBoardIds()))));
        var backParticipations = backRounds.SelectMany(r => r.Movements).SelectMany(m => m.Participations).ToList();
        Assert.Equal(seats, Seats(backParticipations));
        Assert.All(backParticipations, p => Assert.Equal(p.PlayerNumberId, p.Player.PlayerNumberId));
        Assert.Equal(data.Players.Select(p => (p.SessionGuid, p.PlayerNumberId, p.FirstName, p.LastName, p.CountryCode)).Append((SessionGuid, "222", "F222", "L222", "NL")).ToHashSet(),
            back.Players.Select(p => (p.SessionGuid, p.PlayerNumberId, p.FirstName, p.LastName, p.CountryCode)).ToHashSet());
        var hand = Assert.Single(Assert.Single(back.ScoringGroups).HandRecords);
        Assert.Equal((1, 1, "AKQ", "J109", "876", "5432", 10, 3, 255, true), (hand.ScoringGroupId, hand.BoardNumberId, hand.NorthSpades, hand.EastHearts,
            hand.SouthDiamonds, hand.WestClubs, (int)hand.dd_NorthSpades, (int)hand.dd_WestNoTrump, (int)hand.dd_EastClubs, hand.HasHandEvaluationData));
        var twin = Assert.Single(backRounds[0].BoardModel.BoardResults);
        Assert.Empty(backRounds.Skip(1).SelectMany(r => r.BoardModel.BoardResults));
        Assert.Equal((1, 1, 1, B3I_ScoringSide.EastWest, 10, B3I_Denomination.Spades, new DateTime(ResultTicks)), (twin.BoardNumber,
            twin.NorthSouthResult.PairPlayer, twin.EastWestResult.PairPlayer, twin.EastWestResult.ScoringSide, twin.NorthSouthResult.Tricks,
            twin.EastWestResult.Denomination, twin.NorthSouthResult.TimeStamp));
        Assert.Same(twin.EastWestResult, twin.NorthSouthResult.Opponent);
    }

    [Fact]
    public void ACombiSectionTakesItsPlayersFromTheSourcePairs()
    {
        // A's north-south pairs and B's east-west pairs play in combi section C; A has one winner (side None), B two.
        var a = Section("A", WinnersType.OneWinner, Table("A", 1, new RoundModel("A", 1, 1, [1], [Movement("A", 1, 1, 1, 2, "7")])));
        a.UsesCombiSection = "C";
        a.CombinedSectionDirection = B3I_Direction.North;
        var b = Section("B", WinnersType.NorthSouthWins, Table("B", 1, new RoundModel("B", 1, 1, [1], [Movement("B", 1, 1, 1, 1, "8")])));
        b.UsesCombiSection = "C";
        b.CombinedSectionDirection = B3I_Direction.East;
        var combiMovement = Movement("C", 1, 1, 1, 1, null);
        combiMovement.Participations.Add(new ParticipationModel("99", "C", 1, 1, B3I_Direction.North, B3I_Source.ScoringProgram, B3I_Moment.Original,
            "F99", "L99", "NL"));
        var c = Section("C", WinnersType.NorthSouthWins, Table("C", 1, new RoundModel("C", 1, 1, [1], [combiMovement])));
        c.IsCombiSection = true;

        var entities = new ModelToEntityConverter().Convert(Event(a, b, c));
        var sections = entities.GetSections().ToDictionary(s => s.Letters);
        Assert.Same(sections["C"], sections["A"].NorthSouthPairsCombiSection);
        Assert.Same(sections["C"], sections["B"].EastWestPairsCombiSection);
        Assert.Null(sections["A"].EastWestPairsCombiSection);
        var back = new BM3EntityToModelConverter().Convert(entities, SetSectionIds(entities));

        var models = back.Sessions.Single().Sections.ToDictionary(s => s.SectionLetterId);
        Assert.Equal(("C", B3I_Direction.North, "C", B3I_Direction.East), (models["A"].UsesCombiSection, models["A"].CombinedSectionDirection,
            models["B"].UsesCombiSection, models["B"].CombinedSectionDirection));
        var combi = models["C"].Tables.Single().Rounds.Single().Movements.Single().Participations;
        Assert.Equal([(B3I_Direction.North, "99", false), (B3I_Direction.East, "8211", true), (B3I_Direction.South, "7112", true), (B3I_Direction.West, "8212", true)],
            combi.OrderBy(p => p.Position).Select(p => (p.Position, p.PlayerNumberId, p.IsCombiTableParticipation)));
        Assert.All(combi.Skip(1), p => Assert.Equal(("C", 1, 1, B3I_Source.CalculatedParticipant, "F" + p.PlayerNumberId),
            (p.SectionLetterId, p.TableNumberId, p.RoundId, p.Source, p.PlayerFirstName)));
        // The source sections themselves gain nothing.
        Assert.Equal(4, models["B"].Tables.Single().Rounds.Single().Movements.Single().Participations.Count);

        var participants = entities.GetSections().SelectMany(s => s.Tables.SelectMany(t => t.Rounds).SelectMany(r => r.Movements)
            .SelectMany(m => BM3EntityToModelConverter.ConvertParticipants(m, s.Letters, s.Winners))).ToList();
        BM3EntityToModelConverter.FillCombiParticipantsFromSources(participants, new SectionModelMapping(models.Values));
        var combiPairs = participants.Where(p => p.SectionLetterId == "C").ToDictionary(p => p.ScoringSide,
            p => (p.ParticipantNumber, p.NorthOrEastPlayer?.PlayerNumberId, p.SouthOrWestPlayer?.PlayerNumberId));
        Assert.Equal((1, "99", "7112"), combiPairs[B3I_ScoringSide.NorthSouth]);
        Assert.Equal((1, "8211", "8212"), combiPairs[B3I_ScoringSide.EastWest]);
        Assert.Equal(("7111", "7112"), participants.Where(p => p.SectionLetterId == "A" && p.ParticipantNumber == 1)
            .Select(p => (p.NorthOrEastPlayer.PlayerNumberId, p.SouthOrWestPlayer.PlayerNumberId)).Single());
    }

    [Fact]
    public void ParticipantsAreSidedByWinnersAndSessionsNeedTheirScoringGroup()
    {
        var movement = new Movement(1, 3, 1) { PairNorthSouth = 5, PairEastWest = 6 };
        foreach (var (seat, number) in new[] { (B3I_Direction.North, "51"), (B3I_Direction.South, "52"), (B3I_Direction.West, "62") })
            movement.Participations.Add(new Participation(1, 3, 1, seat, SessionGuid, number, B3I_Source.ScoringProgram) { Player = new Player(SessionGuid, number) });

        (B3I_ScoringSide, int, string, string)[] Sided(WinnersType winners) => BM3EntityToModelConverter.ConvertParticipants(movement, "A", winners)
            .Select(p => (p.ScoringSide, p.ParticipantNumber, p.NorthOrEastPlayer?.PlayerNumberId, p.SouthOrWestPlayer?.PlayerNumberId)).ToArray();
        Assert.Equal([(B3I_ScoringSide.None, 5, "51", "52"), (B3I_ScoringSide.None, 6, null, "62")], Sided(WinnersType.OneWinner));
        Assert.Equal([(B3I_ScoringSide.NorthSouth, 5, "51", "52"), (B3I_ScoringSide.EastWest, 6, null, "62")], Sided(WinnersType.NorthSouthWins));
        movement.PairNorthSouth = 0;
        Assert.Equal([(B3I_ScoringSide.EastWest, 6, null, "62")], Sided(WinnersType.NorthSouthWins));
        Assert.Throws<ArgumentException>(() => BM3EntityToModelConverter.ConvertParticipants(movement, "", WinnersType.OneWinner));

        var session = new Session(SessionGuid, "Club night", "E1") { Sections = [new Section("E1", 0, 1, "A")] };
        var groups = new[] { new ScoringGroup("E1", 1, ScoringTypes.Imps) };
        var section = Assert.Single(BM3EntityToModelConverter.ConvertSessionWithSections(session, groups, []).Sections);
        Assert.Equal(("A", ScoringTypes.Imps, SessionGuid), (section.SectionLetterId, section.IntendedScoringType, section.SessionGuid));
        session.Sections.Add(new Section("E1", 0, 2, "B"));
        var ex = Assert.Throws<ArgumentException>(() => BM3EntityToModelConverter.ConvertSessionWithSections(session, groups, []));
        Assert.Contains("'B'", ex.Message);
    }
}
