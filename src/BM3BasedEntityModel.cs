/*
 * Holds an event's sessions, scoring groups, players and TD calls in memory, and flattens the
 * nested session hierarchy with query methods. Sections, tables, rounds, boards and board results
 * are reached by chaining one getter into the next, with quavovios hanging off tables and
 * movements and participations off rounds. Each chained getter calls its parent getter with no
 * filter, then applies its own optional predicate. These results are lazy, so they re-walk the
 * lists whenever enumerated and reflect later changes.
 */
namespace BellaLin.Quavovio.EfSqLiteDataProvider;

public class BM3BasedEntityModel
{
    /// <summary>
    /// Starting every list empty means a new model's queries yield empty results.
    /// </summary>
    public BM3BasedEntityModel()
    {
        Sessions = [];
        ScoringGroups = [];
        Players = [];
        TDCalls = [];
    }

    public List<Entities.Session> Sessions { get; set; }

    public List<Entities.ScoringGroup> ScoringGroups { get; set; }

    public List<Entities.Player> Players { get; set; }

    public List<Entities.TDCall> TDCalls { get; set; }

    /// <summary>
    /// Returns a copied list, not a lazy query, so later changes to the groups do not alter it.
    /// Passing no group number collects hand records from every scoring group whose EventGuid
    /// equals eventId. Passing 2 keeps only that event's groups numbered 2.
    /// </summary>
    public List<Entities.Handrecord> GetHandrecords(string eventId, int? scoringGroupNumber = null)
    {
        return scoringGroupNumber.HasValue
            ? ScoringGroups
                .Where(scoringGroup => scoringGroup.EventGuid == eventId && scoringGroup.ScoringGroupNumber == scoringGroupNumber.Value)
                .SelectMany(
                    scoringGroup => scoringGroup.Handrecords,
                    (scoringGroup, handrecord) => handrecord)
                .ToList()
            : ScoringGroups
                .Where(scoringGroup => scoringGroup.EventGuid == eventId)
                .SelectMany(
                    scoringGroup => scoringGroup.Handrecords,
                    (scoringGroup, handrecord) => handrecord)
                .ToList();
    }

    /// <summary>
    /// A null filter returns every section of every session unchanged.
    /// </summary>
    public IEnumerable<Entities.Section> GetSections(Func<Entities.Section, bool>? filter = null)
    {
        var sections = Sessions.SelectMany(
            ev => ev.Sections,
            (ev, section) => section);
        return filter == null ? sections : sections.Where(section => filter(section));
    }

    /// <summary>
    /// Calls GetSections with no filter, so tables from all sections are included before this
    /// filter runs.
    /// </summary>
    public IEnumerable<Entities.BridgeTable> GetTables(Func<Entities.BridgeTable, bool>? filter = null)
    {
        var tables = GetSections().SelectMany(
            section => section.Tables,
            (section, table) => table);
        return filter == null ? tables : tables.Where(tbl => filter(tbl));
    }

    public IEnumerable<Entities.Round> GetRounds(Func<Entities.Round, bool>? filter = null)
    {
        var rounds = GetTables().SelectMany(
            table => table.Rounds,
            (table, rnd) => rnd);
        return filter == null ? rounds : rounds.Where(round => filter(round));
    }

    public IEnumerable<Entities.Board> GetBoards(Func<Entities.Board, bool>? filter = null)
    {
        var boards = GetRounds().SelectMany(
            round => round.Boards,
            (round, board) => board);
        return filter == null ? boards : boards.Where(board => filter(board));
    }

    public IEnumerable<Entities.BoardResult> GetBoardResults(Func<Entities.BoardResult, bool>? filter = null)
    {
        var boardResults = GetBoards().SelectMany(
            board => board.BoardResults,
            (board, result) => result);
        return filter == null ? boardResults : boardResults.Where(result => filter(result));
    }

    /// <summary>
    /// Quavovios are collected per table, beside rounds rather than beneath them.
    /// </summary>
    public IEnumerable<Entities.Quavovio> GetQuavovios(Func<Entities.Quavovio, bool>? filter = null)
    {
        var quavovios = GetTables().SelectMany(
            table => table.Quavovios,
            (table, bm) => bm);
        return filter == null ? quavovios : quavovios.Where(quavovio => filter(quavovio));
    }

    public IEnumerable<Entities.Movement> GetMovements(Func<Entities.Movement, bool>? filter = null)
    {
        var movements = GetRounds().SelectMany(
            round => round.Movements,
            (round, mov) => mov);
        return filter == null ? movements : movements.Where(movement => filter(movement));
    }

    /// <summary>
    /// Participations are reached through movements, so the walk covers every round of every table
    /// first.
    /// </summary>
    public IEnumerable<Entities.Participation> GetParticipations(Func<Entities.Participation, bool>? filter = null)
    {
        var participations = GetMovements().SelectMany(
            mov => mov.Participations,
            (mov, part) => part);
        return filter == null ? participations : participations.Where(participation => filter(participation));
    }
}
