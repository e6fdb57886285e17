/*
 * Runs Entity Framework queries for the players, participations and hand records of a session or
 * scoring group, against a BcsSqLiteDataContext that the caller passes in and owns. Each query
 * returns a List, so it runs in full before the method returns. ExpandParticipations uses no
 * database: it copies the players seated in round one to the tables their pairs reach in later
 * rounds, using the movement rows. The class also holds named loggers shared by every instance,
 * and a private holder for cached section, movement and seating lookups.
 */
using System.Data;
using BM3Infrastructure.Enums;
using BellaLin.Bridge;
using BellaLin.Quavovio.EfSqLiteDataProvider.Context;
using BellaLin.Quavovio.EfSqLiteDataProvider.Entities;
using BellaLin.Quavovio.DataConnectorClasses;
using BellaLin.Quavovio3.Infrastructure;
using BellaLin.Quavovio3.Infrastructure.Interfaces;
using BellaLin.Framework.Net5.Interfaces;
using BellaLin.Framework.Net5.Logging;
using Microsoft.EntityFrameworkCore;
namespace BellaLin.Quavovio.EfSqLiteDataProvider;

public partial class EntityFrameworkSqLiteBwsDataProvider : IBwsReader, IBwsWriter, ITableManagement, IManageLocalEvents, IEventManagement
{
    protected List<Player> GetPlayersForSession(BcsSqLiteDataContext context, string sessionGuid, IEnumerable<string>? playerNumbers = null) {
        // An empty list of player numbers returns an empty list without a query; an absent list
        // returns every player of the session.
        if (playerNumbers != null && !playerNumbers.Any()) {
            return [];
        }
        // Both branches turn the query into a List at once, so the caller gets loaded rows and not
        // a deferred query on the context.
        List<Player> result = (playerNumbers != null)
            ? [.. context.Players.Where(p => p.SessionGuid == sessionGuid && playerNumbers.Contains(p.PlayerNumber))]
            : [.. context.Players.Where(p => p.SessionGuid == sessionGuid)];
        return result;
    }

    /// <summary>
    /// The filter is an expression tree rather than a delegate, so Entity Framework can translate
    /// it into the SQL query instead of filtering in memory. A null filter returns every
    /// participation in the context.
    /// </summary>
    protected List<Participation> GetParticipations(BcsSqLiteDataContext context, System.Linq.Expressions.Expression<Func<Participation, bool>>? filter = null) {

        var query = context.Participations.Select(participation => participation);
        if (filter == null) {
            return [.. query];
        }
        return [.. query.Where(filter)];
    }

    /// <summary>
    /// Each movement after round one is handled for its North-South and East-West pair. The pair is
    /// traced back to its round-one movement in the same section, and the players found in that
    /// pair's seats there are copied to the later table. For example, with BothPairs, a round-2
    /// movement at table 3 has North-South pair 5, and pair 5 sat East-West at table 2 in round
    /// one. The East and West players of table 2 then become North and South at table 3. Pair
    /// numbers of 0 or less are skipped.
    /// </summary>
    protected static List<Participation> ExpandParticipations(WinnersType winners, IEnumerable<Movement> movements, IEnumerable<Participation> firstRoundParticipations) {
        // Validate that only first round participations are provided
        if (firstRoundParticipations.Any(p => p.RoundNumber > 1)) {
            throw new ArgumentException("Only first round participaations are allowed.");
        }

        var firstRoundMovements = movements.Where(m => m.RoundNumber == 1).ToList();
        var laterMovements = movements.Where(m => m.RoundNumber > 1).ToList();
        var result = new List<Participation>();
        foreach (var laterMovement in laterMovements) {
            int nsPair = laterMovement.PairNorthSouth;
            int ewPair = laterMovement.PairEastWest;

            // For North-South pair
            if (nsPair > 0) {
                Movement? firstRoundMovement = null;
                // With BothPairs the pair may have started on either side, so both columns are
                // searched; with NorthSouthWins only the North-South column is. Any other
                // WinnersType leaves the movement null, and this pair adds no participation.
                // SingleOrDefault throws if two round-one movements in the section match.
                if (winners == WinnersType.BothPairs) {
                    firstRoundMovement = firstRoundMovements.SingleOrDefault(frm =>
                        frm.SectionId == laterMovement.SectionId &&
                        (frm.PairNorthSouth == nsPair || frm.PairEastWest == nsPair));
                }
                else if (winners == WinnersType.NorthSouthWins) {
                    firstRoundMovement = firstRoundMovements.SingleOrDefault(frm =>
                        frm.SectionId == laterMovement.SectionId &&
                        frm.PairNorthSouth == nsPair);
                }

                if (firstRoundMovement != null) {
                    Participation? firstRoundParticipation = null;
                    var positions = new List<B3I_Direction>();
                    if (winners == WinnersType.BothPairs) {
                        // The side the pair sat on in round one decides which two seats hold its
                        // players.
                        if (nsPair == firstRoundMovement.PairNorthSouth) {
                            positions.Add(B3I_Direction.North);
                            positions.Add(B3I_Direction.South);
                        }
                        else {
                            positions.Add(B3I_Direction.East);
                            positions.Add(B3I_Direction.West);
                        }
                    }
                    else if (winners == WinnersType.NorthSouthWins) {
                        positions.Add(B3I_Direction.North);
                        positions.Add(B3I_Direction.South);
                    }
                    // The index counts the seats tried, not the players found. If the first seat
                    // has no participation, a player in the second seat still becomes South, and
                    // no North is produced.
                    int index = 0;
                    foreach (var position in positions) {
                        index++;
                        // Throws InvalidOperationException if two round-one participations share
                        // section, table and position. A null result just skips the seat.
                        firstRoundParticipation = firstRoundParticipations.SingleOrDefault(p =>
                            p.SectionId == firstRoundMovement.SectionId &&
                            p.TableNumber == firstRoundMovement.TableNumber &&
                            p.Position == position);
                        if (firstRoundParticipation != null) {
                            var newParticipation = new Participation(
                                laterMovement.SectionId,
                                laterMovement.TableNumber,
                                laterMovement.RoundNumber,
                                index == 1 ? B3I_Direction.North : B3I_Direction.South,
                                firstRoundParticipation.SessionGuid,
                                firstRoundParticipation.PlayerNumber,
                                B3I_Source.Movement,
                                B3I_Moment.Prepared);
                            result.Add(newParticipation);
                        }
                    }
                }
            }

            // For East-West pair
            if (ewPair > 0) {
                Movement? firstRoundMovement = null;
                if (winners == WinnersType.BothPairs) {
                    firstRoundMovement = firstRoundMovements.SingleOrDefault(m =>
                        m.SectionId == laterMovement.SectionId &&
                        (m.PairNorthSouth == ewPair || m.PairEastWest == ewPair));
                }
                else if (winners == WinnersType.NorthSouthWins) {
                    // Under NorthSouthWins an East-West pair is matched only against the round-one
                    // East-West column.
                    firstRoundMovement = firstRoundMovements.SingleOrDefault(m =>
                        m.SectionId == laterMovement.SectionId &&
                        m.PairEastWest == ewPair);
                }

                if (firstRoundMovement != null) {
                    Participation? firstRoundParticipation = null;
                    var positions = new List<B3I_Direction>();
                    if (winners == WinnersType.BothPairs) {
                        // A pair that sat North-South in round one takes its North and South
                        // players to the East and West seats of the later table.
                        if (ewPair == firstRoundMovement.PairEastWest) {
                            positions.Add(B3I_Direction.East);
                            positions.Add(B3I_Direction.West);
                        }
                        else {
                            positions.Add(B3I_Direction.North);
                            positions.Add(B3I_Direction.South);
                        }
                    }
                    else if (winners == WinnersType.NorthSouthWins) {
                        positions.Add(B3I_Direction.East);
                        positions.Add(B3I_Direction.West);
                    }
                    int index = 0;
                    foreach (var position in positions) {
                        index++;
                        firstRoundParticipation = firstRoundParticipations.SingleOrDefault(p =>
                            p.SectionId == firstRoundMovement.SectionId &&
                            p.TableNumber == firstRoundMovement.TableNumber &&
                            p.Position == position);
                        if (firstRoundParticipation != null) {
                            var newParticipation = new Participation(
                                laterMovement.SectionId,
                                laterMovement.TableNumber,
                                laterMovement.RoundNumber,
                                index == 1 ? B3I_Direction.East : B3I_Direction.West,
                                firstRoundParticipation.SessionGuid,
                                firstRoundParticipation.PlayerNumber,
                                B3I_Source.Movement,
                                B3I_Moment.Prepared);
                            result.Add(newParticipation);
                        }
                    }
                }
            }
        }
        // Output follows the order of the later movements, with North-South entries before
        // East-West within each. An empty set of round-one participations gives an empty list.
        return result;
    }

    /// <summary>
    /// Limits the query to the event in the instance field _currentEventGuid. Unlike
    /// GetPlayersForSession, a null or empty list of board numbers applies no board filter and
    /// returns every board of the scoring group.
    /// </summary>
    protected List<Handrecord> GetHandrecords(BcsSqLiteDataContext context, int scoringGroupNumber, IEnumerable<int>? boardNumbers = null) {
        var query = context.Handrecords
            .Where(h => h.ScoringGroupEventGuid == _currentEventGuid && h.ScoringGroupNumber == scoringGroupNumber);
        if (boardNumbers != null && boardNumbers.Any()) {
            query = query.Where(h => boardNumbers.Contains(h.BoardNumber));
        }
        return [.. query];
    }

    /// <summary>
    /// Static loggers are fetched by name once and shared by all instances of the provider.
    /// </summary>
    private static readonly ILoggingService DebugLogger = LoggingProvider.GetLogger("DebugLogger");
    private static readonly ILoggingService ErrorLogger = LoggingProvider.GetLogger("ErrorLogger");
    private static readonly ILoggingService PerformanceLogger = LoggingProvider.GetLogger("PerformanceLogger");
    private static readonly ILoggingService NameLogger = LoggingProvider.GetLogger("NameLogger");
    /// <summary>
    /// Bundles DebugLogger and ErrorLogger into one CompositeLogger.
    /// </summary>
    private static readonly CompositeLogger CompositeErrorLogger = new CompositeLogger([DebugLogger, ErrorLogger]);

    /// <summary>
    /// SectionProperties stays null until it is assigned. The two dictionaries start empty, and
    /// because they are readonly, entries can be added or removed but the dictionaries themselves
    /// cannot be swapped out.
    /// </summary>
    private sealed class SetPlayerQueryCache {
        public List<(int SectionId, string SectionLetters, string SessionGuid, int ScoringGroupNumber, WinnersType WinnersType)>? SectionProperties;
        public readonly Dictionary<(int, int, int), Movement> MovementPerTableRound = [];
        public readonly Dictionary<(int, int, B3I_ScoringSide), List<Round>> SeatingsPerPair = [];
    }

}
