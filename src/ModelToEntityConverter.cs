/*
 * Turns a ModelBasedEventData graph into a BM3BasedEntityModel of entity objects. Convert first
 * converts the model's players and indexes them by session guid and player number. It then walks
 * each session down through sections, tables, quavovios and their settings, rounds, movements,
 * participations and boards, adding each new entity to its parent's collection. Participations
 * that carry a player number are linked to the indexed player, or to a new player built from the
 * participation when none matches. After each session, its combi sections are linked by letters;
 * scoring groups and their hand records come last. The static per-type converters copy fields one
 * to one and mostly turn null strings into empty ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BM3Infrastructure.Enums;
using BellaLin.Quavovio.EfSqLiteDataProvider.Entities;
using BellaLin.Quavovio3.Infrastructure.Models;
using BellaLin.Framework.Net5.Extensions;

namespace BellaLin.Quavovio.EfSqLiteDataProvider;

/// <summary>
/// Holds no fields: all working state, such as the player index, lives in locals of one Convert
/// call, so a single instance can be reused across calls.
/// </summary>
public class ModelToEntityConverter
{
    public BM3BasedEntityModel Convert(ModelBasedEventData modelData)
    {
        var entityModel = new BM3BasedEntityModel();
        // The key is (SessionGuid, PlayerNumber). If two model players share a key, the later one
        // replaces the earlier in this index, but both are still added to entityModel.Players.
        var playerLookup = new Dictionary<(string, string), Player>();

        foreach (var playerModel in modelData.Players)
        {
            var player = ConvertPlayer(playerModel);
            entityModel.Players.Add(player);
            playerLookup[(player.SessionGuid, player.PlayerNumber)] = player;
        }

        foreach (var sessionModel in modelData.Sessions)
        {
            var sessionEntity = ConvertSession(sessionModel);
            entityModel.Sessions.Add(sessionEntity);

            foreach (var sectionModel in sessionModel.Sections)
            {
                // Sections get the session's resolved event key, so when the session model's
                // EventGuid is empty they carry the SessionGuid instead.
                var sectionEntity = ConvertSection(sectionModel, sessionEntity.EventGuid);
                sessionEntity.Sections.Add(sectionEntity);

                foreach (var tableModel in sectionModel.Tables)
                {
                    var tableEntity = ConvertBridgeTable(tableModel);
                    sectionEntity.Tables.Add(tableEntity);

                    foreach (var quavovioModel in tableModel.Quavovios)
                    {
                        var quavovioEntity = ConvertQuavovio(quavovioModel);
                        tableEntity.Quavovios.Add(quavovioEntity);
                        // Settings are read from the model rather than the entity, and each one
                        // repeats the quavovio's table number and direction.
                        foreach (var setting in ConvertQuavovioSettings(quavovioModel))
                        {
                            quavovioEntity.Settings.Add(setting);
                        }
                    }

                    foreach (var roundModel in tableModel.Rounds)
                    {
                        var roundEntity = ConvertRound(roundModel);
                        tableEntity.Rounds.Add(roundEntity);

                        foreach (var movementModel in roundModel.Movements)
                        {
                            var movementEntity = ConvertMovement(movementModel);
                            roundEntity.Movements.Add(movementEntity);

                            foreach (var participationModel in movementModel.Participations)
                            {
                                // The participation is stamped with this session's guid, which is
                                // also the first half of the player lookup key below.
                                var participationEntity = ConvertParticipation(participationModel, sessionEntity.SessionGuid);
                                // A participation with a null or empty player number gets no
                                // Player link but is still added to the movement.
                                if (!participationEntity.PlayerNumber.IsNullOrEmpty())
                                {
                                    var lookupKey = (sessionEntity.SessionGuid, participationEntity.PlayerNumber);
                                    // An unmatched number yields a new player built from the
                                    // participation's own name, country and source fields. It is
                                    // registered in both the index and the entity list, so later
                                    // participations with the same session and number reuse that
                                    // object.
                                    if (!playerLookup.TryGetValue(lookupKey, out var player))
                                    {
                                        player = new Player(sessionEntity.SessionGuid, participationEntity.PlayerNumber)
                                        {
                                            FirstName = participationModel.PlayerFirstName ?? string.Empty,
                                            LastName = participationModel.PlayerLastName ?? string.Empty,
                                            CountryCode = participationModel.PlayerCountryCode ?? string.Empty,
                                            Source = participationModel.Source
                                        };
                                        playerLookup[lookupKey] = player;
                                        entityModel.Players.Add(player);
                                    }
                                    participationEntity.Player = player;
                                }
                                movementEntity.Participations.Add(participationEntity);
                            }
                        }

                        // Each board id from the round model becomes one Board that copies the
                        // round entity's table and round numbers.
                        var boardIds = roundModel.GetBoardIds();
                        foreach (var boardNumber in boardIds)
                        {
                            var boardEntity = new Board
                            {
                                TableNumber = roundEntity.TableNumber,
                                RoundNumber = roundEntity.RoundNumber,
                                BoardNumber = boardNumber
                            };
                            roundEntity.Boards.Add(boardEntity);

                            // Every twinned entry whose BoardNumber matches adds two results,
                            // north-south then east-west. For example, two matching entries give
                            // the board four results; no match leaves it with none.
                            foreach (var twinned in roundModel.BoardModel.BoardResults.Where(t => t.BoardNumber == boardNumber))
                            {
                                boardEntity.BoardResults.Add(ConvertBoardResult(twinned.NorthSouthResult));
                                boardEntity.BoardResults.Add(ConvertBoardResult(twinned.EastWestResult));
                            }
                        }
                    }
                }
            }

            // This runs only after every section of the session has been added, because the
            // coupling looks sections up by letters among sessionEntity.Sections.
            CoupleCombiSections(sessionEntity, sessionModel);
        }

        foreach (var scoringGroupModel in modelData.ScoringGroups)
        {
            // Scoring groups are converted after all sessions, and each one takes its event key
            // from the first session in modelData.
            var scoringGroupEntity = ConvertScoringGroup(scoringGroupModel, modelData);
            entityModel.ScoringGroups.Add(scoringGroupEntity);
            foreach (var handRecordModel in scoringGroupModel.HandRecords)
            {
                scoringGroupEntity.Handrecords.Add(ConvertHandrecord(handRecordModel, scoringGroupEntity.EventGuid));
            }
        }

        return entityModel;
    }

    private static void CoupleCombiSections(Session sessionEntity, SessionModel sessionModel)
    {
        // Section letters must be unique within a session: ToDictionary throws on a duplicate key
        // and on a null key.
        var sectionByLetters = sessionEntity.Sections.ToDictionary(s => s.Letters);
        // Only non-combi sections that name a combi section are coupled; combi sections themselves
        // are never given a partner here.
        foreach (var sectionModel in sessionModel.Sections.Where(s => !s.IsCombiSection && !s.UsesCombiSection.IsNullOrEmpty()))
        {
            // If either the section's own letters or the named combi letters match no section
            // entity, the pair is skipped without error.
            if (!sectionByLetters.TryGetValue(sectionModel.SectionLetterId, out var sectionEntity)) continue;
            if (!sectionByLetters.TryGetValue(sectionModel.UsesCombiSection, out var combiEntity)) continue;

            // North sets the north-south combi link and East sets the east-west one. Any other
            // direction leaves both links unset.
            switch (sectionModel.CombinedSectionDirection)
            {
                case B3I_Direction.North:
                    sectionEntity.NorthSouthPairsCombiSection = combiEntity;
                    break;
                case B3I_Direction.East:
                    sectionEntity.EastWestPairsCombiSection = combiEntity;
                    break;
            }
        }
    }

    public static Session ConvertSession(SessionModel sessionModel)
    {
        // An empty or null EventGuid falls back to the session guid. For example, an empty
        // EventGuid with SessionGuid "S1" gives the event key "S1".
        var eventGuid = sessionModel.EventGuid.IsNullOrEmpty() ? sessionModel.SessionGuid : sessionModel.EventGuid;
        return new Session(sessionModel.SessionGuid, sessionModel.Name, eventGuid)
        {
            SessionDateTime = sessionModel.EventDate,
            ShowInApp = sessionModel.ShowInApp,
            LastOpened = sessionModel.LastOpened
        };
    }

    public static Section ConvertSection(SectionModel sectionModel, string eventGuid)
    {
        return new Section
        {
            EventGuid = eventGuid,
            Letters = sectionModel.SectionLetterId,
            ScoringGroupNumber = sectionModel.ScoringGroupId,
            GameType = sectionModel.GameType,
            Winners = sectionModel.Winners,
            IsCombiSection = sectionModel.IsCombiSection,
            HasExplicitParticipations = sectionModel.HasExplicitParticipations,
            MovingGroupId = sectionModel.MovingGroupId,
            SectionName = sectionModel.SectionName,
        };
    }

    public static BridgeTable ConvertBridgeTable(BridgeTableModel tableModel)
    {
        return new BridgeTable
        {
            TableNumber = tableModel.TableNumberId,
            KeepQuavoviosAlive = tableModel.KeepQuavoviosAlive
        };
    }

    /// <summary>
    /// Only the MAC address is defaulted to an empty string; the other fields are copied as they
    /// are.
    /// </summary>
    public static Entities.Quavovio ConvertQuavovio(QuavovioModel quavovioModel)
    {
        return new Entities.Quavovio
        {
            TableNumber = quavovioModel.TableNumberId,
            Direction = quavovioModel.Direction,
            MacAddress = quavovioModel.Mac ?? string.Empty,
            BatteryLevel = quavovioModel.BatteryLevel,
            ConnectionState = quavovioModel.ConnectedState,
            LockedState = quavovioModel.LockedState,
            ConnectionMode = quavovioModel.Mode
        };
    }

    /// <summary>
    /// This is a lazy iterator, so nothing runs until the result is enumerated. A null Settings
    /// container or a null inner collection yields no settings.
    /// </summary>
    public static IEnumerable<QuavovioSetting> ConvertQuavovioSettings(QuavovioModel quavovioModel)
    {
        if (quavovioModel.Settings?.Settings == null) yield break;
        foreach (var setting in quavovioModel.Settings.Settings)
        {
            // The type is chosen by key prefix alone. For example, "BM3Volume" maps to Bm3, while
            // "Volume" or "bm3Volume" maps to Bm2, because the comparison is case-sensitive.
            var bmType = setting.Key.StartsWith("BM3") ? QuavovioType.Bm3 : QuavovioType.Bm2;
            yield return new QuavovioSetting
            {
                TableNumber = quavovioModel.TableNumberId,
                Direction = quavovioModel.Direction,
                BmType = bmType,
                SettingKey = setting.Key,
                SettingValue = setting.Value ?? string.Empty
            };
        }
    }

    public static Round ConvertRound(RoundModel roundModel)
    {
        return new Round
        {
            TableNumber = roundModel.TableNumberId,
            RoundNumber = roundModel.RoundId,
        };
    }

    public static Movement ConvertMovement(MovementModel movementModel)
    {
        return new Movement
        {
            TableNumber = movementModel.TableNumberId,
            RoundNumber = movementModel.RoundId,
            Moment = movementModel.Moment,
            PairNorthSouth = movementModel.PairNorthSouth,
            PairEastWest = movementModel.PairEastWest,
            North = movementModel.North,
            South = movementModel.South,
            East = movementModel.East,
            West = movementModel.West,
            TeamNS = movementModel.TeamNS,
            TeamEW = movementModel.TeamEW
        };
    }

    public static Participation ConvertParticipation(ParticipationModel model, string sessionGuid)
    {
        // The section id is always passed as 0 here. A round id of 0 becomes 1 while others pass
        // through, so RoundId 0 → 1 and RoundId 3 → 3.
        return new Participation(
            sectionId: 0,
            tableNumber: model.TableNumberId,
            roundNumber: model.RoundId == 0 ? 1 : model.RoundId,
            position: model.Position,
            sessionGuid: sessionGuid,
            playerNumber: model.PlayerNumberId,
            source: model.Source,
            moment: model.Moment
        );
    }

    /// <summary>
    /// TickId is taken as DateTime ticks for both dates. A TickId of 0 makes both DateTime.Now,
    /// read separately, so the two values can differ slightly.
    /// </summary>
    public static BoardResult ConvertBoardResult(BoardResultModel model)
    {
        return new BoardResult
        {
            TableNumber = model.TableNumberId,
            RoundNumber = model.RoundId,
            BoardNumber = model.BoardId,
            ScoringSide = model.ScoringSide,
            PairPlayer = model.PairPlayer,
            PairSwitch = model.PairSwitch,
            DeclarerDirection = model.DeclarerDirection,
            Denomination = model.Denomination,
            Level = model.Level,
            Stake = model.Stake,
            TotalTricks = model.Tricks,
            LeadCardSuit = model.LeadCardSuit,
            LeadCardCard = model.LeadCardRank,
            Source = model.Source,
            Completed = model.Complete,
            IsDeleted = ((Model)model).IsDeleted,
            SuspicionLevel = model.SuspicionLevel,
            CreateDate = model.TickId == 0 ? DateTime.Now : new DateTime(model.TickId),
            ModifyDate = model.TickId == 0 ? DateTime.Now : new DateTime(model.TickId)
        };
    }

    /// <summary>
    /// The section id comes from the caller, not the model. Both dates are stamped with the current
    /// local time at conversion.
    /// </summary>
    public static TDCall ConvertTDCall(TDCallModel model, int sectionId)
    {
        return new TDCall
        {
            Id = model.Id,
            SectionId = sectionId,
            TableNumber = model.TableNumberId,
            Direction = model.Direction,
            RoundNumber = model.RoundId,
            Timestamp = model.Timestamp,
            Status = model.Status,
            CreateDate = DateTime.Now,
            ModifyDate = DateTime.Now,
        };
    }

    public static Player ConvertPlayer(PlayerModel model)
    {
        // A null session guid or player number becomes an empty string, so such players are
        // indexed in Convert under keys like ("", "") or (guid, "").
        return new Player(model.SessionGuid ?? string.Empty, model.PlayerNumberId ?? string.Empty)
        {
            FirstName = model.FirstName ?? string.Empty,
            LastName = model.LastName ?? string.Empty,
            CountryCode = model.CountryCode ?? string.Empty,
            Source = model.Source
        };
    }

    /// <summary>
    /// FirstOrDefault stops the lazy Select after one element, so only the first session is
    /// converted, once for each scoring group.
    /// </summary>
    private static ScoringGroup ConvertScoringGroup(ScoringGroupModel model, ModelBasedEventData data)
    {
        // A scoring group takes the event key of the first session, as ConvertSession resolves it,
        // or an empty string when there are no sessions, so all groups share one event key.
        return new ScoringGroup(
            data.Sessions.Select(session => ConvertSession(session).EventGuid).FirstOrDefault() ?? string.Empty, model.ScoringGroupId, model.ScoringGroupMethod)
        {
            Name = model.Name
        };
    }

    public static Handrecord ConvertHandrecord(HandRecordModel model, string scoringGroupEventGuid)
    {
        // The hand record is keyed by the scoring group's event key, the model's scoring group id
        // and board number. Null suit strings become empty.
        var entity = new Handrecord(scoringGroupEventGuid, model.ScoringGroupId, model.BoardNumberId)
        {
            NorthSpades = model.NorthSpades ?? string.Empty,
            NorthHearts = model.NorthHearts ?? string.Empty,
            NorthDiamonds = model.NorthDiamonds ?? string.Empty,
            NorthClubs = model.NorthClubs ?? string.Empty,
            EastSpades = model.EastSpades ?? string.Empty,
            EastHearts = model.EastHearts ?? string.Empty,
            EastDiamonds = model.EastDiamonds ?? string.Empty,
            EastClubs = model.EastClubs ?? string.Empty,
            SouthSpades = model.SouthSpades ?? string.Empty,
            SouthHearts = model.SouthHearts ?? string.Empty,
            SouthDiamonds = model.SouthDiamonds ?? string.Empty,
            SouthClubs = model.SouthClubs ?? string.Empty,
            WestSpades = model.WestSpades ?? string.Empty,
            WestHearts = model.WestHearts ?? string.Empty,
            WestDiamonds = model.WestDiamonds ?? string.Empty,
            WestClubs = model.WestClubs ?? string.Empty,
            Source = model.Source
        };

        // The dd_ fields are copied only when HasHandEvaluationData is true. Otherwise they keep
        // whatever defaults the Handrecord entity gives them.
        if (model.HasHandEvaluationData)
        {
            entity.dd_NorthSpades = model.dd_NorthSpades;
            entity.dd_NorthHearts = model.dd_NorthHearts;
            entity.dd_NorthDiamonds = model.dd_NorthDiamonds;
            entity.dd_NorthClubs = model.dd_NorthClubs;
            entity.dd_NorthNoTrump = model.dd_NorthNoTrump;
            entity.dd_EastSpades = model.dd_EastSpades;
            entity.dd_EastHearts = model.dd_EastHearts;
            entity.dd_EastDiamonds = model.dd_EastDiamonds;
            entity.dd_EastClubs = model.dd_EastClubs;
            entity.dd_EastNoTrump = model.dd_EastNoTrump;
            entity.dd_SouthSpades = model.dd_SouthSpades;
            entity.dd_SouthHearts = model.dd_SouthHearts;
            entity.dd_SouthDiamonds = model.dd_SouthDiamonds;
            entity.dd_SouthClubs = model.dd_SouthClubs;
            entity.dd_SouthNoTrump = model.dd_SouthNoTrump;
            entity.dd_WestSpades = model.dd_WestSpades;
            entity.dd_WestHearts = model.dd_WestHearts;
            entity.dd_WestDiamonds = model.dd_WestDiamonds;
            entity.dd_WestClubs = model.dd_WestClubs;
            entity.dd_WestNoTrump = model.dd_WestNoTrump;
        }

        return entity;
    }
}
