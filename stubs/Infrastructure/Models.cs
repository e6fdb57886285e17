// Stands in for outside code: the host's infrastructure models (BellaLin.Quavovio3.Infrastructure.Models).
using System.Globalization;
using BellaLin.Quavovio3.Infrastructure.Extensions;
using BM3Infrastructure.Enums;

namespace BellaLin.Quavovio3.Infrastructure.Models;

/// <summary>Base of the models that can be marked deleted.</summary>
public abstract class Model
{
    public bool IsDeleted { get; set; }
}

/// <summary>Outcome of a write of several records.</summary>
public class SaveRecordsResult
{
    public bool Success { get; set; }
    public int NumberOfUpdatedRecords { get; set; }
}

/// <summary>Outcome of a player write, with the participations it touched.</summary>
public class PlayerWriteResult
{
    private PlayerWriteResult(CommunicationResult result, List<ParticipationModel> participations)
    {
        Result = result;
        Participations = participations ?? new List<ParticipationModel>();
    }

    public CommunicationResult Result { get; }
    public List<ParticipationModel> Participations { get; }
    public bool Success => Result == CommunicationResult.Success;

    public static PlayerWriteResult From(CommunicationResult result, List<ParticipationModel> participations) => new(result, participations);

    public static PlayerWriteResult Failure(CommunicationResult result) => new(result, null);
}

public class PlayerModel
{
    public PlayerModel(string playerNumberId, B3I_Source source)
    {
        PlayerNumberId = playerNumberId;
        Source = source;
    }

    public PlayerModel(string playerNumberId, B3I_Source source, (string sectionLetters, int tableNumber, B3I_Direction direction, int roundNumber) position)
        : this(playerNumberId, source)
    {
        Position = position;
    }

    public string PlayerNumberId { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string CountryCode { get; set; }
    public string SessionGuid { get; set; }
    public B3I_Source Source { get; set; }
    /// <summary>Where the player sat when the model was made from a seat; default otherwise.</summary>
    public (string sectionLetters, int tableNumber, B3I_Direction direction, int roundNumber) Position { get; }

    public override string ToString() => $"{PlayerNumberId} {FirstName} {LastName}".Trim();
}

/// <summary>A player on a seat in a round.</summary>
public class ParticipationModel
{
    private const string GeneratedPrefix = "*";

    public ParticipationModel(string playerNumberId, string sectionLetterId, int tableNumberId, int roundId, B3I_Direction position, B3I_Source source,
        B3I_Moment moment, string firstName, string lastName, string countryCode)
    {
        PlayerNumberId = playerNumberId;
        SectionLetterId = sectionLetterId;
        TableNumberId = tableNumberId;
        RoundId = roundId;
        Position = position;
        Source = source;
        Moment = moment;
        PlayerFirstName = firstName;
        PlayerLastName = lastName;
        PlayerCountryCode = countryCode;
    }

    public string PlayerNumberId { get; set; }
    public string SectionLetterId { get; set; }
    public int TableNumberId { get; set; }
    public int RoundId { get; set; }
    public B3I_Direction Position { get; set; }
    public B3I_Source Source { get; set; }
    public B3I_Moment Moment { get; set; }
    public string PlayerFirstName { get; set; }
    public string PlayerLastName { get; set; }
    public string PlayerCountryCode { get; set; }
    public bool IsCombiTableParticipation { get; set; }
    public PlayerModel Player { get; set; }

    /// <summary>The guest number of a seat: "*" followed by section, table, round and seat, e.g. "*A-3-2-1".</summary>
    public static string GeneratedNumber(string sectionLetters, int tableNumber, int roundNumber, B3I_Direction position) =>
        string.Create(CultureInfo.InvariantCulture, $"{GeneratedPrefix}{sectionLetters}-{tableNumber}-{roundNumber}-{(int)position}");

    public static string GeneratedNumber(ParticipationModel participation) =>
        GeneratedNumber(participation.SectionLetterId, participation.TableNumberId, participation.RoundId, participation.Position);

    public override string ToString() => $"{SectionLetterId}-{TableNumberId}-{RoundId}-{Position} ({PlayerNumberId})";
}

/// <summary>A pair (or team) with its two players.</summary>
public class ParticipantModel
{
    public ParticipantModel(string sectionLetterId, int participantNumber, B3I_ScoringSide scoringSide)
    {
        SectionLetterId = sectionLetterId;
        ParticipantNumber = participantNumber;
        ScoringSide = scoringSide;
    }

    public string SectionLetterId { get; }
    public int ParticipantNumber { get; }
    public B3I_ScoringSide ScoringSide { get; }
    public PlayerModel NorthOrEastPlayer { get; set; }
    public PlayerModel SouthOrWestPlayer { get; set; }
}

public class SessionModel
{
    public SessionModel(string sessionGuid, string name)
    {
        SessionGuid = sessionGuid;
        Name = name;
    }

    public string SessionGuid { get; set; }
    public string Name { get; set; }
    public string EventGuid { get; set; }
    public DateTime EventDate { get; set; }
    public DateTime LastOpened { get; set; }
    public bool ShowInApp { get; set; }
    public SectionListModel Sections { get; set; } = new();
}

public class SectionModel
{
    public string SessionGuid { get; set; }
    public string SectionLetterId { get; set; }
    public string SectionName { get; set; }
    public int ScoringGroupId { get; set; }
    public WinnersType Winners { get; set; }
    public GameTypes GameType { get; set; }
    public bool HasExplicitParticipations { get; set; }
    public bool IsCombiSection { get; set; }
    public ScoringTypes IntendedScoringType { get; set; }
    public string OnlineEventGuid { get; set; }
    public int OnlineEventRoundDuration { get; set; }
    /// <summary>North: the North-South pairs also play in <see cref="UsesCombiSection"/>; East: the East-West pairs do.</summary>
    public B3I_Direction CombinedSectionDirection { get; set; }
    public string UsesCombiSection { get; set; }
    public int MovingGroupId { get; set; }
    public BridgeTableListModel Tables { get; set; } = new();
}

/// <summary>The sections of an event, with the links between combi sections and their sources.</summary>
public class SectionModelMapping
{
    private readonly List<SectionModel> _sections;

    public SectionModelMapping(IEnumerable<SectionModel> sections)
    {
        _sections = sections.ToList();
    }

    /// <summary>Letters of the section whose North-South (side NorthSouth) or East-West (side EastWest) pairs play in the combi section; null when none.</summary>
    public string GetCombiSourceSectionLetter(string combiSectionLetters, B3I_ScoringSide side)
    {
        var direction = side switch
        {
            B3I_ScoringSide.NorthSouth => B3I_Direction.North,
            B3I_ScoringSide.EastWest => B3I_Direction.East,
            _ => B3I_Direction.Unknown,
        };
        if (direction == B3I_Direction.Unknown || string.IsNullOrEmpty(combiSectionLetters))
        {
            return null;
        }
        return _sections.FirstOrDefault(section => !section.IsCombiSection
                                                   && section.UsesCombiSection == combiSectionLetters
                                                   && section.CombinedSectionDirection == direction)?.SectionLetterId;
    }

    public IEnumerable<SectionModel> GetCombiSections() => _sections.Where(section => section.IsCombiSection);

    internal SectionModel FindSection(string sectionLetters) => _sections.FirstOrDefault(section => section.SectionLetterId == sectionLetters);
}

public class BridgeTableModel
{
    public int TableNumberId { get; set; }
    public string SectionLetterId { get; set; }
    public int UpdateFromRound { get; set; }
    public bool KeepQuavoviosAlive { get; set; }
    public QuavovioListModel Quavovios { get; set; } = new();
    public RoundListModel Rounds { get; set; } = new();
}

/// <summary>A table terminal.</summary>
public class QuavovioModel
{
    public enum ConnectionMode
    {
        Auto = 0,
        DHCP = 1,
        Hybrid = 2,
        Offline = 3,
    }

    public QuavovioModel(ConnectionMode mode, bool keepAlive)
    {
        Mode = mode;
        KeepAlive = keepAlive;
    }

    public string SectionLetterId { get; set; }
    public int TableNumberId { get; set; }
    public B3I_Direction Direction { get; set; }
    public string Mac { get; set; }
    public byte BatteryLevel { get; set; }
    public bool ConnectedState { get; set; }
    public bool LockedState { get; set; }
    public bool KeepAlive { get; set; }
    public ConnectionMode Mode { get; set; }
    public QuavovioSettingsModel Settings { get; set; }
    public List<TDCallModel> TDCalls { get; set; } = new();
}

public class QuavovioSettingsModel
{
    public string SectionLetterId { get; set; }
    public int TableNumberId { get; set; }
    public B3I_Direction Direction { get; set; }
    public int NumberOfSettings { get; set; }
    public Dictionary<string, string> Settings { get; set; } = new();
}

public class TDCallModel
{
    public int Id { get; set; }
    public string SectionLetterId { get; set; }
    public int TableNumberId { get; set; }
    public B3I_Direction Direction { get; set; }
    public int RoundId { get; set; }
    public long Timestamp { get; set; }
    public TDCallStatus Status { get; set; }
}

public class RoundModel
{
    public RoundModel(string sectionLetterId, int tableNumberId, int roundId, IEnumerable<int> boardNumbers, IEnumerable<MovementModel> movements = null)
    {
        SectionLetterId = sectionLetterId;
        TableNumberId = tableNumberId;
        RoundId = roundId;
        BoardModel = new BoardModel(sectionLetterId, tableNumberId, roundId, boardNumbers?.ToList() ?? new List<int>());
        Movements = movements == null ? new MovementListModel() : new MovementListModel(movements);
    }

    public string SectionLetterId { get; set; }
    public int TableNumberId { get; set; }
    public int RoundId { get; set; }
    public BoardModel BoardModel { get; set; }
    public MovementListModel Movements { get; set; }

    public IEnumerable<int> GetBoardIds() => BoardModel?.BoardNumbers ?? Enumerable.Empty<int>();
}

/// <summary>The boards of one round at one table, with their results.</summary>
public class BoardModel
{
    public BoardModel(string sectionLetters, int tableNumber, int roundNumber, List<int> boardNumbers)
    {
        BoardNumbers = boardNumbers;
    }

    public List<int> BoardNumbers { get; }
    public List<TwinnedBoardResult> BoardResults { get; set; } = new();
}

/// <summary>Who sits where at one table in one round.</summary>
public class MovementModel
{
    public MovementModel(string sectionLetterId, int tableNumberId, int roundId, B3I_Moment moment)
    {
        SectionLetterId = sectionLetterId;
        TableNumberId = tableNumberId;
        RoundId = roundId;
        Moment = moment;
    }

    public string SectionLetterId { get; set; }
    public int TableNumberId { get; set; }
    public int RoundId { get; set; }
    public B3I_Moment Moment { get; set; }
    public int PairNorthSouth { get; set; }
    public int PairEastWest { get; set; }
    public int? North { get; set; }
    public int? South { get; set; }
    public int? East { get; set; }
    public int? West { get; set; }
    public int TeamNS { get; set; }
    public int TeamEW { get; set; }
    public ParticipationsListModel Participations { get; set; } = new();

    public ParticipationModel GetParticipationByDirection(B3I_Direction direction) =>
        Participations?.FirstOrDefault(participation => participation.Position == direction);
}

public class HandRecordModel
{
    /// <summary>Double-dummy value meaning "not known".</summary>
    private const byte NoValue = 255;

    public HandRecordModel(int scoringGroupNumber, int boardNumber, B3I_Source source)
    {
        ScoringGroupId = scoringGroupNumber;
        BoardNumberId = boardNumber;
        Source = source;
    }

    public int ScoringGroupId { get; set; }
    public int BoardNumberId { get; set; }
    public B3I_Source Source { get; set; }
    public string NorthSpades { get; set; }
    public string NorthHearts { get; set; }
    public string NorthDiamonds { get; set; }
    public string NorthClubs { get; set; }
    public string EastSpades { get; set; }
    public string EastHearts { get; set; }
    public string EastDiamonds { get; set; }
    public string EastClubs { get; set; }
    public string SouthSpades { get; set; }
    public string SouthHearts { get; set; }
    public string SouthDiamonds { get; set; }
    public string SouthClubs { get; set; }
    public string WestSpades { get; set; }
    public string WestHearts { get; set; }
    public string WestDiamonds { get; set; }
    public string WestClubs { get; set; }
    public byte dd_NorthSpades { get; set; } = NoValue;
    public byte dd_NorthHearts { get; set; } = NoValue;
    public byte dd_NorthDiamonds { get; set; } = NoValue;
    public byte dd_NorthClubs { get; set; } = NoValue;
    public byte dd_NorthNoTrump { get; set; } = NoValue;
    public byte dd_EastSpades { get; set; } = NoValue;
    public byte dd_EastHearts { get; set; } = NoValue;
    public byte dd_EastDiamonds { get; set; } = NoValue;
    public byte dd_EastClubs { get; set; } = NoValue;
    public byte dd_EastNoTrump { get; set; } = NoValue;
    public byte dd_SouthSpades { get; set; } = NoValue;
    public byte dd_SouthHearts { get; set; } = NoValue;
    public byte dd_SouthDiamonds { get; set; } = NoValue;
    public byte dd_SouthClubs { get; set; } = NoValue;
    public byte dd_SouthNoTrump { get; set; } = NoValue;
    public byte dd_WestSpades { get; set; } = NoValue;
    public byte dd_WestHearts { get; set; } = NoValue;
    public byte dd_WestDiamonds { get; set; } = NoValue;
    public byte dd_WestClubs { get; set; } = NoValue;
    public byte dd_WestNoTrump { get; set; } = NoValue;

    /// <summary>True when any double-dummy trick count is known.</summary>
    public bool HasHandEvaluationData => new[]
    {
        dd_NorthSpades, dd_NorthHearts, dd_NorthDiamonds, dd_NorthClubs, dd_NorthNoTrump,
        dd_EastSpades, dd_EastHearts, dd_EastDiamonds, dd_EastClubs, dd_EastNoTrump,
        dd_SouthSpades, dd_SouthHearts, dd_SouthDiamonds, dd_SouthClubs, dd_SouthNoTrump,
        dd_WestSpades, dd_WestHearts, dd_WestDiamonds, dd_WestClubs, dd_WestNoTrump,
    }.Any(value => value != NoValue);
}

public class ScoringGroupModel
{
    public ScoringGroupModel(int scoringGroupId, ScoringTypes scoringGroupMethod)
    {
        ScoringGroupId = scoringGroupId;
        ScoringGroupMethod = scoringGroupMethod;
    }

    public int ScoringGroupId { get; set; }
    public ScoringTypes ScoringGroupMethod { get; set; }
    public string Name { get; set; }
    public HandRecordListModel HandRecords { get; set; } = new();
    public SectionListModel Sections { get; set; } = new();
}

/// <summary>A whole event as models.</summary>
public class ModelBasedEventData
{
    public SessionListModel Sessions { get; set; } = new();
    public ScoringGroupListModel ScoringGroups { get; set; } = new();
    public PlayerListModel Players { get; set; } = new();
    public List<TDCallModel> TDCalls { get; set; } = new();

    /// <summary>
    /// Section letters → (pair number, side) → the pair's players: North = the one in the North or East seat,
    /// South = the one in the South or West seat. The side is None in one-winner sections.
    /// </summary>
    public static Dictionary<string, Dictionary<(int pairNumber, B3I_ScoringSide side), Dictionary<PlayerInPairDirection, PlayerModel>>> GetParticipantDictionary(
        MovementListModel movements, SectionModelMapping mapping)
    {
        var result = new Dictionary<string, Dictionary<(int pairNumber, B3I_ScoringSide side), Dictionary<PlayerInPairDirection, PlayerModel>>>();
        foreach (var movement in movements ?? new MovementListModel())
        {
            var oneWinner = mapping?.FindSection(movement.SectionLetterId)?.Winners == WinnersType.OneWinner;
            foreach (var participation in movement.Participations ?? new ParticipationsListModel())
            {
                var side = participation.Position.ToScoringSide();
                var pairNumber = side switch
                {
                    B3I_ScoringSide.NorthSouth => movement.PairNorthSouth,
                    B3I_ScoringSide.EastWest => movement.PairEastWest,
                    _ => 0,
                };
                var player = participation.Player ?? new PlayerModel(participation.PlayerNumberId, participation.Source)
                {
                    FirstName = participation.PlayerFirstName,
                    LastName = participation.PlayerLastName,
                    CountryCode = participation.PlayerCountryCode,
                };
                if (pairNumber <= 0 || string.IsNullOrEmpty(player.PlayerNumberId))
                {
                    continue;
                }
                if (!result.TryGetValue(movement.SectionLetterId ?? "", out var pairs))
                {
                    pairs = new Dictionary<(int pairNumber, B3I_ScoringSide side), Dictionary<PlayerInPairDirection, PlayerModel>>();
                    result[movement.SectionLetterId ?? ""] = pairs;
                }
                var key = (pairNumber, oneWinner ? B3I_ScoringSide.None : side);
                if (!pairs.TryGetValue(key, out var players))
                {
                    players = new Dictionary<PlayerInPairDirection, PlayerModel>();
                    pairs[key] = players;
                }
                var seat = participation.Position is B3I_Direction.North or B3I_Direction.East ? PlayerInPairDirection.North : PlayerInPairDirection.South;
                players.TryAdd(seat, player);
            }
        }
        return result;
    }
}
