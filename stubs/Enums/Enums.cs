// Stands in for outside code: the host's shared enums and constants (BM3Infrastructure.Enums).
namespace BM3Infrastructure.Enums;

/// <summary>Seat or device position; the upper-case and pair names are aliases of the seats.</summary>
public enum B3I_Direction
{
    Unknown = 0,
    None = Unknown,
    North = 1,
    East = 2,
    South = 3,
    West = 4,
    Receive = 5,
    NORTH = North,
    EAST = East,
    SOUTH = South,
    WEST = West,
    NorthSouth = North,
    Ew = East,
}

/// <summary>Scoring side; the values 1, 2 and 3 match the DTO's ScoringDirection.</summary>
public enum B3I_ScoringSide
{
    Unknown = 0,
    None = Unknown,
    NoScoring = Unknown,
    NorthSouth = 1,
    NS = NorthSouth,
    SS_NorthSouth = NorthSouth,
    EastWest = 2,
    EW = EastWest,
    SS_EastWest = EastWest,
    TwoSided = 3,
}

/// <summary>Moment of a movement or participation; all names denote the one stored moment.</summary>
public enum B3I_Moment
{
    Original = 0,
    ROUND = Original,
    Manual = Original,
    Prepared = Original,
    Current = Original,
    End = Original,
}

public enum B3I_Source
{
    BWS = 0,
    SessionInformation = 1,
    PlayerInformation = 2,
    ScoringProgram = 3,
    Movement = 4,
    CalculatedParticipant = 5,
    Mates = 6,
}

public enum B3I_LocationType
{
    Local = 0,
    Online = 1,
}

/// <summary>Contract level: 1 to 7 are the bid levels, the named values are special results.</summary>
public enum B3I_ContractLevel
{
    ResultNone = 0,
    Directional = -1,
    MinusPoints = -2,
    NSBoardWindowEW = -3,
    EWBoardWindowEW = -4,
}

/// <summary>Denomination as numbered in the result DTO.</summary>
public enum B3I_Denomination
{
    Unknown = 0,
    Clubs = 1,
    Diamonds = 2,
    Hearts = 3,
    Spades = 4,
    NoTrump = 5,
}

/// <summary>Stake as numbered in the result DTO.</summary>
public enum B3I_Stake
{
    Undoubled = 0,
    Doubled = 1,
    Redoubled = 2,
}

/// <summary>Card rank as numbered in the result DTO (2 to 14).</summary>
public enum B3I_CardRank
{
    Unknown = 0,
    Two = 2,
    Three = 3,
    Four = 4,
    Five = 5,
    Six = 6,
    Seven = 7,
    Eight = 8,
    Nine = 9,
    Ten = 10,
    Jack = 11,
    Queen = 12,
    King = 13,
    Ace = 14,
}

/// <summary>Suit as numbered in the result DTO.</summary>
public enum B3I_Suit
{
    Unknown = 0,
    Clubs = 1,
    Diamonds = 2,
    Hearts = 3,
    Spades = 4,
}

/// <summary>Winners of a section: 1 = one winner (pairs change sides), 2 = two winners.</summary>
public enum WinnersType
{
    Single = 1,
    OneWinner = Single,
    BothPairs = Single,
    MPs = Single,
    NorthSouthWins = 2,
    NorthSouthPair = 3,
    EastWestPair = 4,
}

public enum ScoringTypes
{
    UnknownOrNotRelevant = 0,
}

public enum GameTypes
{
    MAX = 3,
}

/// <summary>Device type; Quavovio2Table, Quavovio2 and Bm2 denote the same type, as do Quavovio3 and Bm3.</summary>
public enum QuavovioType
{
    None = 0,
    BridgeBoard = 1,
    Quavovio2Table = 2,
    Quavovio2 = Quavovio2Table,
    Bm2 = Quavovio2Table,
    Quavovio3 = 3,
    Bm3 = Quavovio3,
}

public enum TDCallStatus
{
    Started = 0,
    Cancelled = 1,
    DeletedByTD = 2,
}

public enum SuspicionLevel
{
    SuspicionAllayed = 2,
}

/// <summary>Result of a data operation; the names mixed by callers alias one value each.</summary>
public enum ResultCode
{
    OK = 0,
    RC_Ok = OK,
    Success = OK,
    DataSaved = OK,
    RC_NotFound = 1,
    UnknownItemRequested = RC_NotFound,
    E2InvalidSection = RC_NotFound,
    RC_Failure = 2,
    Failed = RC_Failure,
    E3Exception = RC_Failure,
    NotImplemented = 3,
}

/// <summary>Result of handling a message; Success, Succeeded and DataAdded are one value.</summary>
public enum CommunicationResult
{
    Success = 0,
    Succeeded = Success,
    DataAdded = Success,
    Acknowledged = 1,
    NotAcknowledged = 2,
    Failed = 3,
    Error = 4,
    AnotherError = 5,
    GeneralException = 6,
    DataNotSaved = 7,
    ErrorWhileSaving = 8,
    NotAttached = 9,
    SectionLettersNotFound = 10,
    SectionLetterNotFound = SectionLettersNotFound,
}

public enum Bm3KeepAliveOption
{
    NoKeepAlive = 0,
    KeepAlive = 1,
}

/// <summary>Place of a player within a pair: North = the North or East seat, South = the South or West seat.</summary>
public enum PlayerInPairDirection
{
    North = 0,
    South = 1,
}

public static class Constants
{
    public const int PairsPerTable = 2;
}
