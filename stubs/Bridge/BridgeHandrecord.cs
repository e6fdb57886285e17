// Stands in for outside code: the maker's bridge library (BellaLin.Bridge.Net5).
namespace BellaLin.Bridge.Net5.Domain;

/// <summary>The cards one player holds in one suit: one flag per rank, bit 0 the Two up to bit 12 the Ace; None = void.</summary>
[Flags]
public enum SuitHolding
{
    None = 0,
}

/// <summary>A deal with its board number and optional double-dummy tricks; equal by value.</summary>
public record class BridgeHandrecord
{
    public int? BoardNumber { get; set; }

    public SuitHolding NorthSpades { get; set; }
    public SuitHolding NorthHearts { get; set; }
    public SuitHolding NorthDiamonds { get; set; }
    public SuitHolding NorthClubs { get; set; }
    public SuitHolding EastSpades { get; set; }
    public SuitHolding EastHearts { get; set; }
    public SuitHolding EastDiamonds { get; set; }
    public SuitHolding EastClubs { get; set; }
    public SuitHolding SouthSpades { get; set; }
    public SuitHolding SouthHearts { get; set; }
    public SuitHolding SouthDiamonds { get; set; }
    public SuitHolding SouthClubs { get; set; }
    public SuitHolding WestSpades { get; set; }
    public SuitHolding WestHearts { get; set; }
    public SuitHolding WestDiamonds { get; set; }
    public SuitHolding WestClubs { get; set; }

    public int? OptimalTricksNorthSpades { get; set; }
    public int? OptimalTricksNorthHearts { get; set; }
    public int? OptimalTricksNorthDiamonds { get; set; }
    public int? OptimalTricksNorthClubs { get; set; }
    public int? OptimalTricksNorthNoTrump { get; set; }
    public int? OptimalTricksEastSpades { get; set; }
    public int? OptimalTricksEastHearts { get; set; }
    public int? OptimalTricksEastDiamonds { get; set; }
    public int? OptimalTricksEastClubs { get; set; }
    public int? OptimalTricksEastNoTrump { get; set; }
    public int? OptimalTricksSouthSpades { get; set; }
    public int? OptimalTricksSouthHearts { get; set; }
    public int? OptimalTricksSouthDiamonds { get; set; }
    public int? OptimalTricksSouthClubs { get; set; }
    public int? OptimalTricksSouthNoTrump { get; set; }
    public int? OptimalTricksWestSpades { get; set; }
    public int? OptimalTricksWestHearts { get; set; }
    public int? OptimalTricksWestDiamonds { get; set; }
    public int? OptimalTricksWestClubs { get; set; }
    public int? OptimalTricksWestNoTrump { get; set; }
}
