/*
 * Reads and deletes session, table, quavovio, TD call, movement and round data for the current
 * event in a SQLite database through Entity Framework Core. Most helpers work on a context the
 * caller passes in and return materialized lists or save changes on it; SetPropertyOnQuavovio
 * instead creates and disposes its own context. List queries always filter by section id and add
 * optional filters for table number, direction or round number before calling ToList. The seating
 * lookups first find the pair's Movement rows, then fetch the Round with the same section, table
 * and round number.
 */
namespace BellaLin.Quavovio.EfSqLiteDataProvider;

using Framework.Net5.Logging;

using Microsoft.EntityFrameworkCore;

using EFCore.BulkExtensions;

using Entities;

using Context;

public partial class EntityFrameworkSqLiteBwsDataProvider : Quavovio3.Infrastructure.Interfaces.IBwsReader, Quavovio3.Infrastructure.Interfaces.IBwsWriter, Quavovio3.Infrastructure.Interfaces.ITableManagement, Quavovio3.Infrastructure.Interfaces.IManageLocalEvents, Quavovio3.Infrastructure.Interfaces.IEventManagement
{
    /// <summary>
    /// Sections are loaded with a filtered Include, so when includeCombiSections is false the combi
    /// sections are left out of each session's Sections collection. Scoring groups are loaded in a
    /// separate query and are not linked to the sessions.
    /// </summary>
    protected (List<Session>, List<ScoringGroup>) GetSessionsWithSections(
        BcsSqLiteDataContext context, bool includeCombiSections = true)
    {
        var sessions = context.Sessions.Where(session => session.EventGuid == _currentEventGuid)
            .Include(session
                => session.Sections.Where(section => includeCombiSections || !section.IsCombiSection))
            .ToList();

        var scoringGroups = context.ScoringGroups.Where(sg => sg.EventGuid == _currentEventGuid).ToList();

        return (sessions, scoringGroups);
    }

    protected bool DeleteSessions(BcsSqLiteDataContext context, IEnumerable<int> sessionIds)
    {
        // Builds stub entities that hold only the Id, so RemoveRange marks them Deleted without
        // first loading the sessions from the database.
        var sessions = sessionIds.Select(sessionId => new Session { Id = sessionId });
        context.Sessions.RemoveRange(sessions);

        if (context.SaveChanges() > 0)
        {
            // after removing Sessions we must also remove all unused Player records
            // So all players that do not participate in any tables.
            var unusedPlayers = context.Players.Where(player
                => !player.Participations.Any());

            // BulkDelete runs directly against the database, so these player rows are removed
            // without a further SaveChanges call.
            context.BulkDelete(unusedPlayers);
            return true;
        }

        return false;
    }
    #region Tables and Quavovios

    protected bool DoesTableExist(BcsSqLiteDataContext context, int sectionId, int tableNumber)
    {
        // FirstOrDefault yields 0 when no row matches, and the > 0 test turns that into false. A
        // stored table number of 0 would therefore also count as absent.
        var returnValue = context.BridgeTables
                              .Where(t => t.SectionId == sectionId && t.TableNumber == tableNumber)
                              .Select(t => t.TableNumber)
                              .FirstOrDefault()
                          > 0;
        return returnValue;
    }

    protected List<Quavovio> GetQuavovios(BcsSqLiteDataContext context, int sectionId,
        int? tableNumber = default, BM3Infrastructure.Enums.B3I_Direction? direction = default)
    {
        // The query is built lazily, and each optional filter adds another AND condition. A null
        // tableNumber or direction means all tables or all directions.
        var query = context.Quavovios.Where(bm => bm.SectionId == sectionId);

        if (tableNumber.HasValue)
        {
            query = query.Where(bm => bm.TableNumber == tableNumber.Value);
        }

        if (direction.HasValue)
        {
            query = query.Where(bm => bm.Direction == direction.Value);
        }

        return query.ToList();
    }

    protected async Task<BM3Infrastructure.Enums.ResultCode> SetPropertyOnQuavovio(string sectionLetters,
        int tableNumber,
        Action<Entities.Quavovio> updateAction)
    {
        try
        {
            // Makes the method awaitable, but all the database work below still runs
            // synchronously.
            await Task.CompletedTask;

            using var context = new BcsSqLiteDataContext();
            var sectionId = GetSectionIdForLetter(context, sectionLetters);
            // A section id of 0 from GetSectionIdForLetter is taken to mean that the letters
            // matched no section.
            if (sectionId == 0)
            {
                return BM3Infrastructure.Enums.ResultCode.RC_NotFound;
            }

            var quavovios = GetQuavovios(context, sectionId, tableNumber);
            foreach (var quavovio in quavovios)
            {
                // The loaded entities are tracked by this context, so changes made by updateAction
                // are written by SaveChanges. If no quavovio matches, the result is still RC_Ok.
                updateAction(quavovio);
            }

            context.SaveChanges();

            return BM3Infrastructure.Enums.ResultCode.RC_Ok;
        }
        catch (Exception x)
        {
            // Any exception, including one from updateAction or SaveChanges, is logged and
            // reported as RC_Failure rather than rethrown.
            CompositeErrorLogger.Error(x);
            return BM3Infrastructure.Enums.ResultCode.RC_Failure;
        }
    }
    #endregion

    #region TD Calls

    protected List<TDCall> GetTDCalls(BcsSqLiteDataContext context, int sectionId,
        int? tableNumber = default, BM3Infrastructure.Enums.B3I_Direction? direction = default)
    {
        var query = context.TdCalls.Where(bm => bm.SectionId == sectionId);

        if (tableNumber.HasValue)
        {
            query = query.Where(bm => bm.TableNumber == tableNumber.Value);
        }

        if (direction.HasValue)
        {
            query = query.Where(bm => bm.Direction == direction.Value);
        }

        return query.ToList();
    }
    #endregion

    #region Rounds - TabledOut and Movements

    protected List<Movement> GetFullMovements(BcsSqLiteDataContext context, int sectionId,
        int? roundNumber = default, bool includePlayers = true)
    {
        // Participations are always loaded. includePlayers only decides whether each
        // participation's Player is loaded too.
        var movements = includePlayers
            ? context.Movements
                .Include(mov => mov.Participations)
                .ThenInclude(p => p.Player)
                .Where(mov => mov.SectionId == sectionId)
            : context.Movements
                .Include(mov => mov.Participations)
                .Where(mov => mov.SectionId == sectionId);
        if (roundNumber.HasValue)
        {
            // The round filter is added after the includes, so it narrows only which movements are
            // returned.
            movements = movements.Where(round => round.RoundNumber == roundNumber.Value);
        }

        return movements.ToList();
    }

    protected List<Movement> GetMovements(BcsSqLiteDataContext context, int sectionId, int? roundNumber = default)
    {
        var movements = context.Movements.Where(mov => mov.SectionId == sectionId);

        if (roundNumber.HasValue)
        {
            movements = movements.Where(mov => mov.RoundNumber == roundNumber.Value);
        }

        return movements.ToList();
    }

    protected List<Round> GetSeatingsForPair(BcsSqLiteDataContext context, int sectionId, int pairNumber,
        BM3Infrastructure.Enums.B3I_ScoringSide scoringSide)
    {
        var moveQuery = context.Movements.Where(movement => movement.SectionId == sectionId);

        // NorthSouth matches only PairNorthSouth and EastWest matches only PairEastWest. Any other
        // side matches the pair in either column.
        if (scoringSide == BM3Infrastructure.Enums.B3I_ScoringSide.SS_NorthSouth)
        {
            moveQuery = moveQuery.Where(movement => movement.PairNorthSouth == pairNumber);
        }
        else if (scoringSide == BM3Infrastructure.Enums.B3I_ScoringSide.SS_EastWest)
        {
            moveQuery = moveQuery.Where(movement => movement.PairEastWest == pairNumber);
        }
        else
        {
            moveQuery = moveQuery.Where(movement =>
                movement.PairNorthSouth == pairNumber || movement.PairEastWest == pairNumber);
        }

        var movements = moveQuery.ToList();

        var rounds = new List<Round>();
        foreach (var movement in movements)
        {
            // Runs one Round query per movement. First throws if no Round exists for that
            // movement's section, table and round.
            var round = context.Rounds
                .Where(rnd => rnd.SectionId == movement.SectionId && rnd.TableNumber == movement.TableNumber &&
                              rnd.RoundNumber == movement.RoundNumber).First();

            rounds.Add(round);
        }

        return rounds;
    }

    /// <summary>
    ///     Gets the round entity for a pair in a given round
    /// </summary>
    protected Round? GetSeatingForPairInRound(BcsSqLiteDataContext context, int sectionId, int roundNumber,
        int pairNumber, BM3Infrastructure.Enums.B3I_ScoringSide scoringSide)
    {
        var moveQuery = context.Movements
            .Where(mov => mov.SectionId == sectionId
                          && mov.RoundNumber == roundNumber);

        if (scoringSide == BM3Infrastructure.Enums.B3I_ScoringSide.SS_NorthSouth)
        {
            moveQuery = moveQuery.Where(mov => mov.PairNorthSouth == pairNumber);
        }
        else if (scoringSide == BM3Infrastructure.Enums.B3I_ScoringSide.SS_EastWest)
        {
            moveQuery = moveQuery.Where(mov => mov.PairEastWest == pairNumber);
        }
        else
        {
            moveQuery = moveQuery.Where(mov =>
                mov.PairNorthSouth == pairNumber || mov.PairEastWest == pairNumber);
        }

        // SingleOrDefault returns null when no movement matches and throws when more than one
        // matches. This can happen when the side matches either column and the pair number appears
        // in more than one movement of the round.
        var movement = moveQuery
            .SingleOrDefault();

        if (movement == null)
        {
            return null;
        }

        // First throws if the movement exists but has no matching Round row.
        var round = context.Rounds.Where(rnd => rnd.SectionId == movement.SectionId
                                                && rnd.TableNumber == movement.TableNumber
                                                && rnd.RoundNumber == movement.RoundNumber)
            .First();

        return round;
    }

    protected int DeleteRounds(BcsSqLiteDataContext context, int sectionId, int tableNumber, int startingFromRound = 1)
    {
        // With the default startingFromRound of 1, every round of the table is removed. With 3,
        // rounds 1 and 2 are kept and rounds 3 and above are deleted.
        var rounds = context.Rounds.Where(round => round.SectionId == sectionId
                                                   && round.TableNumber == tableNumber
                                                   && round.RoundNumber >= startingFromRound);

        context.Rounds.RemoveRange(rounds);

        // Returns the total that SaveChanges reports, which includes any other pending changes
        // already tracked on this context.
        return context.SaveChanges();
    }
    #endregion
}
