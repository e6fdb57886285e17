/*
 * Applies queued events to the SQLite database and provides helpers for section and session
 * lookups. Each handler opens its own short-lived BcsSqLiteDataContext. The handlers swap seated
 * players within a scoring side, insert, update or delete a board's hand record, and record a TD
 * call at most once per open table and round. They return Acknowledged on success or a tolerated
 * no-op, NotAcknowledged when the section or seats cannot be resolved, and AnotherError after
 * logging a caught exception. Section letters are resolved against _currentEventGuid, so that
 * field must name the current event before any handler runs.
 */
using BM3Infrastructure.Enums;
using BellaLin.Quavovio.EfSqLiteDataProvider.Context;
using BellaLin.Quavovio.EfSqLiteDataProvider.Entities;
using BellaLin.Quavovio3.Infrastructure.Extensions;
using BellaLin.Quavovio3.Infrastructure.Interfaces;
using BellaLin.Quavovio3.Infrastructure.Models.EventQueue;
using BellaLin.Framework.Net5.Extensions;
using EFCore.BulkExtensions;
using Microsoft.EntityFrameworkCore;

namespace BellaLin.Quavovio.EfSqLiteDataProvider;

public partial class EntityFrameworkSqLiteBwsDataProvider :
    IBwsReader, IBwsWriter, ITableManagement, IManageLocalEvents, IEventManagement
{
    /// <summary>
    /// Moves the one or two players seated on the given side of a table in a round to their
    /// opposite positions, for every participation they have in the session.
    /// </summary>
    protected CommunicationResult HandleSwapPlayersEventQueueItem(SwapPlayersEventQueueItem eventQueueItem)
    {
        var method = $"{nameof(HandleSwapPlayersEventQueueItem)}({eventQueueItem})";
        DebugLogger.Debug(method);
        NameLogger.Debug(method);
        
        try
        {
            using var context = new BcsSqLiteDataContext();
            // The rows are deleted and re-added in two saves; one transaction keeps them if the second fails.
            using var transaction = context.Database.BeginTransaction();
            
            // The code treats a section id of 0 as an unknown section, and the call below already
            // logs a warning for it.
            var sectionId = GetSectionIdForLetter(context, eventQueueItem.SectionLetters);
            if (sectionId == 0)
            {
                return CommunicationResult.NotAcknowledged;
            }

            // Any other side produces two default-valued directions, which the next check rejects
            // when that default is Unknown.
            var positions = eventQueueItem.ScoringSide switch
            {
                B3I_ScoringSide.NorthSouth => [B3I_Direction.North, B3I_Direction.South],
                B3I_ScoringSide.EastWest => [B3I_Direction.East, B3I_Direction.West],
                _ => new B3I_Direction[2]
            };

            if (positions.Any(p => p == B3I_Direction.Unknown))
            {
                return CommunicationResult.NotAcknowledged;
            }
            
            // At most two rows are expected here, one for each seat of the side at this table and
            // round.
            var swappedPlayers = context.Participations
                .Where(participation =>
                    participation.SectionId == sectionId
                    && participation.TableNumber == eventQueueItem.TableNumber
                    && participation.RoundNumber == eventQueueItem.RoundNumber
                    && (participation.Position == positions[0] || participation.Position == positions[1]))
                .ToList();

            // An empty seat pair is logged but still counts as handled.
            if (swappedPlayers.Count == 0)
            {
                CompositeErrorLogger.Warn("No players found to swap at the designated table in round.");
                return CommunicationResult.Acknowledged;
            }

            if (swappedPlayers.Count == 1)
            {
                DebugLogger.Debug($"Found one player to swap: '{swappedPlayers.Single().PlayerNumber}'");
                // All of the player's participations in the session are selected, not just this
                // round, so the player's position changes in every round of the session.
                var participationsOfPlayer = context.Participations
                    .Where(participation =>
                        participation.SessionGuid == eventQueueItem.SessionGuid
                        && participation.PlayerNumber == swappedPlayers.Single().PlayerNumber)
                    .ToList();
                // The removal is saved first. The same entity objects then get new positions and
                // are added again, so the position change happens through a delete followed by an
                // insert rather than an in-place update.
                context.Participations.RemoveRange(participationsOfPlayer);
                context.SaveChanges();

                foreach (var participation in participationsOfPlayer)
                {
                    participation.Position = participation.Position.Opposite();
                }
                
                context.Participations.AddRange(participationsOfPlayer);
                context.SaveChanges();
            }
            else if (swappedPlayers.Count == 2)
            {
                DebugLogger.Debug($"Found two players to swap: {string.Join(" & ", swappedPlayers.Select(p => p.PlayerNumber))}");
                // Both players' rows are loaded in one query. Each row then takes whatever
                // Opposite() returns for its own position.
                var participationsOfPlayers = context.Participations
                    .Where(participation =>
                        participation.SessionGuid == eventQueueItem.SessionGuid
                        && (participation.PlayerNumber == swappedPlayers[0].PlayerNumber
                            || participation.PlayerNumber == swappedPlayers[1].PlayerNumber))
                    .ToList();
                context.Participations.RemoveRange(participationsOfPlayers);
                context.SaveChanges();

                foreach (var participation in participationsOfPlayers)
                {
                    participation.Position = participation.Position.Opposite();
                }

                context.Participations.AddRange(participationsOfPlayers);
                context.SaveChanges();
            }
            else
            {
                // More than two rows for one side is rejected. Nothing has been saved yet, and the
                // transaction is disposed without a commit.
                CompositeErrorLogger.Warn($"Invalid numbe of players to swap ({swappedPlayers.Count})");
                return CommunicationResult.NotAcknowledged;
            }

            // The earlier returns happen before any write, so only this path makes the two save
            // pairs permanent.
            transaction.Commit();
            return CommunicationResult.Acknowledged;
        }
        catch (Exception ex)
        {
            // Disposing the uncommitted transaction on the way out rolls back a delete whose
            // re-insert failed.
            CompositeErrorLogger.Error(ex);
            return CommunicationResult.AnotherError;
        }
    }

    /// <summary>
    /// Inserts or replaces the hand record identified by the current event, scoring group and
    /// board. A null ScoringGroupId makes .Value throw, and that ends in AnotherError.
    /// </summary>
    protected CommunicationResult HandleSetHandrecordEventqueueItem(
        SetHandRecordBoardEventQueueItem setHandRecordEventQueueItem)
    {
        try
        {
            using var context = new BcsSqLiteDataContext();
            
            var handrecord = new Handrecord(_currentEventGuid, setHandRecordEventQueueItem.ScoringGroupId!.Value,
                setHandRecordEventQueueItem.BoardNumber, setHandRecordEventQueueItem.HandRecord);
            
            // Existence is tested through the stored board number being above 0, so a row whose
            // board number is 0 reads as missing and is added instead.
            if (context.Handrecords
                .Where(hr => hr.ScoringGroupEventGuid == _currentEventGuid
                             && hr.ScoringGroupNumber == handrecord.ScoringGroupNumber
                             && hr.BoardNumber == handrecord.BoardNumber)
                .Select(hr => hr.BoardNumber).FirstOrDefault() > 0)
            {
                // Update attaches the newly built, untracked instance and marks it modified, so
                // its values overwrite the stored row.
                context.Handrecords.Update(handrecord);
            }
            else
            {
                context.Handrecords.Add(handrecord);
            }
            
            context.SaveChanges();

            return CommunicationResult.Acknowledged;
        }
        catch (Exception ex)
        {
            CompositeErrorLogger.Error(ex);
            return CommunicationResult.AnotherError;
        }
    }

    protected CommunicationResult HandleDeleteHandrecordEventqueueItem(
        DeleteHandRecordBoardEventQueueItem deleteHandRecordEventQueueItem)
    {
        try
        {
            using var context = new BcsSqLiteDataContext();
            
            // A stub carrying only the event, group and board values is built instead of loading
            // the row, so the delete needs no read first.
            var handrecord = new Handrecord
            {
                ScoringGroupEventGuid = _currentEventGuid,
                ScoringGroupNumber = deleteHandRecordEventQueueItem.ScoringGroupId!.Value,
                BoardNumber = deleteHandRecordEventQueueItem.BoardNumber
            };

            // If no stored row matches the stub's key, EF Core's affected-row check makes
            // SaveChanges throw, and the method returns AnotherError.
            context.Handrecords.Remove(handrecord);
            context.SaveChanges();

            return CommunicationResult.Acknowledged;
        }
        catch (Exception ex)
        {
            CompositeErrorLogger.Error(ex);
            return CommunicationResult.AnotherError;
        }
    }

    /// <summary>
    /// Stores a new Started TD call for the table and round unless one is already open there.
    /// </summary>
    protected CommunicationResult HandleTDCallEventqueueItem(
        CallTDEventQueueItem callTDEventQueueItem)
    {
        try
        {
            using var context = new BcsSqLiteDataContext();

            var sectionId = GetSectionIdForLetter(context, callTDEventQueueItem.SectionLetters);
            if (sectionId == 0)
            {
                return CommunicationResult.NotAcknowledged;
            }
            
            // At most one open call per table and round: an existing call that is still started
            // makes the new one a no-op that is still acknowledged.
            if (context.TdCalls
                .Any(c => c.SectionId == sectionId
                          && c.TableNumber == callTDEventQueueItem.TableNumber
                          && c.RoundNumber == callTDEventQueueItem.RoundNumber
                          && c.Status == TDCallStatus.Started))
            {
                return CommunicationResult.Acknowledged;
            }

            // TimeStamp is stored as its Ticks value, not as a date.
            var tdCall = new TDCall
                {
                    SectionId = sectionId,
                    TableNumber = callTDEventQueueItem.TableNumber,
                    RoundNumber = callTDEventQueueItem.RoundNumber,
                    Direction = callTDEventQueueItem.QuavovioDirection,
                    Timestamp = callTDEventQueueItem.TimeStamp.Ticks,
                    Status = TDCallStatus.Started
                };
            context.TdCalls.Add(tdCall);
            context.SaveChanges();
            
            return CommunicationResult.Acknowledged;
        }
        catch (Exception ex)
        {
            CompositeErrorLogger.Error(ex);
            return CommunicationResult.AnotherError;
        }
    }

    /// <summary>
    /// Tries one bulk upsert. If that throws, it upserts the entities one at a time and counts only
    /// those that succeed. For example, with 10 entities where the bulk call fails and 2 single
    /// calls fail, the result is (false, 8). entities is enumerated more than once, so it must
    /// yield the same items each time.
    /// </summary>
    protected (bool success, int numberOfRecords) TryBulkInsertOrUpdate<TEntity>(
        BcsSqLiteDataContext context, IEnumerable<TEntity> entities) where TEntity : EntityBase
    {
        var nOfRecords = 0;
        bool? success = null;
        
        try
        {
            context.BulkInsertOrUpdate(entities);
            nOfRecords = entities.Count();
            success = true;
        }
        catch (Exception)
        {
            CompositeErrorLogger.Warn($"Bulk insert or update for {entities.Count()} {typeof(TEntity).Name} failed. Proceeding with one by one.");
            
            foreach (var entity in entities)
            {
                try
                {
                    context.BulkInsertOrUpdate([entity]);
                    nOfRecords++;
                }
                catch (Exception innerEx)
                {
                    CompositeErrorLogger.Error(innerEx);
                    success = false;
                }
            }
        }

        // success stays null when the bulk call worked or every single call worked, and null maps
        // to true.
        return (success ?? true, nOfRecords);
    }
    
    /// <summary>
    /// Picks the first session of the event that owns a section with these letters. When none
    /// matches it returns (0, null), and the null-forgiving operator only silences the nullable
    /// warning for that case.
    /// </summary>
    protected (int SessionId, string SessionGuid) GetSessionForSection(BcsSqLiteDataContext context, string eventGuid, string sectionLetters)
    {
        var session = context.Sessions
            .Where(ses => ses.EventGuid == eventGuid
                          && ses.Sections.Any(sct => sct.Letters == sectionLetters))
            .Select(ses => new { ses.Id, ses.SessionGuid })
            .FirstOrDefault();

        return (session?.Id ?? 0, session?.SessionGuid)!;
    }

    /// <summary>
    /// Gathers the sections of all of the event's scoring groups. A null sectionLetters keeps them
    /// all, and a value keeps only the exact matches.
    /// </summary>
    protected List<Section> GetSections(BcsSqLiteDataContext context, string eventGuid, string? sectionLetters = null)
    {
        var query = context.ScoringGroups
            .Where(scoringGroup => scoringGroup.EventGuid == eventGuid)
            .SelectMany(scoringGroup => scoringGroup.Sections, (scoringGroup, section) => section);

        if (sectionLetters != null)
        {
            query = query.Where(section => section.Letters == sectionLetters);
        }

        return query.ToList();
    }

    protected int GetSectionIdForLetter(BcsSqLiteDataContext context, string sectionLetters)
    {
        // Item1 of the mapping entry is the id, and 0 stands for letters that have no entry.
        var sectionId = GetSectionLetterToIdMappingForScoringGroup(context, _currentEventGuid).SafeGet(sectionLetters).Item1;
        if (sectionId == 0)
        {
            CompositeErrorLogger.Warn("No section '" + sectionLetters + "' is known in the database.");
        }
        
        return sectionId;
    }

    protected List<int> GetSectionIdsForLetters(BcsSqLiteDataContext context, IEnumerable<string> sectionLetters)
    {
        var mapping = GetSectionLetterToIdMappingForScoringGroup(context, _currentEventGuid);
        // Ids keep the input order, with 0 in place of each unknown entry. For example, ["A", "Z"]
        // with Z unknown gives [idOfA, 0] and logs the warning below.
        var sectionIds = sectionLetters.Select(letters => mapping.SafeGet(letters).Item1).ToList();
        if (sectionIds.Count(id => id != 0) < sectionLetters.Count())
        {
            CompositeErrorLogger.Warn("Not for alll sections '" + string.Join(", ", sectionLetters) + "' are known in the database.");
        }
        
        return sectionIds;
    }

    /// <summary>
    /// Only logs a warning when the id maps to null or empty letters. The value returned is the
    /// sectionId that was passed in, not the letters.
    /// </summary>
    protected int GetSectionLettersForId(BcsSqLiteDataContext context, int sectionId)
    {
        var sectionLetters = GetSectionIdToLettersMappingForScoringGroups(context, _currentEventGuid);
        if (sectionLetters.SafeGet(sectionId).IsNullOrEmpty())
        {
            CompositeErrorLogger.Warn($"No section with id {sectionId} is known in the database.");
        }

        return sectionId;
    }
}
