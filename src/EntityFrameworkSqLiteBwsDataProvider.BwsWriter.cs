/*
 * Validates, stores and reads back board results, section settings and player data through an
 * Entity Framework SQLite context that the caller passes to every method. StoreBoardResults checks
 * a batch of results before handing it to a bulk insert-or-update, while UpdateBoardResults saves
 * them through change tracking. GetTwinnedResults loads a set of sections' results and can attach
 * each result's counterpart from the mate board. CreateTwinnedResults then pairs each board's
 * North-South and East-West results. Known players are kept in their own table keyed by player
 * number, and guest numbers starting with "*" are never stored or returned.
 */
using System.Data;
using BellaLin.Quavovio3.Infrastructure.Extensions;
using BellaLin.Quavovio3.Infrastructure.Models;
using BellaLin.Framework.Net5.Extensions;
using BM3Infrastructure;
using BM3Infrastructure.Enums;
using BellaLin.Quavovio.EfSqLiteDataProvider.Context;
using BellaLin.Quavovio.EfSqLiteDataProvider.Entities;
using BellaLin.Framework;
using BellaLin.Framework.Net5.Logging;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SQLitePCL;
using BellaLin.Quavovio3.Infrastructure.Interfaces;
using EFCore.BulkExtensions;

namespace BellaLin.Quavovio.EfSqLiteDataProvider;

public partial class EntityFrameworkSqLiteBwsDataProvider
{
    /// <summary>
    /// Returns false and writes nothing when validation fails. Returns true once the bulk write has
    /// run, even if fewer rows were inserted than were passed in.
    /// </summary>
    protected bool StoreBoardResults(BcsSqLiteDataContext context, IEnumerable<BoardResult> boardResults)
    {
        // One deleted result rejects the whole batch before any grouping is done.
        var toBeDeletedBoardResults = boardResults.Where(br => br.IsDeleted);
        if (toBeDeletedBoardResults.Any())
        {
            var badEntityStr = string.Join("; ",
                toBeDeletedBoardResults.Select(br => $"({br.SectionId}-{br.TableNumber}-{br.RoundNumber}-{br.BoardNumber})"));
            CompositeErrorLogger.Warn(
                $"THe boards {badEntityStr} are deleted. They may not be passed to StoreBoardResults");
            return false;
        }
        // Despite its name, this holds every group of results, one per section/table/round/board
        // key, and not only the duplicated ones.
        var duplicateBoardResults = boardResults
                                    .GroupBy(br => (br.SectionId, br.TableNumber, br.RoundNumber, br.BoardNumber))
                                    .ToList()
        ;
        // Each key needs exactly two results. A board with only its North-South result gives a
        // count of 1, and one with three results gives 3, and either case rejects the batch.
        var badGroupings = duplicateBoardResults
            .Where(gr => gr.Count() != 2)
            .ToList()
            ;
        if (badGroupings.Any())
        {
            var badGroupingStr = string.Join("; ",
                badGroupings.Select(gr => gr.Key).Select(key => $"({key.SectionId}-{key.TableNumber}-{key.RoundNumber}-{key.BoardNumber})"));
            CompositeErrorLogger.Warn($"Invalid boardresults " +
                                      $"{badGroupingStr}.{Environment.NewLine}" +
                                      $"For each result there must be a NorthSouth and an EastWest result.");
            return false;
        }
        // Every result in a group must be NorthSouth or EastWest, or its side's name must be
        // "Pair" followed by an index from 0 to PairsPerTable - 1. For example, "Pair2" yields
        // "2", which is 2. This check does not require one result of each side.
        var badScoringSettings = duplicateBoardResults.Where(
                gr => !gr.All(e =>
                    e.ScoringSide is B3I_ScoringSide.NorthSouth or B3I_ScoringSide.EastWest ||
                    e.ScoringSide.ToString().StartsWith("Pair") &&
                    e.ScoringSide.ToString()[4..].AsInteger().Between(0, Constants.PairsPerTable - 1)
                )
            );
        if (badScoringSettings.Any())
        {
            var badGroupingStr = string.Join("; ",
                badScoringSettings.Select(gr => gr.Key).Select(key => $"({key.SectionId}-{key.TableNumber}-{key.RoundNumber}-{key.BoardNumber})"));
            CompositeErrorLogger.Warn($"Invalid boardresults " +
                                      $"{badGroupingStr}.{Environment.NewLine}" +
                                      $"For each result there must be a NorthSouth and an EastWest result.");
            return false;
        }
        // Only the inserted count from the tuple is used. A shortfall is logged as a warning and
        // does not turn the result into false.
        var (_, ins) = TryBulkInsertOrUpdate(context, boardResults);
        if (ins < boardResults.Count())
        {
            CompositeErrorLogger.Warn($"Of {boardResults.Count()} boardResults only {ins} could be inserted.");
        }

        return true;
    }
    
    /// <summary>
    /// UpdateRange marks all the given entities as modified and SaveChanges writes them in one
    /// call. Any exception is logged and reported as false.
    /// </summary>
    protected bool UpdateBoardResults(BcsSqLiteDataContext context, IEnumerable<BoardResult> boardResults)
    {
        try
        {
            _performanceLogger.Start();
            context.UpdateRange(boardResults);
            context.SaveChanges();
            return true;
        }
        catch (Exception e)
        {
            CompositeErrorLogger.Error(e);
            return false;
        }
        finally
        {
            // This runs in finally, so the timing is recorded whether the save succeeded or threw.
            _performanceLogger.Stop("UpdateBoardResults", null, "EntityFrameworkSqLiteBwsDataProvider");
        }
    }

    /// <summary>
    /// Each loaded result's section id must appear exactly once in sectionIds, or the Single call
    /// in the conversion loop throws.
    /// </summary>
    protected List<TwinnedBoardResult> GetTwinnedResults(BcsSqLiteDataContext context,
        IEnumerable<(int sectionId, string sectionLetter)> sectionIds,
        bool includeComparableResults)
    {
        var ids = sectionIds.Select(t => t.sectionId).ToList();
        List<BoardResult> entities;
        // Keyed by a result's full identity, including its scoring side. Each value is the mate
        // board's result for the opposite side.
        var opponentBoardResults = new Dictionary<(int sectionId, int tableId, int roundId, int boardId, B3I_ScoringSide scoringSide), BoardResult>();
        // The section-letter mapping is queried only when comparable results are requested,
        // because only that branch reads it.
        var sectionLettersById = includeComparableResults ? GetSectionIdToLettersMappingForScoringGroups(context, _currentEventGuid) : null;
        if (includeComparableResults)
        {
            entities = [];
            // Eager-loads the boards, their results and the mate boards' results in one query, so
            // the loop below makes no further database calls.
            var tmpBoards = context.Boards
                                    .Include(brd => brd.MatesBoard)
                                    .ThenInclude(mb => mb!.BoardResults)
                                    .Include(brs => brs.BoardResults)
                                    .Where(brd => ids.Contains(brd.SectionId))
                                    .ToList()
                ;
            foreach (var board in tmpBoards)
            {
                entities.AddRange(board.BoardResults);
                if (board.MatesBoard != null)
                {
                    foreach (var result in board.BoardResults)
                    {
                        var opponentsResult = board.MatesBoard.BoardResults
                                                   .SingleOrDefault(br => br.ScoringSide == result.ScoringSide.Opposite());
                        if (opponentsResult != null)
                        {
                            var resultKey = (result.SectionId, result.TableNumber, result.RoundNumber, result.BoardNumber, result.ScoringSide);
                            // Dictionary.Add throws on a repeated key, which happens if a board
                            // has two results with the same scoring side.
                            opponentBoardResults.Add(resultKey, opponentsResult);
                        }
                    }
                }
            }
        }
        else
        {
            // Without comparables, a plain filtered query on results is enough.
            entities = context.BoardResults
                               .Where(br => ids.Contains(br.SectionId))
                               .ToList();
        }
        

        var models = new List<BoardResultModel>();
        foreach (var boardResultEntity in entities)
        {
            var sectionLetter = sectionIds.Single(t => t.sectionId == boardResultEntity.SectionId).sectionLetter;
            var boardResultModel = BM3EntityToModelConverter.ConvertBoardResult(boardResultEntity, sectionLetter);
            if (includeComparableResults)
            {
                // A null lookup leaves this model without a comparable result.
                var opponentsResultEntity = opponentBoardResults
                    .SafeGet((boardResultEntity.SectionId, boardResultEntity.TableNumber,
                              boardResultEntity.RoundNumber, boardResultEntity.BoardNumber,
                              boardResultEntity.ScoringSide
                             ));
                if (opponentsResultEntity != null)
                {
                    // The mate board's section may lie outside sectionIds, so its letters come from the event.
                    var otherSectionLetter = sectionLettersById[opponentsResultEntity.SectionId];
                    var opponentsModel =
                        BM3EntityToModelConverter.ConvertBoardResult(opponentsResultEntity, otherSectionLetter);
                    boardResultModel.CoupleWithComparableResult(opponentsModel);
                }
            }
            models.Add(boardResultModel);
        }
        // Pairing into North-South/East-West twins happens only after every entity has been
        // converted and, where possible, coupled with its comparable.
        return CreateTwinnedResults(models);
    }

    /// <summary>
    /// Groups the models by section letter, table, round and board. A group that does not hold
    /// exactly two results is logged and left out of the output.
    /// </summary>
    private List<TwinnedBoardResult> CreateTwinnedResults(List<BoardResultModel>  boardResultModels)
    {
        var duplicateBoardResults = boardResultModels
                                    .GroupBy(br => new { br.SectionLetterId, br.TableNumberId, br.RoundId, br.BoardId })
                                    .ToList()
            ;
        var twinnedResults = new List<TwinnedBoardResult>();
        foreach (var group in duplicateBoardResults)
        {
            if (group.Count() != 2)
            {
                CompositeErrorLogger.Warn($"For group {group.Key} there were {group.Count()} results rather than the expected amount of two.");
            }
            else
            {
                // Single throws if a group of two does not hold exactly one NorthSouth and one
                // EastWest result, for example two NorthSouth entries.
                var northSouthResult = group.Single(gr => gr.ScoringSide == B3I_ScoringSide.NorthSouth);
                var eastWestResult = group.Single(gr => gr.ScoringSide == B3I_ScoringSide.EastWest);
                BoardResultListModel.CoupleOpponents(northSouthResult, eastWestResult);
                var twinnedResult = new TwinnedBoardResult(northSouthResult, eastWestResult);
                twinnedResults.Add(twinnedResult);
            }
        }

        return twinnedResults;
    }

    protected Dictionary<string, string> GetSettings(BcsSqLiteDataContext context, int sectionId, IEnumerable<string> keys)
    {
        try
        {
            // Keys missing from the table are simply absent from the result. ToList runs the query
            // before the dictionary is built in memory.
            var settings = context.SectionQuavovioSettings.Where(setting =>
                                        setting.SectionId == sectionId && keys.Contains(setting.SettingKey))
                                  .ToList()
                                  .ToDictionary(setting => setting.SettingKey, setting => setting.SettingValue)
                ;
            return settings;
        }
        catch (Exception exc)
        {
            // A repeated SettingKey for the section makes ToDictionary throw. That lands here, and
            // the caller gets an empty dictionary instead of partial settings.
            CompositeErrorLogger?.Error(exc);
            return new Dictionary<string, string>();
        }
    }

    /// <summary>
    /// Looks up a player by (SessionGuid, PlayerNumber).
    /// </summary>
    protected Player? GetPlayerIfExists(BcsSqLiteDataContext context, string sessionGuid, string playerNumber)
    {
        // If several rows match, whichever row the query returns first is used, since no ordering
        // is applied.
        return context.Players
            .FirstOrDefault(p => p.SessionGuid == sessionGuid && p.PlayerNumber == playerNumber);
    }

    /// <summary>
    /// Writes one row to the KnownPlayers table if the player has name data
    /// and is not a guest. Skips guest numbers (starting with "*") and entries with no
    /// first or last name. Updates the name/country if the player number already exists.
    /// </summary>
    protected void UpsertKnownPlayer(BcsSqLiteDataContext context, Player? player)
    {
        if (player is null)
        {
            return;
        }

        // A null player number becomes empty and is skipped by the whitespace check.
        var playerNumber = player.PlayerNumber ?? "";
        if (playerNumber.IsNullOrWhiteSpace() || playerNumber.StartsWith("*"))
        {
            return;
        }

        var firstName = player.FirstName ?? "";
        var lastName  = player.LastName ?? "";
        // Only a name that is blank in both parts is skipped. First name "Ann" with an empty last
        // name is still stored.
        if ((firstName + lastName).IsNullOrWhiteSpace())
        {
            return;
        }

        var country = player.CountryCode ?? "";

        // The lookup is by player number alone, so one row serves that number across all sessions.
        var existing = context.KnownPlayers.FirstOrDefault(p => p.PlayerNumber == playerNumber);
        if (existing is null)
        {
            context.KnownPlayers.Add(new KnownPlayer
            {
                PlayerNumber = playerNumber,
                FirstName    = firstName,
                LastName     = lastName,
                CountryCode  = country,
                Source       = player.Source
            });
            // Each upsert saves immediately rather than batching with other pending changes.
            context.SaveChanges();
        }
        else if (existing.FirstName != firstName || existing.LastName != lastName || existing.CountryCode != country)
        {
            existing.FirstName   = firstName;
            existing.LastName    = lastName;
            existing.CountryCode = country;
            existing.Source      = player.Source;
            context.SaveChanges();
        }
    }

    /// <summary>
    /// Looks up a known player in the KnownPlayers table.
    /// Returns null for guest numbers (starting with "*") or unknown players.
    /// </summary>
    protected PlayerModel? GetKnownPlayer(BcsSqLiteDataContext context, string playerNumber)
    {
        if (playerNumber.IsNullOrWhiteSpace() || playerNumber.StartsWith("*"))
        {
            return null;
        }

        var kp = context.KnownPlayers.FirstOrDefault(p => p.PlayerNumber == playerNumber);
        if (kp is null)
        {
            return null;
        }

        // Builds a new model from the stored row, using the number and source from the constructor
        // and the name and country as properties.
        return new PlayerModel(kp.PlayerNumber, kp.Source)
        {
            FirstName   = kp.FirstName,
            LastName    = kp.LastName,
            CountryCode = kp.CountryCode,
        };
    }

    /// <summary>
    /// Concatenates the players of each of the event's sessions into one list, passing the optional
    /// number filter to each session query. Nothing is de-duplicated across sessions.
    /// </summary>
    protected List<Player> GetPlayersForEvent(BcsSqLiteDataContext context, string eventGuid, IEnumerable<string>? playerNumbers = null)
    {
        return GetSessionGuidsForEvent(context, eventGuid)
               .SelectMany(sessionGuid => GetPlayersForSession(context, sessionGuid, playerNumbers))
               .ToList()
            ;
    }
    
    
}
