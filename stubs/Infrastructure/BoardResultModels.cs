// Stands in for outside code: the host's board result models (BellaLin.Quavovio3.Infrastructure.Models).
using BellaLin.Quavovio3.Infrastructure.Extensions;
using BellaLin.Quavovio3.Infrastructure.Models.EventQueue;
using BM3Infrastructure.Enums;

namespace BellaLin.Quavovio3.Infrastructure.Models;

/// <summary>The result of one board for one scoring side.</summary>
public class BoardResultModel : Model
{
    /// <summary>Pair number of the other side, when known from the input.</summary>
    private int _otherPair;

    public BoardResultModel(long timestamp, int deviceId, string sectionLetters, int tableNumber, int roundNumber, int boardNumber,
        B3I_ScoringSide scoringSide, B3I_Source source, bool isDeleted)
    {
        TickId = timestamp;
        TimeStamp = new DateTime(timestamp);
        SectionLetterId = sectionLetters;
        TableNumberId = tableNumber;
        RoundId = roundNumber;
        BoardId = boardNumber;
        ScoringSide = scoringSide;
        Source = source;
        IsDeleted = isDeleted;
    }

    /// <summary>A complete result as entered at a table.</summary>
    public BoardResultModel(SaveBoardResultEventQueueItem item)
        : this(item.TimeStamp.Ticks, 0, item.SectionLetters, item.TableNumber, item.RoundNumber, item.BoardNumber, item.ScoringSide,
            B3I_Source.BWS, false)
    {
        PairPlayer = item.ScoringSide == B3I_ScoringSide.NorthSouth ? item.PairNorthSouth : item.PairEastWest;
        _otherPair = item.ScoringSide == B3I_ScoringSide.NorthSouth ? item.PairEastWest : item.PairNorthSouth;
        PairSwitch = item.PairSwitch;
        DeclarerDirection = item.DeclarerDirection;
        Denomination = item.Denomination;
        Level = item.Level;
        Stake = item.Stake;
        Tricks = item.Tricks;
        LeadCardSuit = item.LeadCardSuit;
        LeadCardRank = item.LeadCardRank;
        Complete = 1;
    }

    public string SectionLetterId { get; }
    public int TableNumberId { get; }
    public int RoundId { get; }
    public int BoardId { get; }
    public B3I_Source Source { get; }
    public long TickId { get; }
    public SuspicionLevel SuspicionLevel { get; private set; }
    /// <summary>The result of the other side of the same board.</summary>
    public BoardResultModel Opponent { get; internal set; }
    /// <summary>The result at the team mates' table, for comparison.</summary>
    public BoardResultModel ComparableResult { get; private set; }

    public DateTime TimeStamp { get; set; }
    public int PairPlayer { get; set; }
    public bool PairSwitch { get; set; }
    public B3I_Direction DeclarerDirection { get; set; }
    public B3I_Denomination Denomination { get; set; }
    public B3I_ContractLevel Level { get; set; }
    public B3I_Stake Stake { get; set; }
    public int Tricks { get; set; }
    public B3I_ScoringSide ScoringSide { get; set; }
    public B3I_Suit LeadCardSuit { get; set; }
    public B3I_CardRank LeadCardRank { get; set; }
    public sbyte Complete { get; set; }

    public void SetToSuspicionAllayed() => SuspicionLevel = SuspicionLevel.SuspicionAllayed;

    public void CoupleWithComparableResult(BoardResultModel other) => ComparableResult = other;

    /// <summary>
    /// This result as seen from the other side of the same board: opposite scoring side, not deleted, pair data from
    /// <paramref name="opponent"/> when given. The contract is copied when <paramref name="includeContract"/>, the suspicion
    /// level when <paramref name="includeSuspicionLevel"/>.
    /// </summary>
    public BoardResultModel GetInvertedClone(BoardResultModel opponent, bool includeContract, bool includeSuspicionLevel)
    {
        var clone = new BoardResultModel(TickId, 0, SectionLetterId, TableNumberId, RoundId, BoardId, ScoringSide.Opposite(), Source, false)
        {
            TimeStamp = TimeStamp,
            Complete = Complete,
            PairPlayer = opponent?.PairPlayer ?? _otherPair,
            PairSwitch = opponent?.PairSwitch ?? PairSwitch,
            _otherPair = PairPlayer,
            Opponent = this,
        };
        if (includeContract)
        {
            clone.DeclarerDirection = DeclarerDirection;
            clone.Denomination = Denomination;
            clone.Level = Level;
            clone.Stake = Stake;
            clone.Tricks = Tricks;
            clone.LeadCardSuit = LeadCardSuit;
            clone.LeadCardRank = LeadCardRank;
        }
        if (includeSuspicionLevel)
        {
            clone.SuspicionLevel = SuspicionLevel;
        }
        return clone;
    }

    public override string ToString() => $"{SectionLetterId}-{TableNumberId}-{RoundId} board {BoardId} {ScoringSide} (pair {PairPlayer})";
}

public static class BoardResultListModel
{
    /// <summary>Makes the two results each other's opponent.</summary>
    public static void CoupleOpponents(BoardResultModel northSouth, BoardResultModel eastWest)
    {
        northSouth.Opponent = eastWest;
        eastWest.Opponent = northSouth;
    }
}

/// <summary>The North-South and East-West result of one board.</summary>
public class TwinnedBoardResult
{
    public TwinnedBoardResult(BoardResultModel northSouthResult, BoardResultModel eastWestResult)
    {
        NorthSouthResult = northSouthResult;
        EastWestResult = eastWestResult;
        BoardNumber = northSouthResult.BoardId;
    }

    public BoardResultModel NorthSouthResult { get; }
    public BoardResultModel EastWestResult { get; }
    public int BoardNumber { get; }

    /// <summary>Pairs the results per section, table, round and board; boards without one North-South and one East-West result are left out.</summary>
    public static List<TwinnedBoardResult> CreateFromLinkedPairs(List<BoardResultModel> results)
    {
        var twins = new List<TwinnedBoardResult>();
        foreach (var board in results.GroupBy(result => (result.SectionLetterId, result.TableNumberId, result.RoundId, result.BoardId)))
        {
            var northSouth = board.Where(result => result.ScoringSide == B3I_ScoringSide.NorthSouth).ToList();
            var eastWest = board.Where(result => result.ScoringSide == B3I_ScoringSide.EastWest).ToList();
            if (northSouth.Count != 1 || eastWest.Count != 1)
            {
                continue;
            }
            BoardResultListModel.CoupleOpponents(northSouth[0], eastWest[0]);
            twins.Add(new TwinnedBoardResult(northSouth[0], eastWest[0]));
        }
        return twins;
    }
}
