// Stands in for outside code: the host's event queue items (BellaLin.Quavovio3.Infrastructure.Models.EventQueue).
using BellaLin.Bridge.Net5.Domain;
using BM3Infrastructure.Enums;

namespace BellaLin.Quavovio3.Infrastructure.Models.EventQueue;

public enum EventQueueItemType
{
    ConnectType = 0,
    DisconnectType = 1,
    SaveBoardResultType = 2,
    DeleteBoardResultType = 3,
    SetPlayerData = 4,
    SetPlayerNumberType = 5,
    SwapPlayers = 6,
    SetHandRecordBoard = 7,
    DeleteHandRecordBoard = 8,
    CallTDType = 9,
}

/// <summary>How far a player correction reaches.</summary>
public enum PlayerCorrectionScope
{
    /// <summary>From the given round on.</summary>
    Round = 0,
    /// <summary>The given seat in the given round only.</summary>
    Seat = 1,
}

/// <summary>A message from a table, queued for the data provider.</summary>
public abstract record EventQueueItem
{
    public abstract EventQueueItemType Type { get; }
}

public record ConnectEventQueueItem : EventQueueItem
{
    public override EventQueueItemType Type => EventQueueItemType.ConnectType;
    public string SectionLetters { get; init; }
    public int TableNumber { get; init; }
}

public record DisconnectEventQueueItem : EventQueueItem
{
    public override EventQueueItemType Type => EventQueueItemType.DisconnectType;
    public string SectionLetters { get; init; }
    public int TableNumber { get; init; }
}

public record SaveBoardResultEventQueueItem : EventQueueItem
{
    public override EventQueueItemType Type => EventQueueItemType.SaveBoardResultType;
    public string SectionLetters { get; init; }
    public int TableNumber { get; init; }
    public int RoundNumber { get; init; }
    public int BoardNumber { get; init; }
    public B3I_ScoringSide ScoringSide { get; init; }
    public int PairNorthSouth { get; init; }
    public int PairEastWest { get; init; }
    public bool PairSwitch { get; init; }
    public B3I_Direction DeclarerDirection { get; init; }
    public B3I_ContractLevel Level { get; init; }
    public B3I_Denomination Denomination { get; init; }
    public B3I_Stake Stake { get; init; }
    public int Tricks { get; init; }
    public B3I_Suit LeadCardSuit { get; init; }
    public B3I_CardRank LeadCardRank { get; init; }
    public DateTime TimeStamp { get; init; }
}

public record DeleteBoardResultEventQueueItem : EventQueueItem
{
    public override EventQueueItemType Type => EventQueueItemType.DeleteBoardResultType;
    public string SectionLetters { get; init; }
    public int TableNumber { get; init; }
    public int RoundNumber { get; init; }
    public int BoardNumber { get; init; }
}

/// <summary>A player number (and possibly name) entered for a seat.</summary>
public abstract record SetPlayerDataBaseEventQueueItem : EventQueueItem
{
    public string SectionLetters { get; init; }
    public string SessionGuid { get; init; }
    public string PlayerNumber { get; init; }
    public int TableNumber { get; init; }
    public int RoundNumber { get; init; }
    public B3I_Direction Position { get; init; }
    public B3I_Moment Moment { get; init; }
    public PlayerCorrectionScope Scope { get; init; }
}

public record SetPlayerDataEventQueueItem : SetPlayerDataBaseEventQueueItem
{
    public override EventQueueItemType Type => EventQueueItemType.SetPlayerData;
    public string FirstName { get; init; }
    public string LastName { get; init; }
}

public record SetPlayerNumberEventQueueItem : SetPlayerDataBaseEventQueueItem
{
    public override EventQueueItemType Type => EventQueueItemType.SetPlayerNumberType;
}

public record SwapPlayersEventQueueItem : EventQueueItem
{
    public override EventQueueItemType Type => EventQueueItemType.SwapPlayers;
    public string SectionLetters { get; init; }
    public string SessionGuid { get; init; }
    public int TableNumber { get; init; }
    public int RoundNumber { get; init; }
    public B3I_ScoringSide ScoringSide { get; init; }
}

public record SetHandRecordBoardEventQueueItem : EventQueueItem
{
    public override EventQueueItemType Type => EventQueueItemType.SetHandRecordBoard;
    public int? ScoringGroupId { get; init; }
    public int BoardNumber { get; init; }
    public BridgeHandrecord HandRecord { get; init; }
}

public record DeleteHandRecordBoardEventQueueItem : EventQueueItem
{
    public override EventQueueItemType Type => EventQueueItemType.DeleteHandRecordBoard;
    public int? ScoringGroupId { get; init; }
    public int BoardNumber { get; init; }
}

public record CallTDEventQueueItem : EventQueueItem
{
    public override EventQueueItemType Type => EventQueueItemType.CallTDType;
    public string SectionLetters { get; init; }
    public int TableNumber { get; init; }
    public int RoundNumber { get; init; }
    /// <summary>The device that called; must be one of the table's devices.</summary>
    public B3I_Direction QuavovioDirection { get; init; }
    public DateTime TimeStamp { get; init; }
}
