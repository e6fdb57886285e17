/*
 * Turns a stored entity graph for an event into the in-memory model graph: sessions, scoring
 * groups with hand records, players, sections, tables, quavovios with settings and TD calls, and
 * rounds with movements, participations, players and board results. Convert builds this top-down.
 * Sessions and scoring groups are converted first, because each section needs its group's scoring
 * method and its session's guid. Each section model is placed in both its session and its scoring
 * group. Once the whole graph exists, players from real sections are copied into the seats of
 * combi sections. The static methods can also be used on their own to convert single entities or
 * partial graphs.
 */
using BM3Infrastructure.Enums;
using BellaLin.Quavovio.EfSqLiteDataProvider.Entities;
using BellaLin.Quavovio3.Infrastructure.Models;
using BellaLin.Framework.Net5.Extensions;

namespace BellaLin.Quavovio.EfSqLiteDataProvider;

public class BM3EntityToModelConverter
{
    /// <summary>
    /// Maps a combi section id to its section letters. Each call to Convert replaces it with the
    /// caller's dictionary. It is read with the north-south combi id, falling back to the east-west
    /// id and then to 0.
    /// </summary>
    private Dictionary<int, string> _sectionMapping;

    /// <summary>
    /// Starts with an empty mapping so the field is never null before the first Convert call.
    /// </summary>
    public BM3EntityToModelConverter()
    {
        _sectionMapping = new Dictionary<int, string>();
    }

    /// <summary>
    /// Builds the result in dependency order: sessions, scoring groups, hand records, players, then
    /// a nested pass over sections, tables, quavovios and rounds. Entities are paired with their
    /// models by key, using Single or dictionary lookups, so duplicate or missing keys throw
    /// instead of being skipped. The combi pass runs only at the end, because it reads movements
    /// from every section in a session.
    /// </summary>
    public ModelBasedEventData Convert(BM3BasedEntityModel entityData, Dictionary<int, string> sectionMapping)
    {
        _sectionMapping = sectionMapping;
        var result = new ModelBasedEventData();
        // The entity list is kept so that section, table and quavovio entities can later be paired
        // with the models converted from them.
        var sessionEntities = entityData.Sessions;
        
        // Convert Sessions
        var sessions = entityData.Sessions
            .Select(e => ConvertSession(e))
            .ToList();
        // Keyed by the database Id, not the guid, so that a section's SessionId can be resolved to
        // its session guid. Duplicate Ids make ToDictionary throw.
        var sessionsMapping = sessionEntities.ToDictionary(ev => ev.Id);
        result.Sessions = new SessionListModel(sessions);
        
        // Convert Scoring groups
        var scoringGroups = entityData.ScoringGroups
            .Select(s => ConvertScoringGroups(s))
            .ToList();
        // Holds the same model instances as scoringGroups, so hand records and sections attached
        // later appear through both. ToDictionary throws if two groups share a number.
        var scoringsGroupsDictionary = scoringGroups.ToDictionary(sg => sg.ScoringGroupId);
        
        // convert handrecords
        foreach (var scoringGroupEntity in entityData.ScoringGroups)
        {
            // Pairs the entity with its model by group number. Single throws if no model, or more
            // than one, has that number.
            var modelScoring = scoringGroups.Single(s => s.ScoringGroupId == scoringGroupEntity.ScoringGroupNumber);
            // Hand records converted here are tagged with B3I_Source.SessionInformation, and their
            // double-dummy values are included by default.
            var handRecords = scoringGroupEntity.Handrecords
                .Select(h => ConvertHandrecord(h, B3I_Source.SessionInformation))
                .ToList();
            modelScoring.HandRecords = new HandRecordListModel(handRecords);
        }
        
        result.ScoringGroups = new ScoringGroupListModel(scoringGroups);
        
        // convert players
        var players = entityData.Players
            .Select(p => ConvertPlayer(p))
            .ToList();
        
        result.Players = new PlayerListModel(players);
        
        // Convert sections
        foreach (var sessionEntity in sessionEntities)
        {
            // Session guids must be unique within the event; otherwise Single throws.
            var sessionModel = sessions.Single(e => e.SessionGuid == sessionEntity.SessionGuid);
            
            var sectionEntities = sessionEntity.Sections;
            // For each section, the scoring method comes from the group dictionary and the guid
            // from the Id-keyed session map. A section that points to an unknown group or session
            // makes the indexer throw. The combi letters use the north-south combi id, or else the
            // east-west one, or else 0.
            var sectionModels = sectionEntities.Select(sectionEntity => ConvertSection(
                    sectionEntity,
                    scoringsGroupsDictionary[sectionEntity.ScoringGroupNumber].ScoringGroupMethod,
                    sessionsMapping[sectionEntity.SessionId].SessionGuid,
                    _sectionMapping.SafeGet(sectionEntity.NorthSouthPairsCombiSectionId ?? sectionEntity.EastWestPairsCombiSectionId ??
                                            0)))
                .ToList();
            foreach (var sectionModel in sectionModels)
            {
                // The same section model instance is also added to its scoring group's Sections.
                // Editing it through either the session or the group changes both views.
                scoringGroups.Single(sg => sg.ScoringGroupId == sectionModel.ScoringGroupId).Sections.Add(sectionModel);
            }
            sessionModel.Sections = new SectionListModel(sectionModels);
            
            // convert tables
            foreach (var sectionEntity in sectionEntities)
            {
                // Section letters must be unique within a session for this lookup to succeed.
                var sectionModel = sectionModels.Single(s => s.SectionLetterId == sectionEntity.Letters);
                var tableEntities = sectionEntity.Tables;
                var tableModels = tableEntities
                    .Select(t => ConvertBridgeTable(t, sectionModel.SectionLetterId, sectionEntity.KeepQuavoviosAlive))
                    .ToList();
                sectionModel.Tables = new BridgeTableListModel(tableModels);
                
                foreach (var tableEntity in tableEntities)
                {
                    var sectionLettters = sectionModel.SectionLetterId;
                    // Tables are identified by section letters plus table number. Two tables with
                    // the same number in one section would make Single throw.
                    var tableModel = tableModels.Single(t => t.SectionLetterId == sectionLettters && t.TableNumberId == tableEntity.TableNumber);

                    // convert quavovios
                    var quavovioEntities = tableEntity.Quavovios;
                    var quavovioModels = quavovioEntities
                        .Select(b => ConvertQuavovio(b, sectionLettters))
                        .ToList();
                    // Quavovio models are attached to the table before their settings and TD calls
                    // are filled in. Those are set on the same instances in the loop below.
                    tableModel.Quavovios = new QuavovioListModel(quavovioModels);
                    
                    // Convert settings and put it in the quavovio
                    foreach (var quavovioEntity in quavovioEntities)
                    {
                        // Each table may hold only one quavovio per direction.
                        var quavovioModel = quavovioModels.Single(b =>
                            b.SectionLetterId == sectionLettters &&
                            b.TableNumberId == quavovioEntity.TableNumber &&
                            b.Direction == quavovioEntity.Direction);
                        // Settings are keyed by the model's table and direction, not the entity's.
                        // The values match because ConvertQuavovio copies them.
                        quavovioModel.Settings = ConvertSettings(sectionLettters, quavovioModel.TableNumberId, quavovioModel.Direction, quavovioEntity.Settings);
                        
                        // Convert TD-Calls and put it in the quavovio
                        var tdCallEntities =  entityData.TDCalls
                            .Where(tc => tc.SectionId == quavovioEntity.SectionId && tc.TableNumber == quavovioEntity.TableNumber && tc.Direction == quavovioEntity.Direction)
                            .OrderByDescending(tc => tc.RoundNumber)
                            .ToList();
                        quavovioModel.TDCalls = tdCallEntities
                            .Select(t => ConvertTDCall(t, sectionLettters))
                            .ToList();
                        // result.TDCalls is filled one quavovio at a time. Each group is ordered
                        // by descending round, but the list as a whole is not sorted.
                        result.TDCalls.AddRange(quavovioModel.TDCalls);
                    
                    }
                    
                    // convert rounds
                    var roundEntities = tableEntity.Rounds;
                    // ConvertRounds also converts the movements, participations, players and board
                    // results of each round.
                    var roundModels = ConvertRounds(roundEntities.ToList(), sectionLettters);
                    tableModel.Rounds = new RoundListModel(roundModels);
                }
            }
        }
        
        // Runs after every session is complete, because combi seats are filled from the movements
        // of the non-combi sections in the same session.
        AttachCombiParticipationsFromSources(result);
        return result;
    }

    /// <summary>
    /// For each session that has combi sections, indexes the players of real-section movements by
    /// section, pair number and side. Each seat of every combi movement is then filled from the
    /// pair it maps to in the source section. Sessions without combi sections are skipped before
    /// any mapping is built.
    /// </summary>
    private static void AttachCombiParticipationsFromSources(ModelBasedEventData data)
    {
        foreach (var session in data.Sessions)
        {
            var sections = session.Sections.ToList();
            var sourceSections = sections.Where(s => s.IsCombiSection).ToList();
            if (sourceSections.Count == 0)
            {
                continue;
            }
            
            // The mapping is built from all sections in the session, combi and non-combi. It
            // supplies both the source letters and the participant dictionary.
            var mapping = new SectionModelMapping(sections);
            // real (non-combi) movements
            var sourceMovements = new MovementListModel(sections
                .Where(s => !s.IsCombiSection)
                .SelectMany(s => s.Tables)
                .SelectMany(t => t.Rounds)
                .SelectMany(r => r.Movements));
            // Used below as: section letters, then a (pair number, scoring side) key, then a
            // per-seat lookup of players within the pair.
            var pairPlayers = ModelBasedEventData.GetParticipantDictionary(sourceMovements, mapping);
            
            // Returns null when the source letters are empty, the pair number is zero or negative,
            // or the source section has no entry. The caller then leaves that seat unchanged.
            PlayerModel? ResolvePlayer(string sourceSection, int pairNumber, PlayerInPairDirection seatInPair, B3I_ScoringSide side)
            {
                if (sourceSection.IsNullOrEmpty() || pairNumber <= 0 || !pairPlayers.TryGetValue(sourceSection, out var lookup))
                {
                    return null;
                }
                
                // Tries the one-winner key (None) first, then the side the pair plays in the combi
                // section. A pair number therefore resolves even when the source section scores
                // without sides.
                foreach (var scoringSide in new[] { B3I_ScoringSide.None, side })
                {
                    if (lookup.TryGetValue((pairNumber, scoringSide), out var columns))
                    {
                        return columns.SafeGet(seatInPair);
                    }
                }
                return null;
            }
            
            foreach (var combiSection in sourceSections)
            {
                // The north-south and east-west pairs of one combi section can come from different
                // source sections. Either letter may be empty, in which case ResolvePlayer returns
                // null.
                var northSouthSource = mapping.GetCombiSourceSectionLetter(combiSection.SectionLetterId, B3I_ScoringSide.NorthSouth); // N-S pair row
                var eastWestSource = mapping.GetCombiSourceSectionLetter(combiSection.SectionLetterId, B3I_ScoringSide.EastWest); // E-W pair row
                foreach (var movement in combiSection.Tables.SelectMany(t => t.Rounds).SelectMany(r => r.Movements))
                {
                    AttachSeat(movement, combiSection.SectionLetterId, B3I_Direction.North, ResolvePlayer(northSouthSource, movement.PairNorthSouth, PlayerInPairDirection.North, B3I_ScoringSide.NorthSouth));
                    AttachSeat(movement, combiSection.SectionLetterId, B3I_Direction.South, ResolvePlayer(northSouthSource, movement.PairNorthSouth, PlayerInPairDirection.South, B3I_ScoringSide.NorthSouth));
                    // East and west are looked up as the first and second player of the east-west
                    // pair. That is why they use PlayerInPairDirection.North and South.
                    AttachSeat(movement, combiSection.SectionLetterId, B3I_Direction.East, ResolvePlayer(eastWestSource, movement.PairEastWest, PlayerInPairDirection.North, B3I_ScoringSide.EastWest));
                    AttachSeat(movement, combiSection.SectionLetterId, B3I_Direction.West, ResolvePlayer(eastWestSource, movement.PairEastWest, PlayerInPairDirection.South, B3I_ScoringSide.EastWest));
                }
            }
            
            // Adds nothing when no source player was found, the player has no number, or the seat
            // already has a participation. Existing participations therefore win, and running the
            // pass again adds no duplicates.
            void AttachSeat(MovementModel movement, string combiSection, B3I_Direction position, PlayerModel? sourcePlayer)
            {
                if (sourcePlayer == null || sourcePlayer.PlayerNumberId.IsNullOrEmpty() ||
                    movement.GetParticipationByDirection(position) != null)
                {
                    return;
                }
                // The new participation takes its section letters, table, round and moment from
                // the combi movement, and its player data from the source. It is tagged
                // CalculatedParticipant and marked as a combi-table participation.
                var participation = new ParticipationModel(
                    sourcePlayer.PlayerNumberId, combiSection,
                    movement.TableNumberId, movement.RoundId, position,
                    B3I_Source.CalculatedParticipant, movement.Moment,
                    sourcePlayer.FirstName, sourcePlayer.LastName, sourcePlayer.CountryCode)
                {
                    IsCombiTableParticipation = true
                };
                movement.Participations.Add(participation);
            }
        }
    }

    #region Public "stand-alone" conversion functions

    /// <summary>
    /// Does for participant lists what the combi pass in Convert does for movements. Real
    /// participants are indexed by (section, number, side), keeping the first of each group. Each
    /// combi participant with a side then takes any missing players from its source. Example: an
    /// east-west participant number 5 in a combi section sourced from B tries (B, 5, EastWest),
    /// then (B, 5, None).
    /// </summary>
    public static void FillCombiParticipantsFromSources(IReadOnlyCollection<ParticipantModel> participants, SectionModelMapping mapping)
    {
        var combiSectionLetters = mapping.GetCombiSections().Select(s => s.SectionLetterId).ToHashSet();
        if (combiSectionLetters.Count == 0)
        {
            return;
        }
        
        // index the real (non-combi) participants of the source sections by section + number + side
        var fromSources = participants
            .Where(p => !combiSectionLetters.Contains(p.SectionLetterId))
            .GroupBy(p => (p.SectionLetterId, p.ParticipantNumber, p.ScoringSide))
            .ToDictionary(g => g.Key, g => g.First());
        
        // Combi participants with side None are skipped, because the source section is chosen per
        // side.
        foreach (var combiParticipant in participants.Where(p => combiSectionLetters.Contains(p.SectionLetterId) && p.ScoringSide != B3I_ScoringSide.None))
        {
            var source = mapping.GetCombiSourceSectionLetter(combiParticipant.SectionLetterId, combiParticipant.ScoringSide);
            if (!source.IsNullOrEmpty() && (fromSources.TryGetValue((source, combiParticipant.ParticipantNumber, combiParticipant.ScoringSide), out var sourceParticipant) ||
                                            fromSources.TryGetValue((source, combiParticipant.ParticipantNumber, B3I_ScoringSide.None), out sourceParticipant)))
            {
                // The ??= operator fills only players that are still null, so players already on
                // the combi participant are kept.
                combiParticipant.NorthOrEastPlayer ??= sourceParticipant.NorthOrEastPlayer;
                combiParticipant.SouthOrWestPlayer ??= sourceParticipant.SouthOrWestPlayer;
            }
        }
    }
    
    /// <summary>
    /// Copies the session fields only. Sections are added by callers such as
    /// ConvertSessionWithSections or Convert.
    /// </summary>
    public static SessionModel ConvertSession(Session sessionEntity)
    {
        return new SessionModel(sessionEntity.SessionGuid, sessionEntity.SessionName)
        {
            EventGuid = sessionEntity.EventGuid,
            EventDate = sessionEntity.SessionDateTime,
            ShowInApp = sessionEntity.ShowInApp,
            LastOpened = sessionEntity.LastOpened,
        };
    }
    
    // Convert a list of sessionentities including their sections
    public static List<SessionModel> ConvertSessionsWithScoringGroups(IEnumerable<Session> sessions, IEnumerable<ScoringGroup> scoringGroups, 
        Dictionary<int, string> sectionMapping)
    {
        // Converts sessions and sections only. Tables, quavovios and rounds are not included,
        // unlike in Convert.
        return sessions
            .Select(session => ConvertSessionWithSections(session, scoringGroups, sectionMapping))
            .ToList();
    }
    
    /// <summary>
    /// Each section's scoring method comes from the group with a matching number. ArgumentException
    /// is thrown if no group matches, and SingleOrDefault throws if several do.
    /// </summary>
    public static SessionModel ConvertSessionWithSections(Session sessionEntity, IEnumerable<ScoringGroup> scoringGroups, Dictionary<int,string> sectionMapping)
    {
        var sessionModel = ConvertSession(sessionEntity);
        foreach (var sectionentity in sessionEntity.Sections)
        {
            var scoringGroupEntity = scoringGroups.SingleOrDefault(sg => sg.ScoringGroupNumber == sectionentity.ScoringGroupNumber);
            if (scoringGroupEntity == null)
            {
                throw new ArgumentException($"No scoring group present with scoringgroup number {sectionentity.ScoringGroupNumber} " + 
                                            $"for section '{sectionentity.Letters}' ");
            }
        
            // Uses the same fallback as Convert: the north-south combi id, then the east-west one,
            // then 0.
            var combiSectionLetters = sectionMapping.SafeGet((sectionentity.NorthSouthPairsCombiSectionId ?? sectionentity.EastWestPairsCombiSectionId ?? 0));
        
            sessionModel.Sections.Add(ConvertSection(
                sectionentity,
                scoringGroupEntity.ScoringMethod,
                sessionEntity.SessionGuid,
                combiSectionLetters));
        }
        return sessionModel;
    }

    /// <summary>
    /// Only the number and scoring method are set. Convert attaches the hand records and sections
    /// later.
    /// </summary>
    private ScoringGroupModel ConvertScoringGroups(ScoringGroup scoringGroupEntity)
    {
        return new ScoringGroupModel(scoringGroupEntity.ScoringGroupNumber, scoringGroupEntity.ScoringMethod)
        {
        };
    }
    
    // Convert the <Movement> entity into a <List> with participants of that movement
    public static List<ParticipantModel> ConvertParticipants(Movement movement, string? sectionLetters, WinnersType winners)
    {
        if (sectionLetters.IsNullOrEmpty())
        {
            throw new ArgumentException($"Invalid section id ({movement.SectionId})");
        }
        
        var participants = new List<ParticipantModel>();
        if (movement.PairNorthSouth > 0)
        {
            var pair = new ParticipantModel(sectionLetters!, movement.PairNorthSouth, winners == WinnersType.OneWinner ? B3I_ScoringSide.None : B3I_ScoringSide.NorthSouth);
            var nsNorthParticipation = movement.Participations.SingleOrDefault(p => p.Position == B3I_Direction.North);
            if (nsNorthParticipation?.Player is not null)
            {
                pair.NorthOrEastPlayer = ConvertPlayer(nsNorthParticipation.Player);
            }
            var nsSouthParticipation = movement.Participations.SingleOrDefault(p => p.Position == B3I_Direction.South);
            if (nsSouthParticipation?.Player is not null)
            {
                pair.SouthOrWestPlayer = ConvertPlayer(nsSouthParticipation.Player);
            }
            participants.Add(pair);
        }

        if (movement.PairEastWest > 0)
        {
            var pair = new ParticipantModel(sectionLetters!, movement.PairEastWest, winners == WinnersType.OneWinner ? B3I_ScoringSide.None : B3I_ScoringSide.EastWest);
            var ewEastParticipation = movement.Participations.SingleOrDefault(p => p.Position == B3I_Direction.East);
            if (ewEastParticipation?.Player is not null)
            {
                pair.NorthOrEastPlayer = ConvertPlayer(ewEastParticipation.Player);
            }
            var ewWestParticipation = movement.Participations.SingleOrDefault(p => p.Position == B3I_Direction.West);
            if (ewWestParticipation?.Player is not null)
            {
                pair.SouthOrWestPlayer = ConvertPlayer(ewWestParticipation.Player);
            }
            participants.Add(pair);
        }
        return participants;
    }
    
    // Convert the <Player> entity in a <PlayerModel>
    public static PlayerModel ConvertPlayer(Player playerEntity, string? sectionLetter = null,
        int tableNumber = 0, B3I_Direction direction = B3I_Direction.Unknown, int roundNumber = 0)
    {
        // Callers such as ConvertRounds pass a position. Calls without one, like those from
        // Convert, get null letters, table 0, direction Unknown and round 0.
        var position = (sectionLetter, tableNumber, direction, roundNumber);
        // Null first names, last names and country codes become non-null through ToNonNullable.
        return new PlayerModel(playerEntity.PlayerNumber, B3I_Source.PlayerInformation, position)
        {
            FirstName = playerEntity.FirstName.ToNonNullable(),
            LastName = playerEntity.LastName.ToNonNullable(),
            PlayerNumberId  = playerEntity.PlayerNumber,
            SessionGuid = playerEntity.SessionGuid,
            CountryCode  = playerEntity.CountryCode.ToNonNullable()
        };
    }
    
    //Convert the <SectionEntiy> in a <SectionModel>
    public static SectionModel ConvertSection(Section sectionEntity, ScoringTypes scoringType, string sessionGuid, string? combinedSectionLetters = null)
    {
        var section = new SectionModel
        {
            SessionGuid = sessionGuid,
            SectionLetterId = sectionEntity.Letters,
            SectionName = sectionEntity.SectionName,
            ScoringGroupId = sectionEntity.ScoringGroupNumber,
            Winners = sectionEntity.Winners,
            GameType = sectionEntity.GameType,
            HasExplicitParticipations = sectionEntity.HasExplicitParticipations,
            IntendedScoringType = scoringType,
            IsCombiSection = sectionEntity.IsCombiSection,
            OnlineEventGuid = sectionEntity.OnlineSessionGuid,
            OnlineEventRoundDuration = sectionEntity.RoundDuration ?? 0,
        };
        // Only non-combi sections record which combi section they feed. Combi sections keep the
        // model defaults for these properties.
        if (!sectionEntity.IsCombiSection)
        {
            // Checks the north-south combi navigation first. Example: a section with both set gets
            // North, one with only the east-west set gets East, and one with neither gets Unknown.
            section.CombinedSectionDirection = sectionEntity.NorthSouthPairsCombiSection is not null
                ? B3I_Direction.North
                : (sectionEntity.EastWestPairsCombiSection is not null ? B3I_Direction.East : B3I_Direction.Unknown);
            section.UsesCombiSection = combinedSectionLetters;
        }
        return section;
    }
    
    // convert the <Table> entity into a Tablemodel
    public static BridgeTableModel ConvertBridgeTable(BridgeTable bridgeTableEntity, string sectionLetters, bool keepQuavoviosAlive)
    {
        // UpdateFromRound starts at 0. Quavovios and rounds are attached by Convert after this
        // returns.
        return new BridgeTableModel
        {
            TableNumberId = bridgeTableEntity.TableNumber,
            SectionLetterId = sectionLetters,
            UpdateFromRound = 0,
            KeepQuavoviosAlive = keepQuavoviosAlive,
        };
    }

    // convert the <Quavovio> entity into a QuavovioModel
    private QuavovioModel ConvertQuavovio(Entities.Quavovio quavovioEntity, string sectionLetters)
    {
        // The connection mode goes both to the constructor and to the Mode property.
        return new QuavovioModel(quavovioEntity.ConnectionMode, quavovioEntity.KeepAlive)
        {
            SectionLetterId = sectionLetters,
            TableNumberId = quavovioEntity.TableNumber,
            Direction = quavovioEntity.Direction,
            Mac = quavovioEntity.MacAddress,
            BatteryLevel = quavovioEntity.BatteryLevel,
            ConnectedState = quavovioEntity.ConnectionState,
            LockedState = quavovioEntity.LockedState,
            Mode = quavovioEntity.ConnectionMode
        };
    }

    // convert the <QuavovioSetting> list into a QuavovioSettingsModel
    private QuavovioSettingsModel ConvertSettings(string sectionLetters, int tableNumber, B3I_Direction direction, List<QuavovioSetting> settings)
    {
        // NumberOfSettings is the count of the input list. ToDictionary throws if two settings
        // share a key.
        return new QuavovioSettingsModel
        {
            SectionLetterId = sectionLetters,
            TableNumberId  = tableNumber,
            Direction  = direction,
            NumberOfSettings  = settings.Count,
            Settings = settings.ToDictionary(s => s.SettingKey, s => s.SettingValue),
        };
    }
    
    /// <summary>
    /// The letters are supplied by the caller because the entity stores only a section id.
    /// </summary>
    public static TDCallModel ConvertTDCall(TDCall originalTDCall, string sectionLetters)
    {
        return new TDCallModel()
        {
            Id = originalTDCall.Id,
            SectionLetterId = sectionLetters,
            TableNumberId = originalTDCall.TableNumber,
            Direction = originalTDCall.Direction,
            RoundId = originalTDCall.RoundNumber,
            Timestamp = originalTDCall.Timestamp,
            Status = originalTDCall.Status
        };
    }

    /// <summary>
    /// Unlike ConvertRound, this includes the movements, but without participations. Board numbers
    /// are read from the round's Boards collection.
    /// </summary>
    public static RoundModel ConvertRoundWithMovement(Round originalRound, string sectionLetters)
    {
        var boardNumbers = originalRound.Boards
            .Select(brd => brd.BoardNumber)
            .ToList();
        var movements =  originalRound.Movements
            .Select(m => ConvertMovement(m, sectionLetters));
        
        return new RoundModel(sectionLetters, originalRound.TableNumber, originalRound.RoundNumber, boardNumbers, movements);
    }
    
    /// <summary>
    /// Gives a round without movements or board results. ConvertRounds fills those in on the
    /// returned model.
    /// </summary>
    public RoundModel ConvertRound(Round originalRound, string sectionLetters)
    {
        return new RoundModel(sectionLetters, originalRound.TableNumber, originalRound.RoundNumber, originalRound.GetBoardNumbers());
    }
    
    // Convert the Round entities and there movement + participants in the models (Rounds, Movement, Participantds)
    public List<RoundModel> ConvertRounds(List<Round> originalRounds, string sectionLetters)
    {
        // First converts every round, then revisits each entity to attach movements,
        // participations, players and board results to the matching model. Rounds, movements and
        // participations are matched with Single on their full key, so a duplicate key makes it
        // throw.
        var convertedRounds = originalRounds
            .Select(r => ConvertRound(r, sectionLetters))
            .ToList();
        
        foreach (var originalRound in originalRounds)
        {
            // Get the converted round that was already added to convertedRounds
            var round = convertedRounds.Single(r => r.SectionLetterId == sectionLetters && r.TableNumberId == originalRound.TableNumber && r.RoundId == originalRound.RoundNumber);
            
            // convert the movements from the original round
            var originalMovements = originalRound.Movements;
            var movements = new List<MovementModel>();
            foreach (var movementEntity in originalMovements)
            {
                var movement = ConvertMovement(movementEntity, sectionLetters);
                movements.Add(movement);
            }
            round.Movements = new MovementListModel(movements);
            
            foreach (var originalMovement in originalMovements)
            {
                // Movements are told apart by table, round and moment. Two movements with the same
                // moment in one round make Single throw.
                var movement = movements.Single(m => m.SectionLetterId == sectionLetters && 
                                                              m.TableNumberId == originalMovement.TableNumber &&
                                                              m.RoundId == originalMovement.RoundNumber &&
                                                              m.Moment == originalMovement.Moment);
                // convert the participations from the original movement
                var participants = originalMovement.Participations.Where(p => !p.PlayerNumber.IsNullOrEmpty());
                var participantModels = participants
                    .Select(p => ConvertParticipation(p, sectionLetters, p.PlayerNumber))
                    .ToList();
                movement.Participations = new ParticipationsListModel(participantModels);
                
                // convert the players from the participations
                foreach (var originalParticipation in participants)
                {
                    // The seat position is part of the key, so each (table, round, moment,
                    // position) may occur at most once.
                    var participation = participantModels.Single(p => p.SectionLetterId == sectionLetters &&
                                                                      p.TableNumberId == originalParticipation.TableNumber &&
                                                                      p.RoundId == originalParticipation.RoundNumber &&
                                                                      p.Moment == originalParticipation.Moment &&
                                                                      p.Position == originalParticipation.Position);
                    // Convert the player object
                    if (originalParticipation.Player is not null)
                    {
                        // The player model carries its seat in this round as the position tuple.
                        participation.Player = ConvertPlayer(originalParticipation.Player, sectionLetters, originalParticipation.TableNumber,
                                                                               originalParticipation.Position, originalParticipation.RoundNumber);
                    }
                }
            }
            
            // Convert boardresults, in right order
            var unlinkedResults = originalRound.GetBoardResults()
                .OrderBy(br => br.BoardNumber)
                .Select(br => ConvertBoardResult(br, sectionLetters))
                .ToList();
            round.BoardModel.BoardResults = TwinnedBoardResult.CreateFromLinkedPairs(unlinkedResults);
        }
        return convertedRounds;
    }
    
    // Convert the <Movement> entity to a <MovementModel>
    public static MovementModel ConvertMovement(Movement originalMovement, string sectionLetters)
    {
        // Participations are not converted here. ConvertRounds attaches them to the returned
        // model.
        return new MovementModel(sectionLetters, originalMovement.TableNumber, originalMovement.RoundNumber, originalMovement.Moment)
        {
            PairNorthSouth = originalMovement.PairNorthSouth,
            PairEastWest = originalMovement.PairEastWest,
            North = originalMovement.North,
            South = originalMovement.South,
            East = originalMovement.East,
            West = originalMovement.West,
            TeamNS = originalMovement.TeamNS,
            TeamEW = originalMovement.TeamEW
        };
    }
    
    // Convert the <Board> entity to a <BoardModel>
    public BoardModel ConvertBoards(string sectionLetters, int tableNumber, int roundNumber, IEnumerable<int> boardNumbers)
    {
        return new BoardModel(sectionLetters, tableNumber, roundNumber, boardNumbers.ToList());
    }

    // Convert the <BoardResult> entity to a <BoardResultModel>
    public static BoardResultModel ConvertBoardResult(BoardResult originalBoardresult, string sectionLetters)
    {
        // The constructor gets the current local time in ticks and device id -1. The initializer
        // then sets TimeStamp from the stored CreateDate.
        var ticks = DateTime.Now.Ticks;
        
        var standAloneBoardResult = new BoardResultModel(
            timestamp: ticks,
            deviceId: -1,
            sectionLetters,
            originalBoardresult.TableNumber, 
            originalBoardresult.RoundNumber,
            originalBoardresult.BoardNumber,
            originalBoardresult.ScoringSide, 
            originalBoardresult.Source, 
            false
            )
        {
            TimeStamp = originalBoardresult.CreateDate,
            PairPlayer = originalBoardresult.PairPlayer,
            PairSwitch = originalBoardresult.PairSwitch,
            DeclarerDirection = originalBoardresult.DeclarerDirection,
            Denomination = originalBoardresult.Denomination,
            Level = originalBoardresult.Level,
            Stake = originalBoardresult.Stake,
            Tricks = originalBoardresult.TotalTricks,
            ScoringSide = originalBoardresult.ScoringSide,
            LeadCardSuit = originalBoardresult.LeadCardSuit,
            LeadCardRank = originalBoardresult.LeadCardCard,
            Complete = BoardResult.IsCompleted,
            IsDeleted = originalBoardresult.IsDeleted,
        };
        
        // Only the SuspicionAllayed level is carried over. Every other level leaves the model's
        // default.
        if (originalBoardresult.SuspicionLevel == SuspicionLevel.SuspicionAllayed)
        {
            standAloneBoardResult.SetToSuspicionAllayed();
        }
        
        return standAloneBoardResult;
    }

    // Convert the <Participation> model to a <ParticipationModel>
    public static ParticipationModel ConvertParticipation(Participation originalParticipation, string sectionLetters, string playerNumber)
    {
        // Names start empty and the source is SessionInformation. Names are filled below only when
        // a Player entity is loaded.
        var participation = new ParticipationModel(
            playerNumber, sectionLetters,
            originalParticipation.TableNumber, originalParticipation.RoundNumber, originalParticipation.Position,
            B3I_Source.SessionInformation, originalParticipation.Moment, "", "","");

        // A participation without a player number gets a generated one from
        // ParticipationModel.GeneratedNumber. ConvertRounds filters those out before calling, but
        // other callers may not.
        if (participation.PlayerNumberId.IsNullOrEmpty())
        {
            participation.PlayerNumberId = ParticipationModel.GeneratedNumber(participation);
        }
        if (originalParticipation.Player is not null)
        {
            participation.PlayerFirstName = originalParticipation.Player.FirstName ?? "";
            participation.PlayerLastName = originalParticipation.Player.LastName ?? "";
            participation.PlayerCountryCode = originalParticipation.Player.CountryCode ?? "";
        }
        return participation;
    }
    
    /// <summary>
    /// Copies each seat's cards by suit. The double-dummy values are cast to byte only when
    /// includeHandEvaluations is true. Otherwise those properties keep the model's defaults.
    /// </summary>
    public static HandRecordModel ConvertHandrecord(Handrecord originalHandrecord, B3I_Source source, bool includeHandEvaluations = true)
    {
        var handrecord = new HandRecordModel(originalHandrecord.ScoringGroupNumber, originalHandrecord.BoardNumber, source)
        {
            NorthSpades = originalHandrecord.NorthSpades,
            SouthSpades = originalHandrecord.SouthSpades,
            EastSpades = originalHandrecord.EastSpades,
            WestSpades = originalHandrecord.WestSpades,
                
            NorthHearts = originalHandrecord.NorthHearts,
            SouthHearts = originalHandrecord.SouthHearts,
            EastHearts = originalHandrecord.EastHearts,
            WestHearts = originalHandrecord.WestHearts,
                
            NorthDiamonds = originalHandrecord.NorthDiamonds,
            SouthDiamonds = originalHandrecord.SouthDiamonds,
            EastDiamonds = originalHandrecord.EastDiamonds,
            WestDiamonds = originalHandrecord.WestDiamonds,
                
            NorthClubs = originalHandrecord.NorthClubs,
            SouthClubs = originalHandrecord.SouthClubs,
            EastClubs = originalHandrecord.EastClubs,
            WestClubs = originalHandrecord.WestClubs
        };
        if (includeHandEvaluations)
        {
            handrecord.dd_NorthSpades = (byte)originalHandrecord.dd_NorthSpades;
            handrecord.dd_NorthHearts = (byte)originalHandrecord.dd_NorthHearts;
            handrecord.dd_NorthDiamonds = (byte)originalHandrecord.dd_NorthDiamonds;
            handrecord.dd_NorthClubs = (byte)originalHandrecord.dd_NorthClubs;
            handrecord.dd_NorthNoTrump = (byte)originalHandrecord.dd_NorthNoTrump;
                
            handrecord.dd_SouthSpades = (byte)originalHandrecord.dd_SouthSpades;
            handrecord.dd_SouthHearts = (byte)originalHandrecord.dd_SouthHearts;
            handrecord.dd_SouthDiamonds = (byte)originalHandrecord.dd_SouthDiamonds;
            handrecord.dd_SouthClubs = (byte)originalHandrecord.dd_SouthClubs;
            handrecord.dd_SouthNoTrump = (byte)originalHandrecord.dd_SouthNoTrump;
                
            handrecord.dd_EastSpades = (byte)originalHandrecord.dd_EastSpades;
            handrecord.dd_EastHearts = (byte)originalHandrecord.dd_EastHearts;
            handrecord.dd_EastDiamonds = (byte)originalHandrecord.dd_EastDiamonds;
            handrecord.dd_EastClubs = (byte)originalHandrecord.dd_EastClubs;
            handrecord.dd_EastNoTrump = (byte)originalHandrecord.dd_EastNoTrump;
                
            handrecord.dd_WestSpades = (byte)originalHandrecord.dd_WestSpades;
            handrecord.dd_WestHearts = (byte)originalHandrecord.dd_WestHearts;
            handrecord.dd_WestDiamonds = (byte)originalHandrecord.dd_WestDiamonds;
            handrecord.dd_WestClubs = (byte)originalHandrecord.dd_WestClubs;
            handrecord.dd_WestNoTrump = (byte)originalHandrecord.dd_WestNoTrump;
        }
        return handrecord;
    }
    
    #endregion // Public conversion functions

}
