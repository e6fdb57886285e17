/*
 * Reads and writes seat participations for the current event in a SQLite store through Entity
 * Framework. Each operation opens its own data context and scopes its queries to
 * _currentEventGuid. Exceptions are logged and returned as a failure or empty result instead of
 * being thrown. The two single-item player writes pass the item to shared handlers and convert the
 * returned Participation entities into models. Seat removal and the batch write first resolve the
 * section by its letters through a SetPlayerQueryCache, then save. The batch path collects the
 * participations of every successful item and commits them in one bulk insert-or-update.
 */
using BellaLin.Quavovio.EfSqLiteDataProvider.Context;
using BellaLin.Quavovio.EfSqLiteDataProvider.Entities;
using BM3Infrastructure.Enums;
using BellaLin.Quavovio3.Infrastructure.Interfaces;
using BellaLin.Quavovio3.Infrastructure.Models;
using BellaLin.Quavovio3.Infrastructure.Models.EventQueue;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace BellaLin.Quavovio.EfSqLiteDataProvider;

public partial class EntityFrameworkSqLiteBwsDataProvider : IBwsReader, IBwsWriter, ITableManagement, IManageLocalEvents, IEventManagement
{
    /// <summary>
    /// Collects the letters of sections in the current event that are flagged with explicit
    /// participations. ToHashSet collapses duplicate letters, and any failure yields an empty set.
    /// </summary>
    IReadOnlySet<string> IBwsReader.GetSectionLettersWithExplicitParticipations()
    {

        try
        {
            using BcsSqLiteDataContext context = new();
            return context.Sections
                .Where(s => s.EventGuid == _currentEventGuid && s.HasExplicitParticipations)
                .Select(s => s.Letters)
                .ToHashSet();
        }
        catch (Exception ex)
        {
            CompositeErrorLogger.Error(ex);
            return new HashSet<string>();
        }
    }


    #region IBwsWriter

    PlayerWriteResult IBwsWriter.HandlePlayerEventQueueItem(SetPlayerNumberEventQueueItem item)
    {
        // Every model is built with the item's section letters and player number, so all results
        // report the number from the request.
        var (result, participations) = HandleSetPlayerNumberEventQueueItem(item);
        var models = participations
            .Select(p => BM3EntityToModelConverter.ConvertParticipation(p, item.SectionLetters, item.PlayerNumber))
            .ToList();
        return PlayerWriteResult.From(result, models);
    }

    PlayerWriteResult IBwsWriter.HandlePlayerEventQueueItem(SetPlayerDataEventQueueItem item)
    {
        var (result, participations) = HandleSetPlayerDataEventQueueItem(item);
        var models = participations
            .Select(p => BM3EntityToModelConverter.ConvertParticipation(p, item.SectionLetters, item.PlayerNumber))
            .ToList();

        return PlayerWriteResult.From(result, models);
    }

    [SuppressMessage("Major Code Smell", "S3776:Cognitive Complexity of methods should not be too high", Justification = "<Pending>")]
    [SuppressMessage("Major Code Smell", "S1481:Unused local variables should be removed", Justification = "<Pending>")]
    PlayerWriteResult IBwsWriter.RemovePlayerFromSeat(SetPlayerNumberEventQueueItem item)
    {
        // The same call string goes to both the debug logger and the name logger, so the two logs
        // can be matched.
        var callString = $"SqLite.{nameof(IBwsWriter.RemovePlayerFromSeat)}({item})";
        DebugLogger.Debug(callString);

		NameLogger.Debug(callString);

		try
        {
            using BcsSqLiteDataContext context = new();

            var queryCache = new SetPlayerQueryCache();
            // Section properties are loaded only when the cache does not already hold them.
            if (queryCache.SectionProperties is null)
            {
                queryCache.SectionProperties = GetSectionPropertiessForSessions(context, _currentEventGuid);
            }

            // SingleOrDefault throws if two entries share the same letters, and the catch below
            // turns that into Error. A SectionId of 0 means the letters matched no section of the
            // event.
            var sectionProps = queryCache.SectionProperties.SingleOrDefault(map => map.SectionLetters == item.SectionLetters);
            if (sectionProps.SectionId == 0)
            {
                return PlayerWriteResult.Failure(CommunicationResult.NotAttached);
            }

            var sectionId = sectionProps.SectionId;
            // Rounds below 1 are clamped to 1, so an item with round 0 targets round 1.
            var roundNumber = Math.Max(1, item.RoundNumber);
            // A seat counts as empty when no row at that table, round and position holds a
            // non-null, non-blank player number. Removing from an empty seat reports Success with
            // no models and writes nothing.
            var alreadyEmpty = !context.Participations.Any(p =>
                p.SectionId == sectionId &&
                p.TableNumber == item.TableNumber &&
                p.RoundNumber == roundNumber &&
                p.Position == item.Position &&
                p.PlayerNumber != null &&
                p.PlayerNumber != "");

            if (alreadyEmpty)
            {
                return PlayerWriteResult.From(CommunicationResult.Success, new List<ParticipationModel>());
            }

            // The seat template lists every (table, round, position) slot tied to this item. All
            // rows at those keys are deleted, which can cover more than one round.
            var (seatResult, seatTemplate) = BuildParticipationsForSeat(
                context,
                queryCache,
                sectionId,
                sectionProps.WinnersType,
                item);

            if (seatResult != CommunicationResult.Success)
            {
                return PlayerWriteResult.Failure(seatResult);
            }

            var seatKeys = seatTemplate
                .Select(seat => (seat.TableNumber, seat.RoundNumber, seat.Position))
                .ToHashSet();

            // The section filter runs in the database. After AsEnumerable, the tuple match against
            // the in-memory key set runs on the client.
            var participationsToDelete = context.Participations
                .Where(p => p.SectionId == sectionId)
                .AsEnumerable()
                .Where(p => seatKeys.Contains((p.TableNumber, p.RoundNumber, p.Position)))
                .ToList();

            context.Participations.RemoveRange(participationsToDelete);

            context.SaveChanges();

			NameLogger.Debug(callString + $": {participationsToDelete.Count} participation(s) removed.");

			// Each model takes the deleted row's own PlayerNumber, so the result names who was
			// removed rather than the number sent in the item.
			var models = participationsToDelete
                .Select(p => BM3EntityToModelConverter.ConvertParticipation(p, item.SectionLetters, p.PlayerNumber))
                .ToList();
            return PlayerWriteResult.From(CommunicationResult.Success, models);
        }
        catch (Exception ex)
        {
            CompositeErrorLogger.Error(ex);
            return PlayerWriteResult.Failure(CommunicationResult.Error);
        }
    }

    /// <summary>
    /// Sets or updates Participation records in the database for a set of SetPlayerDataEventQueueItems.
    /// </summary>
    List<(SetPlayerDataEventQueueItem item, PlayerWriteResult result)> IBwsWriter.HandlePlayerEventQueueItems(IReadOnlyList<SetPlayerDataEventQueueItem> items)
    {
        var results = new List<(SetPlayerDataEventQueueItem item, PlayerWriteResult result)>();

        // An empty batch returns an empty list without opening a context.
        if (!items.Any())
        {
            return results;
        }

        try
        {
            using BcsSqLiteDataContext context = new();
            // One context and one cache are shared by every item, so all items write through the
            // same change tracker.
            var queryCache = new SetPlayerQueryCache();

            var coreResults = new List<(SetPlayerDataEventQueueItem item, CommunicationResult result, List<Participation> participations)>();
            foreach (var item in items)
            {
                var (result, participations) = HandleSetPlayerCore(
                    context,
                    queryCache,
                    $"SqLite.{nameof(IBwsWriter.HandlePlayerEventQueueItems)}({item})",
                    item,
                    (ctx, playerNumber) => ResolvePlayerForSetPlayerData(ctx, item, playerNumber));
                // Item results are only collected here; nothing is committed until the single bulk
                // write below.
                coreResults.Add((item, result, participations));
            }

            var allParticipations = coreResults
                .Where(wr => wr.result == CommunicationResult.Success)
                .SelectMany(wr => wr.participations)
                .ToList();

            // When no item produced participations, the bulk step is skipped and counts as
            // successful.
            var bulkOk = !allParticipations.Any() ||
                         TryBulkInsertOrUpdate(context, allParticipations).success;

            foreach (var (item, result, participations) in coreResults)
            {
                // If the bulk write fails, every item that succeeded on its own is reported as
                // Failed. Items that had already failed keep their own result.
                if (result == CommunicationResult.Success && !bulkOk)
                {
                    results.Add((item, PlayerWriteResult.Failure(CommunicationResult.Failed)));
                    continue;
                }

                results.Add((
                    item,
                    PlayerWriteResult.From(
                        result,
                        participations.Select(p => BM3EntityToModelConverter.ConvertParticipation(p, item.SectionLetters, item.PlayerNumber)).ToList())));
            }

            return results;
        }
        catch (Exception ex)
        {
            CompositeErrorLogger.Error(ex);
            // An exception anywhere in the batch marks every input item as Error, and any per-item
            // outcomes are discarded.
            return items.Select(item => (item, PlayerWriteResult.Failure(CommunicationResult.Error))).ToList();
        }
    }
    #endregion
}
