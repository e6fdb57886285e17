/*
 * Writes a complete event into the SQLite store in one pass. It first checks the incoming player
 * and participation DTOs against each other, then creates sessions and sections, then tables and
 * rounds, then players, participations and per-section settings, and finally an event-level
 * shutdown setting. Each stage uses the results of the one before: the sections supply the Id
 * lookup by letters, and the created tables supply the movements used to expand round-one
 * participations. Any exception inside the try block is logged and becomes a false result, and
 * _currentEventGuid must already be set before the call.
 */
using BM3Infrastructure.Enums;
using BellaLin.Quavovio.DataConnectorClasses.SharedDTO;
using BellaLin.Quavovio.EfSqLiteDataProvider.Context;
using BellaLin.Quavovio.EfSqLiteDataProvider.Entities;
using BellaLin.Quavovio3.Infrastructure.Interfaces;
using BellaLin.Quavovio3.Infrastructure.Models;
using BellaLin.Framework.Net5.Extensions;
using BellaLin.Framework.Net5.Logging;
using EFCore.BulkExtensions;
using Microsoft.EntityFrameworkCore;


namespace BellaLin.Quavovio.EfSqLiteDataProvider;

public partial class EntityFrameworkSqLiteBwsDataProvider  : IBwsReader, IBwsWriter, ITableManagement, IManageLocalEvents, IEventManagement
{
    /// <summary>
    /// Returns true only when every stage runs to the end. Any exception, including the validation
    /// throws below, is logged by the outer catch and makes the method return false.
    /// </summary>
    private bool CreateEvent(
        IEnumerable<SessionDTO> sessionGraphs, 
        bool replaceEvent,
        IEnumerable<PlayerDataDTO>? playerDataDtos,
        IEnumerable<ParticipationDTO>? participationDtos,
        IEnumerable<HandrecordDTO>? handrecordDtos,
        IEnumerable<Quavovio2SettingsDTO>? quavovio2Settings,
        IEnumerable<Quavovio3SettingsDTO>? quavovio3Settings)
    {
        try
        {
            // The guid is needed for the event-level setting at the end. Throwing here lands in
            // the outer catch, so the caller only sees false.
            if (_currentEventGuid.IsNullOrEmpty()) throw new InvalidOperationException("_currentEventGuid has no value.");
            playerDataDtos ??= new List<PlayerDataDTO>();
            participationDtos ??= new List<ParticipationDTO>();
            handrecordDtos ??= new List<HandrecordDTO>();
            quavovio2Settings ??= new List<Quavovio2SettingsDTO>();
            quavovio3Settings ??= new List<Quavovio3SettingsDTO>();

            // Blank numbers are ignored on both sides, so a participation without a number passes
            // this check and gets a generated number further down.
            var playerNumbers = playerDataDtos
                .Select(dto => dto.PlayerNumber)
                .Where(nr => !nr.IsNullOrEmpty())
                .ToHashSet();
            var missingPlayerNumbers = new List<string>();
            foreach (var hr in participationDtos.Where(dto => !dto.PlayerNumber.IsNullOrEmpty()))
            {
                if (!playerNumbers.Contains(hr.PlayerNumber))
                {
                    missingPlayerNumbers.Add(hr.PlayerNumber);
                }
            }

            // A participation that names a player missing from playerDataDtos stops the event
            // before anything is written. For example, player numbers {"1","2"} and a
            // participation with "3" log "3" and return false.
            if (missingPlayerNumbers.Any())
            {
                var invalidNumberList = string.Join(", ", missingPlayerNumbers);
                CompositeErrorLogger.Error($"The following playerNumbers ware not sent as part of the playerDataDtos parameter: {invalidNumberList}");
                throw new InvalidOperationException($"Invalid playernumbers:{invalidNumberList}");
            }
            using var ctx = new BcsSqLiteDataContext();
            // Applies pending migrations so the schema exists before the bulk inserts.
            ctx.Database.Migrate();

            var (continueProcessing, sections) = AddSessions(ctx, sessionGraphs, handrecordDtos, replaceEvent);
            // When AddSessions declines to continue, nothing after the sessions is written.
            if (!continueProcessing) return false;
            
            // Link Participants to sections
            var sessionGroups = sessionGraphs.SelectMany(ses => ses.ScoringGroups).ToList();
            // ToDictionary throws on duplicate letters, so section letters must be unique across
            // all sessions of the event. A duplicate ends in the outer catch.
            var sectionId4SectionLetters = sections.ToDictionary(s => s.Letters, s => s.Id);
            var sectionDtos = sessionGroups.SelectMany(sg => sg.Sections).ToDictionary(s => s.Letters, s => s);
            // Combi sections get no participations here. Explicit sections keep their rounds as
            // sent and are not expanded from movements.
            var combiSectionLetters = sectionDtos.Values.Where(s=>s.IsCombiSection).Select(s=>s.Letters).ToHashSet();
            var explicitSectionLetters = sectionDtos.Values.Where(s=>s.HasExplicitParticipations).Select(s=>s.Letters).ToHashSet();

            var (tablesAdded, createdTables) = AddTablesAndRounds(ctx, sections, sectionDtos, sectionId4SectionLetters);
            // A failed save of the tables, rounds or boards has been logged there.
            if (!tablesAdded) return false;
            
            var players = new List<Player>();
            // A number repeated within one session is kept once, the first occurrence winning. The
            // same number may still appear in different sessions.
            foreach (var pDto in playerDataDtos.Where(pd => !pd.PlayerNumber.IsNullOrWhiteSpace()).DistinctBy(pd=>(pd.SessionGuid, pd.PlayerNumber)))
            {
                var player = new Player(pDto);

                players.Add(player);
            }

            if (players.Any())
            {
                ctx.BulkInsert(players);
            }

            var participations = new List<Participation>();
            var incompletePlayers = new List<Player>();
            // Non-explicit sections only take entries of round one or lower, because their later
            // rounds are derived from the movements further down.
            foreach (var hr in participationDtos.Where(dto=>dto.RoundNumber<=1 || explicitSectionLetters.Contains(dto.SectionLetters)).Where(dto=>!combiSectionLetters.Contains(dto.SectionLetters)))
            {
                var sectionId = sectionId4SectionLetters.SafeGet(hr.SectionLetters);
                // SafeGet yields 0 for letters that match no created section, and that value marks
                // the entry as unprocessable.
                if (sectionId == 0)
                {
                    CompositeErrorLogger.Warn($"Participation {hr} could not be processed because of an unknown " +
                                                          $"playernumber ('{hr.PlayerNumber}' " +
                                                          $"and/or an unknown section ('{hr.SectionLetters}'))");
                    continue;
                }
                var participation = new Participation(hr, sectionId)
                {
                    RoundNumber = explicitSectionLetters.Contains(hr.SectionLetters) ? Math.Max(1,hr.RoundNumber) : 1,
                    Moment = B3I_Moment.Manual,
                    Player = null,
                };
                participations.Add(participation);
                // A participation without a number gets one built from its section letters, table,
                // round and position. A player row is also created that carries the sent name and
                // country.
                if (participation.PlayerNumber.IsNullOrEmpty())
                {
                    var playerNumber = ParticipationModel.GeneratedNumber(hr.SectionLetters, participation.TableNumber, participation.RoundNumber,participation.Position);
                    participation.PlayerNumber = playerNumber;
                    var incompletePlayer = new Player(participation.SessionGuid,playerNumber)
                    {
                        FirstName = hr.FirstName.ToNonNullable(),
                        LastName = hr.LastName.ToNonNullable(),
                        CountryCode = hr.CountryCode.ToNonNullable(),
                    };
                    incompletePlayers.Add(incompletePlayer);
                }
            }

            foreach (var section in sections)
            {
                if (combiSectionLetters.Contains(section.Letters)) continue;
                if (explicitSectionLetters.Contains(section.Letters)) continue;

                var sectionId = section.Id;
                // For these sections the list holds only the round-one entries at this point.
                var sectionParticipations = participations.Where(p=>p.SectionId == sectionId).ToList();
                var sectionMovementsPerfs = createdTables
                    .Where(t => t.SectionId == sectionId)
                    .SelectMany(t =>t.Rounds.SelectMany(r=>r.Movements))
                    .ToList();
                // The result is built from the section's winners, the movements of the tables
                // created above and the round-one entries. It is appended to the same list, so all
                // participations are inserted together.
                var extraParticipations = ExpandParticipations(section.Winners,sectionMovementsPerfs,sectionParticipations);
                participations.AddRange(extraParticipations);
            }
            if (incompletePlayers.Any())
            {
                // This is an insert-or-update rather than a plain insert. It runs before the
                // participations are inserted.
                ctx.BulkInsertOrUpdate(incompletePlayers);
            }
            if (participations.Any())
            {
                try
                {
                    ctx.BulkInsert(participations);
                }
                catch (Exception e)
                {
                    CompositeErrorLogger.Error(e);
                    // As a fallback, each participation is saved alone in its own context. A bad
                    // row is logged and skipped without stopping the rest, and the method still
                    // returns true.
                    foreach (var participation in participations)
                    {
                        try
                        {
                            using var context = new BcsSqLiteDataContext();
                            context.Participations.Add(participation);
                            context.SaveChanges();
                        }
                        catch (Exception ex)
                        {
                            CompositeErrorLogger.Error(
                                $"The participation {participation} could not be inserted because of {ex.Message},");
                            CompositeErrorLogger.Error(ex);
                        }
                    }
                }
            }

            // quavovioSettings
            var settings = new List<SectionQuavovioSetting>();
            bool? autoShotDownBpc = null;
            foreach (var section in sections)
            {
                var sectionId = section.Id;
                // SingleOrDefault throws if two DTOs share the same letters, and that ends in the
                // outer catch.
                var setting2 = quavovio2Settings.SingleOrDefault(dto => dto.SectionLetters == section.Letters);
                if (setting2 is not null)
                {
                    var sectionSettings = Setting.Create(setting2, sectionId);
                    settings.AddRange(sectionSettings);
                    // Once a section reports true the value is never overwritten, so the event
                    // value is true if any section's setting is true. For sections A false, B true
                    // and C false, the value goes false, true, true.
                    if (autoShotDownBpc is null or false )
                    {
                        autoShotDownBpc = setting2.AutoShutDownBPC;
                    }
                }

                var setting3 = quavovio3Settings.SingleOrDefault(dto => dto.SectionLetters == section.Letters);
                if (setting3 is not null)
                {
                    var sectionSettings = Setting.Create(setting3, sectionId);
                    settings.AddRange(sectionSettings);
                }
            }

            if (settings.Any())
            {
                ctx.BulkInsert(settings);
            }

            // The event-level setting is written only if at least one section had Quavovio 2
            // settings.
            if (autoShotDownBpc is not null)
            {
                var eventSetting = new EventSetting(_currentEventGuid)
                {
                    AutoShutDown = autoShotDownBpc.Value
                }; 
                ctx.BulkInsertOrUpdate(new [] {eventSetting});
            }
            // The timer is stopped only on this success path. Paths that return false skip it.
            _performanceLogger.Stop(methodName:nameof(CreateEvent), dataProvider: nameof(EntityFrameworkSqLiteBwsDataProvider));
            return true;
        }
        catch (Exception e)
        {
            CompositeErrorLogger.Error(e);
            return false;
        }
    }
}
