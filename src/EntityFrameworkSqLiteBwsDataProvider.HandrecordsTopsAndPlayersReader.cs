/*
 * Reads hand records, highest tops, round seatings, participants and players for the current event
 * from the SQLite store and converts the entities into models through BM3EntityToModelConverter.
 * Each method opens its own BcsSqLiteDataContext and turns section letters or a scoring group into
 * section ids with helpers of this partial class, scoped by _currentEventGuid. Most methods put
 * their work between _performanceLogger Start and Stop; on an exception they log it and return an
 * empty list, zero or null instead of throwing, so callers cannot tell a failure from an empty
 * result.
 */
using BellaLin.Quavovio.EfSqLiteDataProvider.Context;
using BellaLin.Quavovio3.DapperGeneralSupport;
using BM3Infrastructure.Enums;
using BellaLin.Quavovio3.Infrastructure.Interfaces;
using BellaLin.Quavovio3.Infrastructure.Models;
using BellaLin.Framework.Net5;
using BellaLin.Framework.Net5.DatabaseWork.EfCore9;
using BellaLin.Framework.Net5.Extensions;
using BellaLin.Framework.Net5.Logging;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BellaLin.Quavovio.EfSqLiteDataProvider
{
    public partial class EntityFrameworkSqLiteBwsDataProvider : IBwsReader, IBwsWriter, ITableManagement, IManageLocalEvents, IEventManagement
    {
        /// <summary>
        /// Same as GetHandrecords with includeHandEvaluations forced to true; the call goes through
        /// the interface cast because the members are explicit interface implementations.
        /// </summary>
        List<HandRecordModel> IBwsReader.GetHandEvaluations(string sectionLetters, IEnumerable<int> boardNumbers)
        {
            return ((IBwsReader)this).GetHandrecords(sectionLetters, boardNumbers, true);
        }

        List<HandRecordModel> IBwsReader.GetHandrecords(string sectionLetters, IEnumerable<int> boardNumbers, bool includeHandEvaluations)
        {
            try
            {
                // Start is paired with Stop in the finally block, so the timing is recorded on
                // early returns and on exceptions too.
                _performanceLogger.Start();
                using BcsSqLiteDataContext dbContext = new BcsSqLiteDataContext();
                // The scoring group number is read from the tuple, not sectionId. An unknown letter
                // gives a default tuple whose scoring group number is 0, which returns an empty list.
                int sectionId = GetSectionPropertiessForScoringGroups(dbContext, _currentEventGuid).SingleOrDefault(map => map.sectionLetters == sectionLetters).scoringGroupNumber;
                // Zero is the "not found" marker. It comes from the default tuple when no section
                // carries these letters.
                if (sectionId == 0)
                {
                    CompositeErrorLogger.Warn("No scoringgroup was found for section '" + sectionLetters + "'");
                    return new();
                }

                // boardNumbers is passed on unchanged, and every hand record is converted with
                // B3I_Source.BWS as its source.
                return GetHandrecords(dbContext, sectionId, boardNumbers).Select(hr => BM3EntityToModelConverter.ConvertHandrecord(hr, B3I_Source.BWS, includeHandEvaluations)).ToList();
            }
            catch (Exception ex)
            {
                CompositeErrorLogger.Error(ex);
                // The exception is swallowed here, so a broken query looks to the caller exactly
                // like a section without hand records.
                return new();
            }
            finally
            {
                _performanceLogger.Stop("GetHandrecords", null, nameof(EntityFrameworkSqLiteBwsDataProvider));
            }
        }

        List<HandRecordModel> IBwsReader.GetHandrecordsForSection(string sectionLetters, bool includeHandEvaluations, bool updatedOnly)
        {
            // Forwards with an empty board list and the caller's includeHandEvaluations flag.
            return ((IBwsReader)this).GetHandrecords(sectionLetters, new List<int>(), includeHandEvaluations);
        }

        List<BridgeTableModel> IBwsReader.GetHandrecordUpdateRequests()
        {
            return [];
        }

        /// <summary>
        /// Looks up a single section by its letters; unknown letters give 0 and the top is reported
        /// as 0 without querying.
        /// </summary>
        int IBwsReader.GetHightestTop(string sectionLetters)
        {
            try
            {
                _performanceLogger.Start();
                using BcsSqLiteDataContext dbContext = new BcsSqLiteDataContext();
                var sectionId = GetSectionIdForLetter(dbContext, sectionLetters);
                if (sectionId == 0)
                {
                    return 0;
                }

                // The single section id is wrapped in a one-element list so the same calculation
                // serves both overloads.
                return CalculateHighestTop(dbContext, [ sectionId ]);
            }
            catch (Exception ex)
            {
                CompositeErrorLogger.Error(ex);
                return 0;
            }
            finally
            {
                _performanceLogger.Stop("GetHightestTop", null, nameof(EntityFrameworkSqLiteBwsDataProvider));
            }
        }

        /// <summary>
        /// Scoring-group variant: every section of the group in the current event takes part, so
        /// the top is computed over all of them together.
        /// </summary>
        int IBwsReader.GetHightestTop(int scoringGroupNumber)
        {
            try
            {
                _performanceLogger.Start();
                using BcsSqLiteDataContext dbContext = new BcsSqLiteDataContext();
                List<(int sectionId, string letter, int seats, WinnersType winnersType)> sectionMaps = GetSectionPropertiessForScoringGroups(dbContext, _currentEventGuid, scoringGroupNumber);

                // A group with no sections in the current event gives a top of 0.
                if (!sectionMaps.Any())
                {
                    return 0;
                }

                List<int> sectionIds = sectionMaps.Select(map=> map.sectionId).ToList();
                return CalculateHighestTop(dbContext, sectionIds);
            }
            catch (Exception ex)
            {
                CompositeErrorLogger.Error(ex);
                return 0;
            }
            finally
            {
                _performanceLogger.Stop("GetHightestTop", null, nameof(EntityFrameworkSqLiteBwsDataProvider));
            }
        }

        RoundModel IBwsReader.GetMovementForRound(string sectionLetters, int tableNumber, int roundNumber)
        {
            try
            {
                _performanceLogger.Start();
                using BcsSqLiteDataContext dbContext = new BcsSqLiteDataContext();
                // DefaultIfEmpty gives section id 0 for unknown letters. If two sections share the
                // letters, the first one wins; the SingleOrDefault in GetHandrecords would instead
                // throw, and that exception is caught there.
                int sectionId = GetSectionPropertiessForScoringGroups(dbContext, _currentEventGuid).Where(map=>map.sectionLetters == sectionLetters).Select(map=>map.sectionId).DefaultIfEmpty().FirstOrDefault();
                // SingleOrDefault returns null when no round matches and throws when more than one
                // matches; the throw is caught below and also yields null.
                Entities.Round round = dbContext.GetFullRounds(sectionId, tableNumber, roundNumber).SingleOrDefault()!;
                if (round == null)
                {
                    return null;
                }

                return BM3EntityToModelConverter.ConvertRoundWithMovement(round, sectionLetters);
            }
            catch (Exception ex)
            {
                CompositeErrorLogger.Error(ex);
                return null;
            }
            finally
            {
                _performanceLogger.Stop("GetMovementForRound", null, nameof(EntityFrameworkSqLiteBwsDataProvider));
            }
        }

        ParticipantListModel IBwsReader.GetPairsWithPlayers()
        {
            try
            {
                _performanceLogger.Start();
                using BcsSqLiteDataContext dbContext = new BcsSqLiteDataContext();
                List<(int sectionId, string letter, int seats, WinnersType winnersType)> sectionProperties = GetSectionPropertiessForScoringGroups(dbContext, _currentEventGuid);
                List<int> sectionKeys = sectionProperties.Select(id => id.sectionId).ToList();

                // Only rounds 1 and 2 are loaded, ordered by round number, together with their
                // participations and players, so round-1 records come first in the list.
                List<Entities.Movement> movements = dbContext.Movements.Where(movement => sectionKeys.Contains(movement.SectionId) && movement.RoundNumber <= 2).Include(mov => mov.Participations).ThenInclude(p => p.Player).OrderBy(movement => movement.RoundNumber).ToList();
                List<ParticipantModel> participantModels = new List<ParticipantModel>();
                foreach (var movement in movements)
                {
                    // The query above only keeps movements whose section is in sectionKeys, so a
                    // matching section tuple is found here.
                    var section = sectionProperties.FirstOrDefault(id=>id.sectionId == movement.SectionId);
                    List<ParticipantModel> convertedParticipants = BM3EntityToModelConverter.ConvertParticipants(movement, section.letter, section.winnersType);
                    participantModels.AddRange(convertedParticipants);
                }

                // Keeps one participant per section, number and scoring side. GroupBy keeps the
                // input order, so if pair 3 NS appears in rounds 1 and 2, the round-1 record
                // survives.
                participantModels = participantModels.GroupBy(participant => new {participant.SectionLetterId, participant.ParticipantNumber, participant.ScoringSide }).Select(grp =>grp.First()).ToList();
                // Runs on the deduplicated list, using the section mapping read through this same
                // interface.
                BM3EntityToModelConverter.FillCombiParticipantsFromSources(participantModels, ((IBwsReader)this).GetSectionMapping());

                return new ParticipantListModel(participantModels);
            }
            catch (Exception ex)
            {
                CompositeErrorLogger.Error(ex);
                return new();
            }
            finally
            {
                _performanceLogger.Stop(nameof(EntityFrameworkSqLiteBwsDataProvider));
            }
        }

        /// <summary>
        /// Unlike the other readers there is no try/catch or timing here, so database and lookup
        /// exceptions reach the caller.
        /// </summary>
        PlayerListModel IBwsReader.GetPlayersByNumbers(IEnumerable<string> playerNumbers)
        {
            using BcsSqLiteDataContext dbContext = new BcsSqLiteDataContext();
            List<Entities.Player> playerDbModels = GetPlayersForEvent(dbContext, _currentEventGuid, playerNumbers);
            List<string> myKnownPlayerNumbers = playerDbModels.Select(p => p.PlayerNumber).ToList();

            // Numbers missing from the event are fetched through GetExternalPlayer after ToInteger
            // conversion. The known-number list is not updated, so an unknown number given twice
            // is looked up and added twice.
            foreach (string myNumber in playerNumbers)
            {
                if (!myKnownPlayerNumbers.Contains(myNumber))
                {
                    PlayerModel? mod = GetExternalPlayer(myNumber.ToInteger());
                    if (mod != null)
                    {
                        // External players are wrapped in Player entities, so every result goes
                        // through the same ConvertPlayer step; they come after the event players
                        // in the returned list.
                        playerDbModels.Add(new Entities.Player(mod)!);
                    }
                }
            }

            return new PlayerListModel(playerDbModels.Select(entity => BM3EntityToModelConverter.ConvertPlayer(entity)).ToList());
        }

        /// <summary>
        /// Builds one map per section letter, keyed by pair number and seat. Sections come from the
        /// given session, not from _currentEventGuid.
        /// </summary>
        Dictionary<string, Dictionary<(int playerNumber, B3I_Direction direction), PlayerModel>> IBwsReader.GetPlayersPerSection(string sessionGuid)
        {
            try
            {
                _performanceLogger.Start();
                using BcsSqLiteDataContext dbContext = new BcsSqLiteDataContext();
                List<(int sectionId, string letter, WinnersType winnersType)> sectionIds = GetSectionIdsForSession(dbContext, sessionGuid);
                Dictionary<string, Dictionary<(int, B3I_Direction), PlayerModel>> results = new();

                foreach (var sectionId in sectionIds)
                {
                    List<Entities.Movement> movements = GetFullMovements(dbContext, sectionId.sectionId, 1, includePlayers: true);
                    Dictionary<(int playerNumber, B3I_Direction direction), PlayerModel> players = new();

                    // Dictionary.Add throws on duplicate letters; the catch then discards
                    // everything and returns an empty dictionary.
                    results.Add(sectionId.letter, players);

                    foreach (Entities.Movement movement in movements)
                    {
                        // North and South are keyed by PairNorthSouth, East and West by
                        // PairEastWest. A movement with NS pair 5 and EW pair 12 gives the keys
                        // (5, NORTH), (5, SOUTH), (12, EAST) and (12, WEST).
                        foreach (B3I_Direction dir in new[] { B3I_Direction.NORTH, B3I_Direction.SOUTH, B3I_Direction.EAST, B3I_Direction.WEST })
                        {
                            Entities.Player? player = movement.GetParticipation(dir)?.Player;
                            PlayerModel? player_model = null;
                            // Seats without a participation or player are skipped, so a pair can
                            // have fewer than two entries.
                            if(player != null)
                            {
                                player_model = BM3EntityToModelConverter.ConvertPlayer(player);

                                switch(dir)
                                {
                                    case B3I_Direction.NORTH:
                                    case B3I_Direction.SOUTH:
                                        // A repeated pair and seat across movements makes Add
                                        // throw, which also empties the whole result.
                                        players.Add((movement.PairNorthSouth, dir), player_model);
                                        break;

                                    case B3I_Direction.EAST:
                                    case B3I_Direction.WEST:
                                        players.Add((movement.PairEastWest, dir), player_model);
                                        break;
                                }
                            }
                        }
                    }
                }

                return results;
            }
            catch (Exception ex)
            {
                CompositeErrorLogger.Error(ex);
                return new();
            }
            finally
            {
                _performanceLogger.Stop("GetPlayersPerSection", null, nameof(EntityFrameworkSqLiteBwsDataProvider));
            }
        }

        List<RoundModel> IBwsReader.GetSeatingsForTable(string sectionLetters, int tableNumber, int? startingWithRound, bool useCache)
        {
            try
            {
                _performanceLogger.Start();
                using BcsSqLiteDataContext dbContext = new BcsSqLiteDataContext();
                int sectionId = GetSectionIdForLetter(dbContext, sectionLetters);
                // startingWithRound is forwarded to GetFullRounds, and each round is converted
                // together with its movement under the requested letters.
                return dbContext.GetFullRounds(sectionId, tableNumber, startingWithRound: startingWithRound).Select(entity => BM3EntityToModelConverter.ConvertRoundWithMovement(entity, sectionLetters)).ToList();
            }
            catch (Exception ex)
            {
                CompositeErrorLogger.Error(ex);
                return new();
            }
            finally
            {
                _performanceLogger.Stop("GetSeatingsForTable", null, nameof(EntityFrameworkSqLiteBwsDataProvider));
            }
        }
    }
}
