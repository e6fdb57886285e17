/*
 * Records which player number sits in a position at a given section, table and round. A DTO, a
 * model or raw values can supply it. Both converting constructors pass everything to the full
 * constructor and mark the source as ScoringProgram.
 */
using BellaLin.Quavovio.DataConnectorClasses.SharedDTO;
using BellaLin.Quavovio3.Infrastructure.Models;

namespace BellaLin.Quavovio.EfSqLiteDataProvider.Entities;

public class Participation : EntityBase {
    public Participation() { }

    public Participation(ParticipationDTO dto, int sectionId)
        : this(sectionId, dto.TableNumber, dto.RoundNumber, dto.Direction, dto.SessionGuid, dto.PlayerNumber, B3I_Source.ScoringProgram) {
    }

    /// <summary>
    /// A RoundId of zero is mapped to round 1, so RoundId 0 gives RoundNumber 1, while RoundId 3
    /// stays 3.
    /// </summary>
    public Participation(ParticipationModel model, string sessionGuid, int sectionId)
        : this(sectionId, model.TableNumberId, model.RoundId == 0 ? 1 : model.RoundId, model.Position, sessionGuid, model.PlayerNumberId, B3I_Source.ScoringProgram) {
    }

    public Participation(int sectionId, int tableNumber, int roundNumber, B3I_Direction position, string sessionGuid, string playerNumber, B3I_Source source, B3I_Moment moment = B3I_Moment.Original) {
        SectionId = sectionId;
        TableNumber = tableNumber;
        RoundNumber = roundNumber;
        Moment = moment;
        Position = position;
        // Empty strings become null for SessionGuid and PlayerNumber, so an empty value and a
        // missing value are stored the same way.
        SessionGuid = sessionGuid == "" ? null : sessionGuid;
        PlayerNumber = playerNumber == "" ? null : playerNumber;
        Source = source;
    }

    public int SectionId { get; set; }
    public int TableNumber { get; set; }
    public int RoundNumber { get; set; }
    public B3I_Moment Moment { get; set; }
    public B3I_Direction Position { get; set; }
    public string SessionGuid { get; set; }
    public string PlayerNumber { get; set; }
    public B3I_Source Source { get; set; }
    public Player Player { get; set; }

    /// <summary>
    /// Formats as section-table-round-position followed by the player number in parentheses. For
    /// section 2, table 5, round 3 and player 12, it starts "2-5-3-" and ends "(12)".
    /// </summary>
    public override string ToString() => $"{SectionId}-{TableNumber}-{RoundNumber}-{Position} ({PlayerNumber})";
}
