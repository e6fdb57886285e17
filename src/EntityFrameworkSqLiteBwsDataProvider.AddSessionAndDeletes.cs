/*
 * Adds a session's tables, rounds and boards to the SQLite store through EF Core and removes
 * players, hand records, rounds, sections, tables and empty scoring groups. Most interface methods
 * open their own BcsSqLiteDataContext, log the call through DebugLogger and catch exceptions,
 * logging them and returning false, null, an empty list or an error code instead of throwing.
 * Player, hand record and scoring group operations are all limited to the event in
 * _currentEventGuid. AddTablesAndRounds saves tables, quavovios and rounds before boards.
 * CreateCombiSectionCouplings only sets links on entities in memory, so a later save is needed for
 * them to persist.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using BellaLin.Quavovio.EfSqLiteDataProvider.Context;
using BellaLin.Quavovio.EfSqLiteDataProvider.Entities;
using BellaLin.Quavovio.DataConnectorClasses.SharedDTO;
using BM3Infrastructure.Enums;
using BellaLin.Quavovio3.Infrastructure.Interfaces;
using BellaLin.Quavovio3.Infrastructure.Models;
using BellaLin.Framework.Net5.Extensions;
using BellaLin.Quavovio3.DapperGeneralSupport;
using EFCore.BulkExtensions;
using Microsoft.EntityFrameworkCore;

namespace BellaLin.Quavovio.EfSqLiteDataProvider;

public partial class EntityFrameworkSqLiteBwsDataProvider : IBwsReader, IBwsWriter, ITableManagement, IManageLocalEvents, IEventManagement
{
    #region Private methods

    #region PR/AD

    /// <summary>
    /// Points the north-south and east-west member sections of a combi section back at it. Single
    /// throws if no section, or more than one, has the combi letters. An empty pair letter skips
    /// that side.
    /// </summary>
    private void CreateCombiSectionCouplings(List<Section> allSectionEntities, SectionDTO combiSectionDto)
    {
        if (!combiSectionDto.NorthSouthPairSectionLetters.IsNullOrEmpty())
        {
            var combiSection = allSectionEntities.Single(section => section.Letters == combiSectionDto.Letters);
            var nsSection = allSectionEntities.SingleOrDefault(entity => entity.Letters == combiSectionDto.NorthSouthPairSectionLetters);
            // A missing north-south section is skipped; the east-west link is still made.
            if (nsSection is not null) nsSection.NorthSouthPairsCombiSection = combiSection;
        }
        if (!combiSectionDto.EastWestPairSectionLetters.IsNullOrEmpty())
        {
            var combiSection = allSectionEntities.Single(section => section.Letters == combiSectionDto.Letters);
            var ewSection = allSectionEntities.SingleOrDefault(entity => entity.Letters == combiSectionDto.EastWestPairSectionLetters);
            // A missing east-west section ends the method; nothing follows this block, so only the
            // east-west link is lost.
            if (ewSection is null) return;
            ewSection.EastWestPairsCombiSection = combiSection;
        }
    }

    /// <summary>
    /// Adds every table of each section, one north-south quavovio per table and all rounds with
    /// their boards. Section DTOs are looked up by letters, so every section entity needs a
    /// matching key in sectionDtosDic or the lookup throws.
    /// </summary>
    private (bool tablesAddedSuccess, List<BridgeTable> brdTableEntities) AddTablesAndRounds(BcsSqLiteDataContext context, IEnumerable<Section> sectionEntities, Dictionary<string, SectionDTO> sectionDtosDic, Dictionary<string, int> sectionMappings)
    {
        DebugLogger.Debug("EntityFrameworkSqLiteBwsDataProvider.AddTablesAndRounds()");
        // Rounds are gathered across every section and table so that they can be added and saved
        // together in one call.
        var rndEntities = new List<Round>();
        List<BridgeTable> brdTableEntities = [];

        // Becomes true as soon as any round anywhere names a mates table in a section with a
        // positive mapped id. It decides how the boards are written later.
        bool tablesAddedSucccess = false;
        foreach (var sectionEntity in sectionEntities)
        {
            var tables = sectionDtosDic[sectionEntity.Letters].Tables;
            foreach (var tbl in tables)
            {
                var tableEntity = new BridgeTable(tbl, sectionEntity.Id);
                brdTableEntities.Add(tableEntity);

                // Each table gets exactly one quavovio here, always for the NorthSouth direction.
                tableEntity.Quavovios.Add(new Entities.Quavovio(tbl, sectionEntity.Id, BM3Infrastructure.Enums.B3I_Direction.NorthSouth));

                foreach (var round in tbl.Rounds)
                {
                    RoundDTO? moveTableDto = null;
                    var moveTableSectionId = 0;
                    if (!round.MatesTableSectionLetters.IsNullOrEmpty())
                    {
                        // Only a positive id from sectionMappings counts as a known section.
                        // Otherwise the round is built without mates-table data, as if no letters
                        // were given.
                        moveTableSectionId = sectionMappings.SafeGet(round.MatesTableSectionLetters);
                        if (moveTableSectionId > 0)
                        {
                            tablesAddedSucccess = true;
                            // The mates table is described by a small RoundDTO holding only its
                            // table and round numbers, passed with the mapped section id.
                            moveTableDto = new RoundDTO { TableNumber = round.MatesTableTableNumber, RoundNumber = round.MatesTableRoundNumber };
                        }
                    }

                    Round rndEntity = moveTableDto is not null ? new Round(round, sectionEntity.Id, (moveTableDto, moveTableSectionId)) : new Round(round, sectionEntity.Id);
                    rndEntities.Add(rndEntity);
                } //for round
            } //for tables
        } //for sectionletters

        // Boards are pulled off their rounds before the rounds are saved, so the first save writes
        // only tables, quavovios and rounds; the boards are inserted separately afterwards.
        var boardEntities = rndEntities.SelectMany(rnd => rnd.Boards).ToList();
        foreach (var rnd in rndEntities)
        {
            rnd.Boards.Clear();
        }

        context.BridgeTables.AddRange(brdTableEntities);
        context.Rounds.AddRange(rndEntities);

        // A failed save is logged and reported as false; the boards are then not written.
        try { context.SaveChanges(); }
        catch (Exception ex) { CompositeErrorLogger.Error(ex); return (false, brdTableEntities); }

        if (tablesAddedSucccess)
        {
            // Mates case: boards are bulk-inserted as the clones GetMatelessClone returns, then
            // the original board entities are bulk-updated. The originals therefore write whatever
            // the clones leave out. These bulk calls are outside any try, so their exceptions
            // reach the caller.
            var brdEntitiesMatesless = boardEntities.Select(brd => brd.GetMatelessClone()).ToList();
            context.BulkInsert(brdEntitiesMatesless);
            context.BulkUpdate(boardEntities);
        }
        else
        {
            // Without any mates link, boards go through the change tracker and a second
            // SaveChanges.
            context.Boards.AddRange(boardEntities);
            try { context.SaveChanges(); }
            catch (Exception ex) { CompositeErrorLogger.Error(ex); return (false, brdTableEntities); }
        }

        return (true, brdTableEntities);
    }
    #endregion
    #endregion

    #region Interface implementations

    #region IBwsWriter

    /// <summary>
    /// Delegates to CreateEvent with a one-element session list and false as its second argument.
    /// CreateEvent's result is returned unchanged, and no exception handling happens here.
    /// </summary>
    bool IBwsWriter.AddSession(AddSessionDTO addSessionDto)
    {
        DebugLogger.Debug($"{nameof(IBwsWriter.AddSession)}(eventGuid: {addSessionDto.EventGuid}, sessionGuid: {addSessionDto.Session.SessionGuid}, ");

        return CreateEvent([addSessionDto.Session], false, addSessionDto.PlayerData, addSessionDto.Participations, addSessionDto.Handrecords
            , addSessionDto.Quavovio2Settings, addSessionDto.Quavovio3Settings);
    }

    /// <summary>
    /// Returns null both when the external source has no such player and when anything throws.
    /// Callers cannot tell these cases apart.
    /// </summary>
    PlayerModel? IBwsWriter.CopyExternalPlayer(int playerId)
    {
        DebugLogger.Debug($"{nameof(IBwsWriter.CopyExternalPlayer)}({playerId})");

        try
        {
            var expPlayer = _externalPlayerDataCommunicator.GetPlayer(playerId);
            if (expPlayer is null) return null;

            using var context = new BcsSqLiteDataContext();
            var player = new Player(expPlayer);
            // The Player built from the external model is inserted or updated by key in one bulk
            // call. The method returns the external model, not the stored entity.
            context.BulkInsertOrUpdate(new List<Player> { player });
            return expPlayer;
        }
        catch (Exception exception)
        {
            CompositeErrorLogger.Error(exception);
            return null;
        }
    }

    /// <summary>
    /// Replaces all players of the current event with the external list. The delete and the bulk
    /// insert share one transaction, so if the insert fails the old players stay.
    /// </summary>
    List<PlayerModel> IBwsWriter.CopyExternalPlayers()
    {
        DebugLogger.Debug($"{nameof(IBwsWriter.CopyExternalPlayers)}()");

        try
        {
            // When external player data is switched off, an empty list comes back and the database
            // is left untouched.
            if (!_useExternalPlayerData.Invoke()) return new ();
                var expPlayers = GetExternalPlayers();
                var models = expPlayers.Select(p => new Player
                    {
                        SessionGuid = _currentEventGuid
                        ,PlayerNumber = p.PlayerNumberId
                        ,LastName = p.LastName
                        ,FirstName = p.FirstName
                        ,CountryCode = p.CountryCode
                    })
                    .ToList();

                using var context = new BcsSqLiteDataContext();
                using var transaction = context.Database.BeginTransaction();
                context.Players.RemoveRange(context.Players.Where(p => p.SessionGuid == _currentEventGuid));
                // SaveChanges runs the delete inside the open transaction before the bulk insert,
                // so removed rows and new rows cannot collide.
                context.SaveChanges();
                context.BulkInsert(models);
                // If anything throws before Commit, the transaction is disposed uncommitted and
                // rolled back. The catch then returns an empty list.
                transaction.Commit();
                return expPlayers;
                
        }
        catch (Exception exception)
        {
            CompositeErrorLogger.Error(exception);
            return new List<PlayerModel>();
        }
    }

    void IBwsWriter.DeleteHandrecords()
    {
        DebugLogger.Debug($"{nameof(IBwsWriter.DeleteHandrecords)}()");
        try
        {
            using BcsSqLiteDataContext context = new BcsSqLiteDataContext();
            // ExecuteDelete issues one DELETE statement directly, without loading the hand
            // records. A failure is only logged, and the caller gets no result.
            context.Handrecords.Where(hr => hr.ScoringGroupEventGuid == _currentEventGuid).ExecuteDelete();
        }
        catch (Exception exception)
        {
            CompositeErrorLogger.Error(exception);
        }
    }

    CommunicationResult IBwsWriter.DeleteRoundData(string sectionLetters, int? tableNumber, int? startingFromRound, bool deleteSubsequentRounds)
    {
        DebugLogger.Debug($"{nameof(IBwsWriter.DeleteRoundData)}(" +
                  $"{nameof(sectionLetters)}: {sectionLetters},{nameof(tableNumber)}: {tableNumber}, {nameof(startingFromRound)}: {startingFromRound}," +
                  $"{nameof(deleteSubsequentRounds)}: {deleteSubsequentRounds})");

        try
        {
            int sectionId;
            using var context = new BcsSqLiteDataContext();
            // A returned id of 0 is treated as an unknown section letter.
            sectionId = GetSectionIdForLetter(context, sectionLetters);
            if (sectionId == 0) return CommunicationResult.SectionLetterNotFound;

            var roundsQuery = context.Rounds.Where(round => round.SectionId == sectionId);

            if (tableNumber.HasValue) //Without a table number, all rounds of the section are deleted.
            {
                roundsQuery = roundsQuery.Where(round => round.TableNumber == tableNumber);
                // A starting round only narrows the query when a table number is given. Example:
                // table 3, round 4, deleteSubsequentRounds true deletes rounds 4, 5 and later of
                // table 3; with false, only round 4.
                if (startingFromRound.HasValue)
                {
                    if (deleteSubsequentRounds)
                        roundsQuery = roundsQuery.Where(round => round.RoundNumber >= startingFromRound);
                    else roundsQuery = roundsQuery.Where(round => round.RoundNumber == startingFromRound);
                }
            }

            // Runs as a single DELETE against the database, bypassing the change tracker. Success
            // is returned even when no row matched.
            roundsQuery.ExecuteDelete();

            return CommunicationResult.Success;
        }
        catch (Exception exception)
        {
            CompositeErrorLogger.Error(exception);
            return CommunicationResult.GeneralException;
        }
    }

    bool IBwsWriter.DeleteOrphanedScoringGroup(int scoringGroupId)
    {
        DebugLogger.Debug($"{nameof(IBwsWriter.DeleteOrphanedScoringGroup)}({scoringGroupId})");

        try
        {
            using var context = new BcsSqLiteDataContext();
            // The parameter is compared with ScoringGroupNumber. The group is removed only when it
            // belongs to the current event and has no sections; any other case returns false.
            var scoringGroup = context.ScoringGroups.Where(scoringGroup => scoringGroup.EventGuid == _currentEventGuid && scoringGroup.ScoringGroupNumber == scoringGroupId
                                    && !scoringGroup.Sections.Any()).FirstOrDefault();
            if (scoringGroup == null) return false;
            context.ScoringGroups.Remove(scoringGroup);
            context.SaveChanges();
            return true;
        }
        catch (Exception exception)
        {
            CompositeErrorLogger.Error(exception);
            return false;
        }
    }

    CommunicationResult IBwsWriter.DeleteSection(string sectionLetters)
    {
        DebugLogger.Debug($"{nameof(IBwsWriter.DeleteSection)}({sectionLetters})");

        try
        {
            int sectionId;
            using var context = new BcsSqLiteDataContext();
            sectionId = GetSectionIdForLetter(context, sectionLetters);
            if (sectionId == 0) return CommunicationResult.SectionLetterNotFound;

            // A second lookup by id loads the tracked entity that Remove needs. If it is missing,
            // the result is also SectionLetterNotFound.
            var section = context.Sections.FirstOrDefault(section => section.Id == sectionId);
            if (section == null) return CommunicationResult.SectionLetterNotFound;

            context.Sections.Remove(section);
            context.SaveChanges();
            return CommunicationResult.Success;
        }
        catch (Exception exception)
        {
            CompositeErrorLogger.Error(exception);
            return CommunicationResult.GeneralException;
        }
    }

    CommunicationResult IBwsWriter.DeleteTables(string sectionLetters, IEnumerable<int> tableNumbers)
    {
        DebugLogger.Debug($"{nameof(IBwsWriter.DeleteTables)}({sectionLetters},{nameof(tableNumbers)}: {String.Join(",", tableNumbers)})");

        int sectionId;
        try
        {
            using var context = new BcsSqLiteDataContext();
            sectionId = GetSectionIdForLetter(context, sectionLetters);
            if (sectionId == 0) return CommunicationResult.SectionLetterNotFound;

            // Table numbers become an IN filter. Numbers with no matching table are ignored, and
            // an empty list deletes nothing but still returns Success.
            var tables = context.BridgeTables.Where(t => t.SectionId == sectionId && tableNumbers.Contains(t.TableNumber));
            context.BridgeTables.RemoveRange(tables);
            context.SaveChanges();
            return CommunicationResult.Success;
        }
        catch (Exception exception)
        {
            CompositeErrorLogger.Error(exception);
            return CommunicationResult.GeneralException;
        }
    }

    #endregion

    #region ITableManagement

    /// <summary>
    /// Same filtering as DeleteTables, but the results map to ResultCode and the save is awaited.
    /// The section lookup itself stays synchronous.
    /// </summary>
    async Task<BM3Infrastructure.Enums.ResultCode> ITableManagement.DeleteTablesAsync(string sectionLetters, IEnumerable<int> tableNumbers)
        {
            DebugLogger.Debug($"{nameof(ITableManagement.DeleteTablesAsync)}({sectionLetters},{nameof(tableNumbers)}: {String.Join(",", tableNumbers)})");

            int sectionId;
            try
            {
                using var context = new BcsSqLiteDataContext();
                sectionId = GetSectionIdForLetter(context, sectionLetters);
                if (sectionId == 0) return BM3Infrastructure.Enums.ResultCode.E2InvalidSection;

                var tables = context.BridgeTables.Where(t => t.SectionId == sectionId && tableNumbers.Contains(t.TableNumber));
                context.BridgeTables.RemoveRange(tables);
                await context.SaveChangesAsync();
                return BM3Infrastructure.Enums.ResultCode.OK;
            }
            catch (Exception exception)
            {
                CompositeErrorLogger.Error(exception);
                return BM3Infrastructure.Enums.ResultCode.E3Exception;
            }
    }

    #endregion

        #endregion

#region Used methods

/// <summary>
/// Starts the performance logger inside try; the finally block stops it under this method's and
/// class's names even when Start throws.
/// </summary>
private void Template()
{
    try
    {
        _performanceLogger.Start();
    }
    catch (Exception exception)
    {
        CompositeErrorLogger.Error(exception);
    }
    finally
    {
        this._performanceLogger.Stop(nameof(Template), null, nameof(EntityFrameworkSqLiteBwsDataProvider));
    }
}
#endregion
}
