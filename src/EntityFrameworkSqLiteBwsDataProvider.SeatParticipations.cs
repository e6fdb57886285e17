/*
 * Turns a queued set-player event into the seat participations a player should hold, across
 * several rounds where the section's data allows it. BuildParticipationsForSeat first resolves the
 * current movement at the corrected table and round, then follows one of two paths. Sections with
 * explicit participations get one participation, which BuildExplicitParticipationsFromRound widens
 * to later rounds for round-scope corrections. Other sections locate the pair's round 1 seating
 * and expand from it through ExpandParticipations. DetermineFirstRoundPosition maps the original
 * seat onto the pair's side of a movement for both paths, and movement and pair-seating queries
 * are kept in the caller's SetPlayerQueryCache so calls sharing that cache reuse them.
 */
using BM3Infrastructure.Enums;
using BellaLin.Quavovio.EfSqLiteDataProvider.Context;
using BellaLin.Quavovio.EfSqLiteDataProvider.Entities;
using BellaLin.Quavovio3.DapperGeneralSupport;
using BellaLin.Quavovio3.Infrastructure.Extensions;
using BellaLin.Quavovio3.Infrastructure.Interfaces;
using BellaLin.Quavovio3.Infrastructure.Models;
using BellaLin.Quavovio3.Infrastructure.Models.EventQueue;
using BellaLin.Framework.Net5.Extensions;
using BellaLin.Framework.Net5.Logging;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BellaLin.Quavovio.EfSqLiteDataProvider
{
    public partial class EntityFrameworkSqLiteBwsDataProvider : BellaLin.Quavovio3.Infrastructure.Interfaces.IBwsReader,
        BellaLin.Quavovio3.Infrastructure.Interfaces.IBwsWriter,
        BellaLin.Quavovio3.Infrastructure.Interfaces.ITableManagement,
        BellaLin.Quavovio3.Infrastructure.Interfaces.IManageLocalEvents,
        BellaLin.Quavovio3.Infrastructure.Interfaces.IEventManagement
    {
        /// <summary>
        /// Returns Succeeded with the built list, Failed with the still-empty list when the seat,
        /// pair or round 1 seating can't be resolved, and Error with a new empty list when anything
        /// throws.
        /// </summary>
        private (CommunicationResult, List<Participation>) BuildParticipationsForSeat(
            BcsSqLiteDataContext context,
            SetPlayerQueryCache cache,
            int sectionId,
            WinnersType winners,
            SetPlayerDataBaseEventQueueItem eventQueueItem)
        {
            int tableNumber = eventQueueItem.TableNumber;
            int rndNr = eventQueueItem.RoundNumber;
            B3I_Direction position = eventQueueItem.Position;
            B3I_Moment momentEnum = eventQueueItem.Moment;
            string sessionGuid = eventQueueItem.SessionGuid;
            string playerNumber = eventQueueItem.PlayerNumber;

            List<Participation> participations = new List<Participation>();

            try
            {
                // Round numbers below 1 are clamped to 1, so a round 0 event is looked up, and in
                // the explicit branch stored, as round 1.
                var tableRoundKey = (sectionId, tableNumber, Math.Max(1, rndNr));
                if (!cache.MovementPerTableRound.TryGetValue(tableRoundKey, out Movement? movementAtSeat))
                {
                    // More than one full round for this key makes SingleOrDefault throw, which the
                    // catch below reports as Error.
                    movementAtSeat = context.GetFullRounds(sectionId, tableNumber, Math.Max(1, rndNr))
                                            .Select(rnd => rnd.GetMovement(B3I_Moment.Current))
                                            .SingleOrDefault();
                    // A null movement is cached as well, so a later event for the same table and
                    // round hits the cache and fails without querying again.
                    cache.MovementPerTableRound[tableRoundKey] = movementAtSeat;
                }
                if (movementAtSeat == null)
                    return (CommunicationResult.Failed, participations);

                var section = context.Sections
                    .Where(s => s.Id == sectionId)
                    .Select(s => new { s.HasExplicitParticipations })
                    .FirstOrDefault();

                // A missing section row leaves section null, and that case falls through to the
                // pair-based path below.
                if (section?.HasExplicitParticipations == true)
                {
                    participations = new List<Participation>
                    { new Participation
                    { SessionGuid = sessionGuid, SectionId = sectionId, TableNumber = tableNumber,
                      RoundNumber = Math.Max(1, rndNr), Moment = momentEnum, Position = position, PlayerNumber = playerNumber }
                    };

                    // For a round-scope correction, create explicit participations
                    // for the later rounds as well.
                    if (eventQueueItem.Scope == PlayerCorrectionScope.Round)
                    {
                        participations = BuildExplicitParticipationsFromRound(
                            context, cache, sectionId, winners, eventQueueItem,
                            movementAtSeat, participations);
                    }

                    return (CommunicationResult.Succeeded, participations);
                }

                // The pair is taken from the side of the current movement that matches the seat; a
                // position with no North-South or East-West side, or pair number 0, yields Failed.
                int pairNr = position.ToScoringSide() switch
                {
                    B3I_ScoringSide.NorthSouth => movementAtSeat.PairNorthSouth,
                    B3I_ScoringSide.EastWest => movementAtSeat.PairEastWest,
                    _ => 0
                };
                if (pairNr == 0)
                    return (CommunicationResult.Failed, participations);

                B3I_ScoringSide seatingSide = position.ToScoringSide();
                // For MPs winners the seatings are queried and cached with NoScoring instead of
                // the seat's side; because the side is part of the cache key, the two kinds of
                // lookup never share an entry.
                B3I_ScoringSide candidatesSide = winners == WinnersType.MPs ? B3I_ScoringSide.NoScoring : seatingSide;

                var pairKey = (sectionId, pairNr, candidatesSide);
                if (!cache.SeatingsPerPair.TryGetValue(pairKey, out List<Round>? seatingsForPair))
                {
                    seatingsForPair = GetSeatingsForPair(context, sectionId, pairNr, candidatesSide);
                    cache.SeatingsPerPair[pairKey] = seatingsForPair;
                }

                // A pair without a round 1 seating, or one with no current movement, fails. More
                // than one round 1 seating throws and ends up as Error.
                Round? round1 = seatingsForPair.SingleOrDefault(s => s.RoundNumber == 1);
                if (round1 == null)
                    return (CommunicationResult.Failed, participations);

                Movement? movement1 = round1.GetMovement(B3I_Moment.Current);
                if (movement1 == null)
                    return (CommunicationResult.Failed, participations);
                // Candidates are the current movements of all the pair's seatings, filtered
                // through ThatAreNotNothing before expansion.
                var candidates = seatingsForPair.Select(s => s.GetMovement(B3I_Moment.Current))
                                                .ThatAreNotNothing();

                // Example: a correction at South where the pair sits East-West in round 1 gives
                // West; None means the pair is not in round 1's movement.
                B3I_Direction position1 = DetermineFirstRoundPosition(movement1, pairNr, position);
                if (position1 == B3I_Direction.None)
                    return (CommunicationResult.Failed, participations);

                // The seed uses the round 1 table and round number, not the corrected table and
                // round, so a correction entered at a later round is rebased on the pair's round 1
                // seating.
                var firstRoundParticipation = new Participation
                { SessionGuid = sessionGuid, SectionId = sectionId, TableNumber = movement1.TableNumber,
                  RoundNumber = 1, Moment = momentEnum, Position = position1, PlayerNumber = playerNumber };

                // The round 1 participation goes to ExpandParticipations as its seed, is appended
                // to the result afterwards, and the whole list is ordered by round number.
                participations = ExpandParticipations(winners, candidates,
                                                       [firstRoundParticipation])
                    .Append(firstRoundParticipation)
                    .OrderBy(p => p.RoundNumber)
                    .ToList();

                return (CommunicationResult.Succeeded, participations);
            }
            catch (Exception ex)
            {
                // Any exception, including those from SingleOrDefault, is logged and returned as
                // Error with a fresh empty list rather than a partial one.
                CompositeErrorLogger.Error(ex);
                return (CommunicationResult.Error, new List<Participation>());
            }
        }

        /// <summary>
        /// Widens one explicit participation to the rounds from the corrected round onward,
        /// returning thisRoundOnly whenever no wider set can be built.
        /// </summary>
        private List<Participation> BuildExplicitParticipationsFromRound(
            BcsSqLiteDataContext context,
            SetPlayerQueryCache cache,
            int sectionId,
            WinnersType winners,
            SetPlayerDataBaseEventQueueItem eventQueueItem,
            Movement movementAtSeat,
            List<Participation> thisRoundOnly)
        {
            // Same clamp as the caller, so the starting round here matches the round stored in
            // thisRoundOnly.
            int fromRound = Math.Max(1, eventQueueItem.RoundNumber);
            B3I_Direction position = eventQueueItem.Position;
            string playerNumber = eventQueueItem.PlayerNumber;

            // The participation currently stored for this table, round and position.
            var seatedHere = context.Participations.FirstOrDefault(p =>
                p.SectionId == sectionId &&
                p.TableNumber == eventQueueItem.TableNumber &&
                p.RoundNumber == fromRound &&
                p.Position == position);

            // Another player holds this seat: the corrected player takes over
            // that player's participations from this round on.
            if (!(seatedHere?.PlayerNumber).IsNullOrWhiteSpace() && seatedHere!.PlayerNumber != playerNumber)
            {
                // Example: if player 12 holds this seat in round 3 and the event sets player 7,
                // every participation of player 12 in this section from round 3 on is copied to
                // player 7 with the same tables and positions.
                var existingForPlayer = context.Participations
                    .Where(p => p.SectionId == sectionId
                             && p.RoundNumber >= fromRound
                             && p.PlayerNumber == seatedHere.PlayerNumber)
                    .ToList();

                if (existingForPlayer.Count > 0)
                {
                    // Session guid and moment come from the event, not from the stored rows.
                    return existingForPlayer.Select(p => new Participation
                    {
                        SessionGuid = eventQueueItem.SessionGuid,
                        SectionId = sectionId,
                        TableNumber = p.TableNumber,
                        RoundNumber = p.RoundNumber,
                        Moment = eventQueueItem.Moment,
                        Position = p.Position,
                        PlayerNumber = playerNumber
                    }).ToList();
                }

                // The seat's holder has no rows from this round on, so only the corrected round is
                // set.
                return thisRoundOnly;
            }

            // Determine the pair at this seat and the side on which its seatings are looked up.
            B3I_ScoringSide seatingSide = position.ToScoringSide();
            // Reached when the seat holds no player or already holds this player; the later rounds
            // then follow the pair at the seat, and a pair number of 0 or below stops at this
            // round.
            int pairNr = seatingSide switch
            {
                B3I_ScoringSide.NorthSouth => movementAtSeat.PairNorthSouth,
                B3I_ScoringSide.EastWest => movementAtSeat.PairEastWest,
                _ => 0
            };
            if (pairNr <= 0)
                return thisRoundOnly;

            // Same side choice as in BuildParticipationsForSeat, so both methods read and fill the
            // same cache entries.
            B3I_ScoringSide candidatesSide = winners == WinnersType.MPs
                ? B3I_ScoringSide.NoScoring
                : seatingSide;

            var pairKey = (sectionId, pairNr, candidatesSide);
            if (!cache.SeatingsPerPair.TryGetValue(pairKey, out List<Round>? seatingsForPair))
            {
                seatingsForPair = GetSeatingsForPair(context, sectionId, pairNr, candidatesSide);
                cache.SeatingsPerPair[pairKey] = seatingsForPair;
            }

            // For each round from this one on, look up the table at which this pair is
            // seated and the position the player has there.
            var resultList = new List<Participation>();
            // Only seatings at or after the corrected round are visited; a seating with no current
            // movement, or one where the pair is not found, is skipped rather than failing the
            // whole build.
            foreach (var seatingRound in seatingsForPair.Where(s => s.RoundNumber >= fromRound))
            {
                Movement? movementForLaterRound = seatingRound.GetMovement(B3I_Moment.Current);
                if (movementForLaterRound == null) continue;

                B3I_Direction thisPosition = DetermineFirstRoundPosition(movementForLaterRound, pairNr, position);
                if (thisPosition == B3I_Direction.None) continue;

                // Table and round come from each seating's movement, so the player follows the
                // pair from table to table.
                resultList.Add(new Participation
                {
                    SessionGuid = eventQueueItem.SessionGuid,
                    SectionId = sectionId,
                    TableNumber = movementForLaterRound.TableNumber,
                    RoundNumber = movementForLaterRound.RoundNumber,
                    Moment = eventQueueItem.Moment,
                    Position = thisPosition,
                    PlayerNumber = playerNumber
                });
            }

            // Fall back to thisRoundOnly if the seating computation produced nothing.
            if (resultList.Count <= 0)
                return thisRoundOnly;

            return resultList;
        }

        /// <summary>
        /// Finds the side the pair sits on in the movement and returns the seat on that side,
        /// keeping the North/East or South/West half of the original position; returns None when
        /// neither side holds the pair.
        /// </summary>
        private B3I_Direction DetermineFirstRoundPosition(Movement movement, int pairNr, B3I_Direction originalPosition)
        {
            bool isEastWest = movement.PairEastWest == pairNr;
            // With two winners both sides can hold the same pair number; the seat's side decides.
            bool isNorthSouth = movement.PairNorthSouth == pairNr && !(isEastWest && originalPosition.ToScoringSide() == B3I_ScoringSide.EastWest);
            // When both sides hold the pair, North-South wins unless the original seat is on the
            // East-West side; for example, pair 5 on both sides with original West gives West,
            // with original North gives North.
            if (!isNorthSouth && !isEastWest) return B3I_Direction.None;

            // North and East map to North or East; South, West and any other direction map to
            // South or West. For example, original East with the pair on North-South gives North.
            return originalPosition switch
            {
                B3I_Direction.North or B3I_Direction.East => isNorthSouth ? B3I_Direction.North
                                                                          : B3I_Direction.East,
                _ => isNorthSouth ? B3I_Direction.South : B3I_Direction.West
            };
        }
    }
}
