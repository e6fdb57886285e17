/*
 * Keeps the sections of the current event in the SQLite store up to date, opening a new data
 * context for each call: it ends hybrid play for a section, sets the keep-alive flag of a section
 * and its Quavovios, and applies a movement update. UpdateMovement maps section letters to ids,
 * then either deletes the section or creates or updates it. It links a new combi section to its
 * source sections, adds missing tables, removes deleted tables and replaces rounds from the lowest
 * updated round on. Finally it restores participations from round one seats that it reads before
 * any rounds are deleted. Section lookups are limited to _currentEventGuid.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using BellaLin.Quavovio.DataConnectorClasses.SharedDTO;
using BellaLin.Quavovio.EfSqLiteDataProvider.Context;
using BellaLin.Quavovio.EfSqLiteDataProvider.Entities;
using BellaLin.Quavovio3.Infrastructure.Interfaces;
using BM3Infrastructure.Enums;
using BellaLin.Framework.Net5.Extensions;
using BellaLin.Framework.Net5.Interfaces;
using BellaLin.Framework.Net5.Logging;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using EntityParticipation =
  BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Participation;

namespace BellaLin.Quavovio.EfSqLiteDataProvider;

public partial class EntityFrameworkSqLiteBwsDataProvider
  : IBwsReader,
    IBwsWriter,
    ITableManagement,
    IManageLocalEvents,
    IEventManagement
{
  /// <summary>
  /// Returns true both when the registration was cleared and when no section matched; false only
  /// means an exception was caught and logged.
  /// </summary>
  async Task<bool> IManageLocalEvents.UnregisterLocalSectionForHybridPlay(
    string sectionLetters)
  {
    DebugLogger
      .Debug($"UnregisterLocalSectionForHybridPlay '({sectionLetters}')");

    try
    {
      await Task.CompletedTask;

      using BcsSqLiteDataContext context = new();
      // SingleOrDefault throws when the letters match more than one section, which ends in the
      // catch below and gives false.
      Section? section =
        GetSections(context, _currentEventGuid, sectionLetters)
          .SingleOrDefault();
      if (section is null)
      {
        // Unknown or deleted section: nothing to unregister.
        return true;
      }

      // Only the tracked entity changes here, so the SaveChanges call that follows is what
      // persists it.
      ClearHybridPlayRegistration(section);
      context.SaveChanges();
      return true;
    }
    catch (Exception e)
    {
      CompositeErrorLogger.Error(e);
      return false;
    }
  }

  /// <summary>
  /// Undoes the hybrid play registration of a section: hybrid play is no
  /// longer on for the section (<c>OnlineSessionGuid</c>) and its round
  /// duration is reset.
  /// </summary>
  private static void ClearHybridPlayRegistration(Section section)
  {
    // Callers must call SaveChanges themselves; this helper only changes the tracked entity.
    section.OnlineSessionGuid = null;
    section.RoundDuration = 0;
  }

  (bool Succeeded, bool IsChanged) IBwsWriter.SetKeepQuavoviosAlive(
    string sectionLetters,
    bool keepQuavoviosAlive)
  {
    DebugLogger
      .Debug(
        $"{nameof(IBwsWriter.SetKeepQuavoviosAlive)}" +
        $"('{sectionLetters}', {keepQuavoviosAlive})");

    using BcsSqLiteDataContext context = new();
    Section? section =
      GetSections(context, _currentEventGuid, sectionLetters)
      .SingleOrDefault();
    // (false, false) tells the caller that the section was not found, unlike (true, false), which
    // means it was found but already had this value.
    if (section is null)
    {
      // Unknown or deleted section: nothing to change.
      return (false, false);
    }

    // The comparison is made before the write. For example, stored true with requested true gives
    // (true, false), yet the Quavovios are still written below.
    bool isChanged = section.KeepQuavoviosAlive != keepQuavoviosAlive;
    SetKeepQuavoviosAlive(context, section, keepQuavoviosAlive);
    context.SaveChanges();
    return (true, isChanged);
  }

  /// <summary>
  /// Stores the keep-the-Quavovios-alive setting for a section and
  /// propagates it to the Quavovios of the section.
  /// </summary>
  private static void SetKeepQuavoviosAlive(
    BcsSqLiteDataContext context,
    Section section,
    bool keepQuavoviosAlive)
  {
    // The context is not saved here; both the explicit SetKeepQuavoviosAlive and the
    // existing-section branch of UpdateMovement save after calling this.
    section.KeepQuavoviosAlive = keepQuavoviosAlive;
    // Every Quavovio in the section gets the section's value, even when the section value did
    // not change.
    foreach (Entities.Quavovio quavovio in context.Quavovios.Where(
      bm => bm.SectionId == section.Id))
    {
      quavovio.KeepAlive = keepQuavoviosAlive;
    }
  }

  bool IBwsWriter.UpdateMovement(
    SectionUpdateDTO updatedSectionDto,
    SectionDTO newMovementDto)
  {
    DebugLogger.Debug("UpdateMovement('" + updatedSectionDto.Letters + "'");

    try
    {
      _performanceLogger.Start();
      using BcsSqLiteDataContext context = new();

      // A single query supplies the id and letters of the event's sections. It is used to find
      // this section and the combi source sections, and it is passed on to RestoreParticipations.
      List<(int Id, string Guid, int ScoringGroupId, WinnersType ScoringGroupWinnerType)>
        scoringsGroupProperties =
          GetSectionPropertiessForScoringGroups(context, _currentEventGuid, null);
      List<(int Id, string SessionGuid)>
        sessionsMapping = GetSessionIdMapping(context, _currentEventGuid);

      // Letters that are not yet in the database give the default tuple, so sectionId 0 means the
      // section is new.
      int sectionId =
        scoringsGroupProperties.SingleOrDefault(
          x => x.Guid == updatedSectionDto.Letters).Id;

      // Deletion is checked before anything else. Letters that are unknown give sectionId 0, so
      // PerformDelete finds no section and returns false.
      if (updatedSectionDto.IsDeleted)
      {
        return PerformDelete(context, sectionId);
      }

      int? northSouthPairSourceSectionId = null;
      int? eastWestPairSourceSectionId = null;
      // Source ids stay null for a non-combi section and for empty source letters. They are
      // resolved before a new section is saved, so the source sections must already be stored.
      if (updatedSectionDto.IsCombiSection)
      {
        if (!updatedSectionDto.NorthSouthPairSectionLetters.IsNullOrEmpty())
        {
          northSouthPairSourceSectionId =
            scoringsGroupProperties
              .SingleOrDefault(x =>
                x.Guid == updatedSectionDto.NorthSouthPairSectionLetters).Id.ToNullable(0);
        }

        if (!updatedSectionDto.EastWestPairSectionLetters.IsNullOrEmpty())
        {
          eastWestPairSourceSectionId =
            scoringsGroupProperties
              .SingleOrDefault(x =>
                x.Guid == updatedSectionDto.EastWestPairSectionLetters).Id.ToNullable(0);
        }
      }

      // A new section must belong to a known session; sessionId 0 is the default tuple's id,
      // meaning no session guid matched.
      if (sectionId == 0)
      {
        // New section
        int sessionId = sessionsMapping
          .SingleOrDefault(x => x.SessionGuid == updatedSectionDto.SessionGuid).Id;

        if (sessionId == 0)
        {
          CompositeErrorLogger.Warn(
            $"No session with SessionGuid '{updatedSectionDto.SessionGuid}' is known in the database.");
          return false;
        }

        Section section = new(
          updatedSectionDto,
          _currentEventGuid,
          sessionId,
          null,
          null);
        context.Sections.Add(section);
        // SaveChanges is expected to write exactly the one new section; any other count refuses
        // the update.
        if (context.SaveChanges() != 1)
        {
          CompositeErrorLogger.Warn(
            $"The new section '{updatedSectionDto.Letters} for session " +
            $"'{updatedSectionDto.SessionGuid}' " +
            "could not be stored in the database.");
          return false;
        }

        // The id is filled in by the save above; tables, rounds and the combi links below need it.
        sectionId = section.Id;

        if (section.IsCombiSection)
        {
          scoringsGroupProperties
            .FirstOrDefault(x => x.ScoringGroupWinnerType == WinnersType.NorthSouthPair);

          scoringsGroupProperties
            .FirstOrDefault(x => x.ScoringGroupWinnerType == WinnersType.EastWestPair);

          bool allSourcesKnown = true;

          // ToNullable(0) maps a missing source match to null.
          if (northSouthPairSourceSectionId == null)
          {
            allSourcesKnown = false;
            CompositeErrorLogger.Error(
              $"The source section '{updatedSectionDto.NorthSouthPairSectionLetters}' " +
              $"for combisection '{updatedSectionDto.Letters}' is unknow in the database. " +
              "Make sure to add the source sections first.");
          }

          if (eastWestPairSourceSectionId == null)
          {
            allSourcesKnown = false;
            CompositeErrorLogger.Error(
              $"The source section '{updatedSectionDto.EastWestPairSectionLetters}' " +
              $"for combisection '{updatedSectionDto.Letters}' is unknow in the database. " +
              "Make sure to add the source sections first.");
          }

          if (!allSourcesKnown)
          {
            // The refused section is removed again, so that a later update creates and links it.
            context.Sections.Remove(section);
            context.SaveChanges();
            return false;
          }

          // First throws if a source section has disappeared since the lookup; the outer catch
          // then logs it and returns false.
          Section sourceNorthSouthPairSection =
            context.Sections.Where(section => section.Id == northSouthPairSourceSectionId).First();

          Section sourceEastWestPairSection =
            context.Sections.Where(section => section.Id == eastWestPairSourceSectionId).First();

          // The link is stored on the source sections and points to the combi section, one for
          // North-South pairs and one for East-West pairs.
          sourceNorthSouthPairSection.NorthSouthPairsCombiSectionId = section.Id;
          sourceEastWestPairSection.EastWestPairsCombiSectionId = section.Id;

          context.SaveChanges();
        }
      }
      else
      {
        // Existing section
        Section section =
          GetSections(context, _currentEventGuid, updatedSectionDto.Letters).Single();
        // In this branch only the keep-alive flag is taken from the DTO for an existing section.
        SetKeepQuavoviosAlive(
          context,
          section,
          updatedSectionDto.KeepQuavoviosAlive);
        context.SaveChanges();
      }

      // Deleted table numbers are collected here and removed after the missing tables are created.
      List<int> deletedTableNumbers = updatedSectionDto.Tables
        .Where(x => x.IsDeleted)
        .Select(x => x.TableNumber).ToList();

      // Only tables that are missing are created; existing tables keep their rows and get new
      // rounds below. Each new table gets one Quavovio, facing East-West.
      foreach (TableDTO table in updatedSectionDto.Tables
        .Where(x => !x.IsDeleted)
        .OrderByDescending(x => x.TableNumber))
      {
        // Existence is checked by section id and table number. Each new table with its Quavovio is
        // saved on its own.
        if (!DoesTableExist(
          context,
          sectionId,
          table.TableNumber))
        {
          BridgeTable bridgeTable = new(
            table,
            sectionId);
          bridgeTable.Quavovios.Add(
            new Entities.Quavovio(
              table,
              sectionId,
              B3I_Direction.Ew));
          context.BridgeTables.Add(bridgeTable);
          context.SaveChanges();
        }
      }

      // Only rows of this section whose number is flagged as deleted are removed; the logged count
      // is what SaveChanges reports.
      var bridgeTablesToDelete =
        context.BridgeTables.Where(table =>
          table.SectionId == sectionId &&
          deletedTableNumbers.Contains(table.TableNumber));
      context.BridgeTables.RemoveRange(bridgeTablesToDelete);
      int response = context.SaveChanges();
      DebugLogger.Debug(
        $"{response} records removed from '{nameof(BridgeTable)}' having table number " +
        $"{string.Join(", ", deletedTableNumbers)}");

      // The round 1 seats of the remaining tables are read now, because deleting a round deletes its seats.
      List<EntityParticipation> roundOneSeats = context.Participations.AsNoTracking()
        .Where(participation => participation.SectionId == sectionId &&
          participation.RoundNumber == 1 &&
          !string.IsNullOrEmpty(participation.PlayerNumber))
        .ToList();

      foreach (TableDTO table in updatedSectionDto.Tables
        .OrderBy(x => x.TableNumber)
        .Where(x => !x.IsDeleted))
      {
        // MinOrDefault gives 0 when a table has no rounds. For rounds 3, 4 and 5, rounds from 3 on
        // are deleted and re-added, and rounds 1 and 2 stay as they are.
        int lowestRoundWithUpdate = table.Rounds.MinOrDefault(x => x.RoundNbr);
        if (lowestRoundWithUpdate == 0)
        {
          CompositeErrorLogger.Warn(
            $"Table {table.SectionLetters}{table.TableNumber} was presented for a movement update, " +
            $"but has no rounds");
          continue;
        }

        response =
          DeleteRounds(context, sectionId, table.TableNumber, lowestRoundWithUpdate);

        var roundsToAdd = new List<Round>();
        foreach (RoundDTO round in table.Rounds
          .Where(r => r.RoundNbr >= lowestRoundWithUpdate)
          .OrderBy(r => r.RoundNbr))
        {
          Round addedRound = new(round, sectionId);
          roundsToAdd.Add(addedRound);
        }

        context.Rounds.AddRange(roundsToAdd);
        response = context.SaveChanges();
      }

      // This has its own try so that a failure while restoring participations cannot turn an
      // applied movement into a false result.
      try
      {
        if (!RestoreParticipations(context, sectionId, updatedSectionDto, scoringsGroupProperties, roundOneSeats))
        {
          CompositeErrorLogger.Warn(
            $"Movement update for section '{updatedSectionDto.Letters}' " +
            $"({updatedSectionDto.SessionGuid}): the movement was applied, but the participations could " +
            "not be restored. They will be corrected by the next participation update from the scoring program.");
        }
      }
      catch (Exception e)
      {
        CompositeErrorLogger.Error(
          e,
          $"Movement update for section '{updatedSectionDto.Letters}' " +
          $"({updatedSectionDto.SessionGuid}): the movement was applied, but restoring the participations threw.");
      }
      // True is returned even when the participations could not be restored, because the movement
      // itself is already saved.
      return true;
    }
    catch (Exception e)
    {
      CompositeErrorLogger.Error(e);
      return false;
    }
    finally
    {
      // Runs on every exit path, including the early returns and the catch, so each started
      // measurement is stopped.
      _performanceLogger.Stop(
        nameof(IBwsWriter.UpdateMovement),
        null,
        nameof(EntityFrameworkSqLiteBwsDataProvider));
    }
  }

  /// <summary>
  /// Removes the section of the current event with the given id; the database removes everything
  /// below it and clears combi links to it.
  /// </summary>
  private bool PerformDelete(BcsSqLiteDataContext context, int sectionId)
  {
    // The event guid is part of the filter, so an id that belongs to another event deletes nothing
    // and gives false.
    var section = context.Sections.FirstOrDefault(
      section => section.Id == sectionId && section.EventGuid == _currentEventGuid);
    if (section == null)
    {
      CompositeErrorLogger.Warn($"No section with id {sectionId} is known in the database.");
      return false;
    }

    context.Sections.Remove(section);
    context.SaveChanges();
    return true;
  }
}
