using BellaLin.Quavovio.EfSqLiteDataProvider.Entities;
using BellaLin.Quavovio3.Infrastructure.Models;

namespace BellaLin.Quavovio.EfSqLiteDataProvider.Tests;

public class ConverterTests
{
    private const string SessionGuid = "S1";
    private static readonly DateTime EventDate = new(2024, 5, 20, 19, 30, 0);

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
        Tables = new BridgeTableListModel(tables),
    };

    private static BridgeTableModel Table(string letters, int table, params RoundModel[] rounds) =>
        new() { SectionLetterId = letters, TableNumberId = table, Rounds = new RoundListModel(rounds) };

    private static ModelBasedEventData Event(params SectionModel[] sections)
    {
        var session = new SessionModel(SessionGuid, "Club night") { EventGuid = "E1", EventDate = EventDate, ShowInApp = true };
        session.Sections.AddRange(sections);
        var group = new ScoringGroupModel(1, ScoringTypes.UnknownOrNotRelevant) { Name = "Open" };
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
        // A seat whose player entity is missing still converts.
        sections["A"].Tables.Single().Rounds.Single().Movements.Single().Participations.Single(p => p.Position == B3I_Direction.East).Player = null;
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
    public void AStandaloneSessionKeysItsScoringGroupLikeItsSections()
    {
        var data = Event(Section("A", WinnersType.OneWinner));
        data.Sessions[0].EventGuid = "";
        var entities = new ModelToEntityConverter().Convert(data);
        Assert.Equal((SessionGuid, SessionGuid), (entities.GetSections().Single().EventGuid, entities.ScoringGroups.Single().EventGuid));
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
        var groups = new[] { new ScoringGroup("E1", 1, (ScoringTypes)2) };
        var section = Assert.Single(BM3EntityToModelConverter.ConvertSessionWithSections(session, groups, []).Sections);
        Assert.Equal(("A", (ScoringTypes)2, SessionGuid), (section.SectionLetterId, section.IntendedScoringType, section.SessionGuid));
        session.Sections.Add(new Section("E1", 0, 2, "B"));
        var ex = Assert.Throws<ArgumentException>(() => BM3EntityToModelConverter.ConvertSessionWithSections(session, groups, []));
        Assert.Contains("'B'", ex.Message);
    }
}
