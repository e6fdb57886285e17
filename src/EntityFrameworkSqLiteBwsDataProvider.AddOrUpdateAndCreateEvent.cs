/*
 * Writes hand records, participations and player data for the current event into the SQLite
 * context, clears the event's close request, and starts event creation. The three AddOrUpdate
 * methods each open their own BcsSqLiteDataContext, log any exception and return a
 * SaveRecordsResult instead of throwing. Hand records and participations reach a section through
 * the mapping returned by GetSectionPropertiessForScoringGroups for _currentEventGuid.
 * Participation groups either replace matching rows directly or store round 1 and expand it over
 * the movement, and everything is written in one bulk operation at the end. CreateEvent starts the
 * performance timer and delegates to the shared CreateEvent.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using BM3Infrastructure.Enums;
using BellaLin.Bridge.Net5.Domain;
using BellaLin.Quavovio.DataConnectorClasses.SharedDTO;
using BellaLin.Quavovio.EfSqLiteDataProvider.Context;
using BellaLin.Quavovio.EfSqLiteDataProvider.Entities;
using BellaLin.Quavovio3.Infrastructure.Interfaces;
using BellaLin.Quavovio3.Infrastructure.Models;
using BellaLin.Framework.Net5.Extensions;
using BellaLin.Framework.Net5.Interfaces;
using BellaLin.Framework.Net5.Logging;
using EFCore.BulkExtensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.DependencyInjection;
using Session = BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Session;

namespace BellaLin.Quavovio.EfSqLiteDataProvider;

public partial class EntityFrameworkSqLiteBwsDataProvider : IBwsReader, IBwsWriter, ITableManagement, IManageLocalEvents, IEventManagement
{
    /// <summary>
    /// Input letters that have no mapping are dropped, and records without a board number are
    /// dropped as well.
    /// </summary>
    SaveRecordsResult IBwsWriter.AddOrUpdateHandrecords(IEnumerable<string> forSections, IEnumerable<BridgeHandrecord> bridgeHandRecords, B3I_Source source)
    {
        DebugLogger.Debug($"{nameof(IBwsWriter.AddOrUpdateHandrecords)}({nameof(forSections)}: {string.Join(", ", forSections)}, {nameof(source)}: {source})");
        try
        {
            using var dbContext = new BcsSqLiteDataContext();
            var sectionPropertiess = GetSectionPropertiessForScoringGroups(dbContext, _currentEventGuid);
            // Sections are grouped by the third tuple item of their mapping. A letter with no
            // mapping is skipped, as participations skip it.
            var sections = forSections.Where(sectionLetters => sectionPropertiess.Any(map => map.sectionLetters == sectionLetters)).GroupBy(sectionLetters => sectionPropertiess.SingleOrDefault(map => map.sectionLetters == sectionLetters).Item3);
            var handrecords = new List<Handrecord>();
            foreach (var group in sections)
            {
                var sectionId = group.Key;
                // Every group gets the same distinct board set under its own key. For example,
                // letters A and B with different keys and boards 1 to 3 give six Handrecords.
                var toSave = bridgeHandRecords.Distinct().Where(hr => hr.BoardNumber.HasValue).Select(hr => new Handrecord(_currentEventGuid, group.Key, hr.BoardNumber.Value, hr)).ToList();
                handrecords.AddRange(toSave);
            }

            // A single bulk upsert covers all groups. The returned count is the number of records
            // sent, whether they were inserted or updated.
            dbContext.BulkInsertOrUpdate(handrecords);
            return new SaveRecordsResult { NumberOfUpdatedRecords = handrecords.Count, Success = true };
        }
        catch (Exception ex)
        {
            // The caller only sees Success false and a zero count. The exception is reported to
            // the error logger alone.
            CompositeErrorLogger.Error(ex);
            return new SaveRecordsResult { Success = false };
        }
    }

    /// <summary>
    /// Groups are keyed by section letters and moment. Deletions are committed per group by
    /// SaveChanges before the single bulk write of all new rows.
    /// </summary>
    SaveRecordsResult IBwsWriter.AddOrUpdateParticipations(IEnumerable<ParticipationModel> participationModels)
    {
        DebugLogger.Debug(nameof(IBwsWriter.AddOrUpdateParticipations));
        try
        {
            _performanceLogger.Start();
            using var dbContext = new BcsSqLiteDataContext();
            var all = new List<Participation>();
            var sectionPropertiess = GetSectionPropertiessForScoringGroups(dbContext, _currentEventGuid);

            var groups = participationModels.GroupBy(p => new { SectionLetter = p.SectionLetterId, Moment = p.Moment });
            foreach (var group in groups)
            {
                var currentSectionLetters = group.Key.SectionLetter;
                var currentMoment = group.Key.Moment;

                // For letters with no mapping, SingleOrDefault yields the default tuple, so
                // sectionId is default and the group is skipped without notice.
                var sectionMapping = sectionPropertiess.SingleOrDefault(map => map.sectionLetters == currentSectionLetters);
                var sectionId = sectionMapping.sectionId;
                if (sectionId != default)
                {
                    // If no section row exists, FirstOrDefault yields false and the group takes
                    // the round-robin path.
                    var scoreOnSession = dbContext.Sections.Where(s => s.Id == sectionId).Select(s => s.HasExplicitParticipations).FirstOrDefault();
                    if (scoreOnSession)
                    {
                        // Explicit participations: replace the matching rows per player/round and per seat, no expansion needed.
                        var sessionParts = new ParticipationsListModel(group.ToList());
                        // RoundId 0 or below counts as round 1 through Math.Max. For example,
                        // player "12" with RoundId 0 gives the key ("12", 1). Entries without a
                        // player number can match only by seat.
                        var playerRoundKeys = sessionParts
                            .Where(p => !p.PlayerNumberId.IsNullOrEmpty())
                            .Select(p => (p.PlayerNumberId, RoundNumber: Math.Max(1, p.RoundId)))
                            .ToHashSet();
                        var seatKeys = sessionParts
                            .Select(p => (TableNumberId: p.TableNumberId, RoundNumber: Math.Max(1, p.RoundId), p.Position))
                            .ToHashSet();

                        // Section and moment are filtered in the database. The tuple keys are
                        // checked in memory after AsEnumerable, and a null stored number is
                        // compared as "", which the player keys never contain.
                        var participationsToUpdate = dbContext.Participations.Where(participation => participation.SectionId == sectionId && participation.Moment == currentMoment)
                            .AsEnumerable()
                            .Where(participation =>
                                playerRoundKeys.Contains((participation.PlayerNumber ?? "", participation.RoundNumber)) ||
                                seatKeys.Contains((participation.TableNumber, participation.RoundNumber, participation.Position)));

                        dbContext.Participations.RemoveRange(participationsToUpdate);
                        // Removed rows are committed here, before the new ones are built, so the
                        // final bulk write does not meet the rows they replace.
                        dbContext.SaveChanges();

                        var sessGuid = GetSessionForSection(dbContext, _currentEventGuid, currentSectionLetters).SessionGuid;
                        // The session guid is looked up by section letters and is shared by every
                        // row of this group.
                        var dbParticipations = sessionParts.Select(p => new Participation(p, sessGuid, sectionId)).ToList();
                        // Generate player numbers for entries that don't have one
                        foreach (var p in dbParticipations)
                        {
                            // Numbers are generated from letters, table, round and position before
                            // the stub-player step near the end, which picks them out by their
                            // prefix.
                            if (p.PlayerNumber.IsNullOrEmpty())
                                p.PlayerNumber = ParticipationModel.GeneratedNumber(currentSectionLetters, p.TableNumber, p.RoundNumber, p.Position);
                        }
                        all.AddRange(dbParticipations);
                    }
                    else
                    {
                        // Roundrobin: only round 1 participations are given explicitly,
                        // the other rounds are derived by expanding round 1 over the movement
                        var explicitRound1Part = new ParticipationsListModel(group.Where(p => p.RoundId <= 1).ToList());

                        // Stored rows are removed by player number only. Rows of this section and
                        // moment whose numbers are not among the new round-1 entries stay in
                        // place.
                        var playerNumbers = explicitRound1Part.Select(p => p.PlayerNumberId);
                        var participationsToUpdate = dbContext.Participations.Where(participation => participation.SectionId == sectionId && participation.Moment == currentMoment && playerNumbers.Contains(participation.PlayerNumber));
                        dbContext.Participations.RemoveRange(participationsToUpdate);
                        dbContext.SaveChanges();

                        // Get movement graph for later expanding round 1 to complete roundrobin participations
                        var movementGraph = GetMovements(dbContext, sectionId);

                        // Store round 1
                        var sessionGuid = GetSessionForSection(dbContext, _currentEventGuid, currentSectionLetters).SessionGuid;
                        // Round-1 rows get their generated numbers first, so the expansion below
                        // works from rows that already carry them.
                        var round1Participations = explicitRound1Part.Select(p => new Participation(p, sessionGuid, sectionId)).ToList();
                        // Generate player numbers for entries that don't have one
                        foreach (var p in round1Participations)
                        {
                            if (p.PlayerNumber.IsNullOrEmpty())
                                p.PlayerNumber = ParticipationModel.GeneratedNumber(currentSectionLetters, p.TableNumber, p.RoundNumber, p.Position);
                        }

                        // Expand round 1 over the movement and store the result
                        var expandedParticipations = ExpandParticipations(sectionMapping.winnersType, movementGraph, round1Participations);

                        all.AddRange(round1Participations);
                        all.AddRange(expandedParticipations);
                    }
                }
            }

            // A generated number gets its stub player, as CreateEvent writes them, so the participation's
            // player key exists; stubs already stored keep their names.
            dbContext.BulkInsert(all.Where(p => p.PlayerNumber.StartsWith(Player.GeneratedNumberPrefix)).Select(p => new Player(p.SessionGuid, p.PlayerNumber))
                .DistinctBy(p => (p.SessionGuid, p.PlayerNumber)).Where(g => !dbContext.Players.Any(p => p.SessionGuid == g.SessionGuid && p.PlayerNumber == g.PlayerNumber)).ToList());

            // TryBulkInsertOrUpdate supplies both the success flag and the record count that are
            // returned.
            var saveResults = TryBulkInsertOrUpdate(dbContext, all);
            return new SaveRecordsResult { Success = saveResults.success, NumberOfUpdatedRecords = saveResults.numberOfRecords };
        }
        catch (Exception ex)
        {
            CompositeErrorLogger.Error(ex);
            return new SaveRecordsResult { Success = false };
        }
        finally
        {
            // The timer is stopped on success and on failure, since Start runs at the top of the
            // try.
            _performanceLogger.Stop(nameof(IBwsWriter.AddOrUpdateParticipations), null, nameof(EntityFrameworkSqLiteBwsDataProvider));
        }
    }

    /// <summary>
    /// Models without a player number are skipped. Stored players are matched by player number
    /// alone, across all sessions.
    /// </summary>
    SaveRecordsResult IBwsWriter.AddOrUpdatePlayerData(IEnumerable<PlayerModel> playerData, B3I_Source source)
    {
        DebugLogger.Debug($"{nameof(IBwsWriter.AddOrUpdatePlayerData)}()");
        try
        {
            _performanceLogger.Start();
            using var dbContext = new BcsSqLiteDataContext();
            var entities = playerData.Where(model => !model.PlayerNumberId.IsNullOrEmpty()).Select(model => new Player(model) { Source = source}).ToList();
            var all = new List<Player>();
            foreach (var entity in entities)
            {
                // This runs one query per entity. Every stored row with that number takes the new
                // names and country code, while Source is left unchanged on those rows.
                var toUpdate = dbContext.Players.Where(player => player.PlayerNumber == entity.PlayerNumber).ToList();
                foreach (var record in toUpdate)
                {
                    record.FirstName = entity.FirstName;
                    record.LastName = entity.LastName;
                    record.CountryCode = entity.CountryCode;
                }
                all.AddRange(toUpdate);
            }

            // Except compares the new entities with the loaded rows using Player's equality, and
            // whatever remains is queued for the bulk upsert.
            var missing = entities.Except(all);
            all.AddRange(missing);
            dbContext.BulkInsertOrUpdate(all);
            // The count covers the updated stored rows plus the entities added by Except.
            return new SaveRecordsResult { Success = true, NumberOfUpdatedRecords = all.Count };
        }
        catch (Exception ex)
        {
            CompositeErrorLogger.Error(ex);
            return new SaveRecordsResult { Success = false };
        }
        finally
        {
            _performanceLogger.Stop(nameof(IBwsWriter.AddOrUpdatePlayerData), null, nameof(EntityFrameworkSqLiteBwsDataProvider));
        }
    }
    void IBwsWriter.ClearCloseRequest()
    {
        DebugLogger.Debug($"{nameof(IBwsWriter.ClearCloseRequest)}");
        using var dbContext = new BcsSqLiteDataContext();
        // SingleOrDefault throws if the event has more than one settings row; no try block catches
        // it here.
        var setting = dbContext.EventSettings.SingleOrDefault(setting => setting.EventGuid == _currentEventGuid);
        // With no settings row for the current event, there is nothing to clear and nothing is
        // saved.
        if (setting == null)
            return;
        setting.ShutDownNow = false;
        dbContext.SaveChanges();
    }

    /// <summary>
    /// Starts the performance timer and passes replaceEvent: true; stopping the timer is left to
    /// the shared CreateEvent.
    /// </summary>
    bool IBwsWriter.CreateEvent(IEnumerable<SessionDTO> sessionGraphs, string dbFullPath, IEnumerable<PlayerDataDTO> playerDataDtos,
        IEnumerable<ParticipationDTO> participationDtos, IEnumerable<HandrecordDTO> handrecordDtos, IEnumerable<Quavovio2SettingsDTO> quavovio2Settings, IEnumerable<Quavovio3SettingsDTO> quavovio3Settings)
    {
        // The logged name is the shared CreateEvent, not the interface member.
        DebugLogger.Debug(nameof(CreateEvent));
        _performanceLogger.Start();
        // Passing replaceEvent true means this entry point always asks the shared CreateEvent to
        // replace the event.
        return CreateEvent(sessionGraphs, replaceEvent: true, playerDataDtos, participationDtos, handrecordDtos, quavovio2Settings, quavovio3Settings);
    }
}
