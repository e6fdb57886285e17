/*
 * Holds one movement entry for a section, table, round and moment: the pair and team numbers,
 * optional seat numbers, an optional opponent table reference and the participations tied to it.
 */
namespace BellaLin.Quavovio.EfSqLiteDataProvider.Entities;

public class Movement : EntityBase {
    /// <summary>
    /// Participations starts as an empty list, so GetParticipation works on a new instance without
    /// a null check.
    /// </summary>
    public Movement()
        => Participations = [];

    public Movement(int sectionId, int tableNumber, int roundNumber, B3I_Moment moment = B3I_Moment.Original)
        : this() {
        SectionId = sectionId;
        TableNumber = tableNumber;
        RoundNumber = roundNumber;
        Moment = moment;
    }

    public int SectionId { get; set; }
    public int TableNumber { get; set; }
    public int RoundNumber { get; set; }
    /// <summary>
    /// Defaults to Original, and Round.GetMovement selects by this value, expecting at most one
    /// movement per moment.
    /// </summary>
    public B3I_Moment Moment { get; set; }
    public int PairNorthSouth { get; set; }
    public int PairEastWest { get; set; }
    public int? North { get; set; }
    public int? South { get; set; }
    public int? East { get; set; }
    public int? West { get; set; }
    public int TeamNS { get; set; }
    public int TeamEW { get; set; }
    public int? TeamOpponentSectionId { get; set; }
    public int? TeamOpponentTableNumber { get; set; }
    public int? TeamOpponentRoundNumber { get; set; }

    public List<Participation> Participations { get; set; }
    public Round TeamMatesMovement { get; set; }

    /// <summary>
    /// Returns the first participation with that position, or null when none matches.
    /// </summary>
    public Participation GetParticipation(B3I_Direction position)
        => Participations.FirstOrDefault(p => p.Position == position);
}
