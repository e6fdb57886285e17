// Stands in for outside code: the host's direction extensions (BellaLin.Quavovio3.Infrastructure.Extensions).
using BM3Infrastructure.Enums;

namespace BellaLin.Quavovio3.Infrastructure.Extensions;

public static class SeatExtensions
{
    /// <summary>North and South score North-South, East and West score East-West; anything else None.</summary>
    public static B3I_ScoringSide ToScoringSide(this B3I_Direction direction) => direction switch
    {
        B3I_Direction.North or B3I_Direction.South => B3I_ScoringSide.NorthSouth,
        B3I_Direction.East or B3I_Direction.West => B3I_ScoringSide.EastWest,
        _ => B3I_ScoringSide.None,
    };

    /// <summary>The partner's seat: North and South, East and West swap; anything else stays.</summary>
    public static B3I_Direction Opposite(this B3I_Direction direction) => direction switch
    {
        B3I_Direction.North => B3I_Direction.South,
        B3I_Direction.South => B3I_Direction.North,
        B3I_Direction.East => B3I_Direction.West,
        B3I_Direction.West => B3I_Direction.East,
        _ => direction,
    };

    /// <summary>North-South and East-West swap; anything else stays.</summary>
    public static B3I_ScoringSide Opposite(this B3I_ScoringSide side) => side switch
    {
        B3I_ScoringSide.NorthSouth => B3I_ScoringSide.EastWest,
        B3I_ScoringSide.EastWest => B3I_ScoringSide.NorthSouth,
        _ => side,
    };
}
