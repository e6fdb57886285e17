using BM3Infrastructure.Enums;
using BellaLin.Quavovio.EfSqLiteDataProvider.Context;
using BellaLin.Quavovio.EfSqLiteDataProvider.Entities;
using BellaLin.Quavovio.EfSqLiteDataProvider.Migrations;
using BellaLin.Quavovio3.DapperGeneralSupport;
using BellaLin.Quavovio3.Infrastructure.Interfaces;
using BellaLin.Quavovio3.Infrastructure.Models;
using BellaLin.Framework.Net5.Extensions;
using BellaLin.Framework.Net5.Interfaces;
using BellaLin.Framework.Net5.Logging;
using EFCore.BulkExtensions;
using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using Quavovio = BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Quavovio;

namespace BellaLin.Quavovio.EfSqLiteDataProvider;

#pragma warning disable EF1002 // Supressed warning "EntityFrameworkCore Detected a string that appears to be a raw SQL operation"
/// <summary>
/// Entity Framework SqLite implementation of IBwsReader
/// </summary>
[UsedImplicitly]
public partial class EntityFrameworkSqLiteBwsDataProvider : IBwsReader, IBwsWriter, ITableManagement, IManageLocalEvents, IEventManagement
{
  /// <summary>
  /// Guid of the event that is being accessed
  /// </summary>
  private readonly string _currentEventGuid;

  private readonly PerformanceLogger _performanceLogger;

  private readonly Func<bool> _useExternalPlayerData;

  /// <summary>
  /// A class instance used to communicate with an external player data database
  /// </summary>
  private readonly IExternalPlayerDataCommunication _externalPlayerDataCommunicator;

  #region Constructors

  /// <summary>
  /// Creates a data provider for the given event
  /// </summary>
  /// <param name="eventGuid">The unique identifier of the event that is being accessed.</param>
  /// <param name="useExternalPlayerData">Mandatory parameter that indicates whether an external player database is used</param>
  /// <param name="getExternalPlayerDataFilePath">Function that returns the path to the external player data file</param>
  public EntityFrameworkSqLiteBwsDataProvider(string eventGuid, Func<bool> useExternalPlayerData, Func<string> getExternalPlayerDataFilePath)
  {
    _useExternalPlayerData = useExternalPlayerData;
    // Only the path function is handed over here; no file is opened at construction time.
    _externalPlayerDataCommunicator = new ExternalPlayerDataBaseCommunicator(getExternalPlayerDataFilePath);
    // A null event guid is rejected at once, because every event-scoped query filters on this
    // value.
    _currentEventGuid = eventGuid ?? throw new ArgumentNullException(nameof(eventGuid));
    _performanceLogger = new PerformanceLogger(PerformanceLogger, LogLevel.Debug);
  }

  #endregion Constructors


  /// <summary>
  /// Check the database for sessions linked to the eventId as presented
  /// </summary>
  /// <param name="eventId">Guid of an event</param>
  /// <returns>True if the eventId is known in the database as the eventGuid of event</returns>
  public bool DoesEventExist(string eventId)
  {
    using BcsSqLiteDataContext context = new();
    // This checks sessions for any event id, not only the event this provider was created for.
    return context.Sessions.Any(ses => ses.EventGuid == eventId);
  }


  /// <summary>
  /// Get the full path to event database
  /// </summary>
  public string GetFullDbPath()
  {
    return BcsSqLiteDataContext.FullDbatabasePath;
  }

  #region Reading

  bool IBwsReader.AutoShutDownBPC()
  {
    using BcsSqLiteDataContext context = new();
    // A missing settings row, or a null flag, counts as false.
    return (context.EventSettings.FirstOrDefault(setting => setting.EventGuid == _currentEventGuid)?.AutoShutDown).ToBoolean(false);
  }

  /// <summary>
  /// Has any session of the current event been marked to be shown in the app
  /// </summary>
  bool IBwsReader.HaveAnySessionsBeenMarkedForCloudUpload()
  {
    using BcsSqLiteDataContext context = new();
    // The filter by event runs before Any, so sessions from other events in the same database are
    // never counted.
    return context.Sessions.Where(ses => ses.EventGuid == _currentEventGuid).Any(ses => ses.ShowInApp);
  }

  /// <summary>
  /// Get all table information for a section
  /// </summary>
  /// <param name="sectionLetters">Section letter identification</param>
  List<BridgeTableModel> IBwsReader.GetAllTables(string sectionLetters)
  {
    using BcsSqLiteDataContext context = new();
    // GetSections is filtered by event and letters, so when the section is unknown this yields
    // null; the sectionId check below returns early before section is dereferenced.
    Section section = GetSections(context, _currentEventGuid, sectionLetters).FirstOrDefault(s => s.Letters == sectionLetters);
    // A sectionId of 0 means no section with these letters exists, and the caller then gets an
    // empty list instead of an exception.
    var sectionId = GetSectionIdForLetter(context, sectionLetters);
    if (sectionId == 0)
    {
      return new List<BridgeTableModel>();
    }

    // The section's keep-alive flag is copied onto every table model, so all tables of one section
    // report the same value.
    var keepQuavoviosAlive = section.KeepQuavoviosAlive;
    // ToList runs the query first, so ConvertBridgeTable runs in memory and is never translated to
    // SQL.
    return context.BridgeTables.Where(table => table.SectionId == sectionId).ToList().Select(entity => BM3EntityToModelConverter.ConvertBridgeTable(entity, sectionLetters, keepQuavoviosAlive)).ToList();
  }

  /// <summary>
  /// Get the board results of (most) recent hands that were played
  /// </summary>
  /// <param name="sessionGuid">GUID key pointing to a unique session </param>
  /// <param name="includeComparableResults">
  ///   True: includes results that could be be compared with the first (not missing) result on a board<br />
  ///   False: (Default) only regular results
  /// </param>
  List<TwinnedBoardResult> IBwsReader.GetBoardResults(string sessionGuid, bool includeComparableResults)
  {
    try
    {
      _performanceLogger.Start();

      using BcsSqLiteDataContext context = new();

      // A session can span several sections; results are gathered over all of them, and the
      // winners type is dropped before the call.
      List<(int sectionId, string sectionLetters, WinnersType winnersType)> sectionIds = GetSectionIdsForSession(context, sessionGuid);

      // Every GetBoardResults overload logs the error and returns an empty list on failure, so
      // callers cannot tell "no results" from "error".
      return GetTwinnedResults(context, sectionIds.Select(id => new ValueTuple<int, string>(id.sectionId, id.sectionLetters)), includeComparableResults);
    }
    catch (Exception ex)
    {
      CompositeErrorLogger.Error(ex);
      return new List<TwinnedBoardResult>();
    }
    finally
    {
      // Stop runs in finally so that timing is recorded on failure as well as on success.
      _performanceLogger.Stop(nameof(IBwsReader.GetBoardResults), null, nameof(EntityFrameworkSqLiteBwsDataProvider));
    }
  }

  /// <summary>
  /// Get the board results of (most) recent hands that were played in a scoring group
  /// </summary>
  /// <param name="scoringGroupNumber">Number of the scoring group to be retrieved</param>
  /// <param name="includeComparableResults">
  ///   True: includes results that could be be compared with the first (not missing) result on a board<br />
  ///   False: (Default) only regular results
  /// </param>
  /// <param name="boardNumbers">You can specify boards to be skipped/retrieved</param>
  List<TwinnedBoardResult> IBwsReader.GetBoardResults(int scoringGroupNumber, bool includeComparableResults, IEnumerable<int> boardNumbers)
  {
    try
    {
      _performanceLogger.Start();

      using BcsSqLiteDataContext context = new();

      // The lookup already receives the group number, and the extra Where keeps only rows that
      // exactly match it.
      var sectionIds = GetSectionPropertiessForScoringGroups(context, _currentEventGuid, scoringGroupNumber)
        .Where(id => id.scoringGroupNumber == scoringGroupNumber)
        .Select(id => new ValueTuple<int, string>(id.sectionId, id.sectionLetters)).ToList();

      return GetTwinnedResults(context, sectionIds, includeComparableResults).Where(t => boardNumbers == null || boardNumbers.Contains(t.BoardNumber)).ToList();
    }
    catch (Exception ex)
    {
      CompositeErrorLogger.Error(ex);
      return new List<TwinnedBoardResult>();
    }
    finally
    {
      _performanceLogger.Stop(nameof(IBwsReader.GetBoardResults), null, nameof(EntityFrameworkSqLiteBwsDataProvider));
    }
  }

  /// <summary>
  /// Get the board results of (most) recent hands that were played on a section
  /// </summary>
  /// <param name="sectionLetters">Name of the section that played the boards</param>
  /// <param name="includeComparableResults">
  ///   True: includes results that could be be compared with the first (not missing) result on a board<br />
  ///   False: (Default) only regular results
  /// </param>
  /// <param name="boardNumbers">You can specify boards to be skipped/retrieved</param>
  List<TwinnedBoardResult> IBwsReader.GetBoardResults(string sectionLetters, bool includeComparableResults, IEnumerable<int> boardNumbers)
  {
    try
    {
      _performanceLogger.Start();

      using BcsSqLiteDataContext context = new();

      // With no group number, every section of the event is returned, and the section is then
      // picked out by its letters.
      var sectionIds = GetSectionPropertiessForScoringGroups(context, _currentEventGuid)
        .Where(id => id.sectionLetters == sectionLetters)
        .Select(id => new ValueTuple<int, string>(id.sectionId, id.sectionLetters)).ToList();

      return GetTwinnedResults(context, sectionIds, includeComparableResults).Where(t => boardNumbers == null || boardNumbers.Contains(t.BoardNumber)).ToList();
    }
    catch (Exception ex)
    {
      CompositeErrorLogger.Error(ex);
      return new List<TwinnedBoardResult>();
    }
    finally
    {
      _performanceLogger.Stop(nameof(IBwsReader.GetBoardResults), null, nameof(EntityFrameworkSqLiteBwsDataProvider));
    }
  }

  /// <summary>
  /// Get all section level settings for a Quavovio of a given type
  /// </summary>
  Dictionary<string, Dictionary<string, string>> IBwsReader.GetQuavovio2SettingsDictionary(IEnumerable<string> sectionLettersIds)
  {
    return GetQuavovioSettingsDictionary(QuavovioType.Quavovio2, sectionLettersIds);
  }

  /// <summary>
  /// Get all section level settings for a Quavovio of a given type
  /// </summary>
  Dictionary<string, Dictionary<string, string>> IBwsReader.GetQuavovio3SettingsDictionary(IEnumerable<string> sectionLettersIds)
  {
    Dictionary<string, Dictionary<string, string>> sectionLettersToSettings = GetQuavovioSettingsDictionary(QuavovioType.Quavovio3, sectionLettersIds);

    // Now change to the expected BM3 setting values

    foreach (var (key, value) in sectionLettersToSettings)
    {
      // BM3 terminals expect their own key names, so the "BM3" prefix is removed and the first
      // letter lowered; for example "BM3ShowResults" would become "showResults". Two keys that map
      // to the same name would make ToDictionary throw.
      Dictionary<string, string> quavovio3Settings = value.ToDictionary(settingKvp => settingKvp.Key.RemovePrefix("BM3").Uncapitalize(),
                                                                          settingKvp => settingKvp.Value);

      // Only the value of an existing key is replaced here, which leaves the set of keys unchanged
      // during the foreach.
      sectionLettersToSettings[key] = quavovio3Settings;
    }
    return sectionLettersToSettings;
  }

  public Dictionary<string, Dictionary<string, string>> GetQuavovioSettingsDictionary(QuavovioType quavovioType, IEnumerable<string> sectionLettersIds)
  {
    try
    {
      using BcsSqLiteDataContext context = new();

      List<(int sectionId, string sectionLetters, int scoringGroupNumber, WinnersType winnersType)> sectionIds = GetSectionPropertiessForScoringGroups(context: context, eventGuid: _currentEventGuid);

      // A null filter means every section of the current event.
      sectionLettersIds ??= sectionIds.Select(map => map.sectionLetters);

      Dictionary<string, Dictionary<string, string>> sectionLettersToSettings = new();
      // Distinct keeps a repeated letter from reaching Add twice, which would throw on the
      // duplicate key.
      foreach (string sectionLetters in sectionLettersIds.Distinct())
      {
        // SingleOrDefault throws when two sections of the event share the same letters. When there
        // is no match, the default tuple gives sectionId 0.
        int sectionId = sectionIds.SingleOrDefault(map => map.sectionLetters == sectionLetters).sectionId;
        // Unknown letters are logged and skipped, so the result holds only the sections that were
        // found.
        if (sectionId == 0)
        {
          CompositeErrorLogger.Warn($"No section '{sectionLetters}' is known in the database.");
          continue;
        }

        // Settings are stored per section and per terminal type; each type reads only its own
        // rows.
        List<SectionQuavovioSetting> bmSettings = context.SectionQuavovioSettings.Where(setting => setting.SectionId == sectionId && setting.BmType == quavovioType).ToList();
        // A setting key that appears twice for one section and type makes ToDictionary throw; the
        // catch below then discards the whole result.
        sectionLettersToSettings.Add(sectionLetters, bmSettings.ToDictionary(s => s.SettingKey, s => s.SettingValue));

        if (quavovioType == QuavovioType.Quavovio3)
        {
          // Add the KeepAlive setting
          var keepQuavoviosAlive = context.Quavovios.Any(bm => bm.SectionId == sectionId && bm.KeepAlive);

          // The key is lowered here to match the BM3 renaming done by the caller. Keep-alive is on
          // for the section if any one of its Quavovios has KeepAlive set.
          sectionLettersToSettings[sectionLetters].Add("WaitingForMovement".Uncapitalize(), keepQuavoviosAlive ? Bm3KeepAliveOption.KeepAlive.ToString() : Bm3KeepAliveOption.NoKeepAlive.ToString());
        }
      }
      return sectionLettersToSettings;
    }
    catch (Exception ex)
    {
      CompositeErrorLogger.Error(ex);
      return new Dictionary<string, Dictionary<string, string>>();
    }
  }

  string IBwsReader.GetSessionGuid(string sectionLetters)
  {
    using BcsSqLiteDataContext context = new();
    return GetSessionForSection(context, _currentEventGuid, sectionLetters).SessionGuid;
  }

  /// <summary>
  /// Get event Guid information of all known sessions
  /// </summary>
  List<string> IBwsReader.GetSessionGuids()
  {
    using BcsSqLiteDataContext context = new();
    return GetSessionIdMapping(context, _currentEventGuid).Select(map => map.SessionGuid).ToList();
  }

  /// <summary>
  /// Get high level information of all known sessions
  /// </summary>
  List<SessionModel> IBwsReader.GetEventsOverview()
  {
    try
    {
      using BcsSqLiteDataContext context = new();

      // This reads sessions from every event in the database, not only _currentEventGuid, with
      // newest first.
      var sessionEntities = context.Sessions
                                   .Include(ses => ses.Sections)
                                   .ThenInclude(sec => sec.Tables)
                                   .OrderByDescending(session => session.SessionDateTime)
                                   .ToList();

      var sessions = new List<SessionModel>();

      foreach (Session sessionEntity in sessionEntities)
      {
        var session = BM3EntityToModelConverter.ConvertSession(sessionEntity);
        sessions.Add(session);

        foreach (Section sectionEntity in sessionEntity.Sections)
        {
          // The scoring type is not resolved for this overview, so every section gets
          // UnknownOrNotRelevant.
          SectionModel section = BM3EntityToModelConverter.ConvertSection(sectionEntity, ScoringTypes.UnknownOrNotRelevant, sessionEntity.SessionGuid);
          session.Sections.Add(section);

          foreach (BridgeTable tableEntity in sectionEntity.Tables)
          {
            var table = BM3EntityToModelConverter.ConvertBridgeTable(tableEntity, sectionEntity.Letters, sectionEntity.KeepQuavoviosAlive);
            section.Tables.Add(table);
          }
        }
      }
      return sessions;
    }
    catch (Exception ex)
    {
      CompositeErrorLogger.Error(ex);
      return new List<SessionModel>();
    }
  }

  /// <summary>
  /// Get all sessions with included sections
  /// </summary>
  List<SessionModel> IBwsReader.GetSessionsWithSections()
  {
    try
    {
      _performanceLogger.Start();
      using BcsSqLiteDataContext context = new();
      var (sessionEntities, scoringGroupEntities) = GetSessionsWithSections(context, includeCombiSections: true);

      Dictionary<int, string> sectionIdToLettersMapping = GetSectionIdToLettersMappingForScoringGroups(context, _currentEventGuid);

      return BM3EntityToModelConverter.ConvertSessionsWithScoringGroups(sessionEntities, scoringGroupEntities, sectionIdToLettersMapping);
    }
    catch (Exception ex)
    {
      CompositeErrorLogger.Error(ex);
      return new List<SessionModel>();
    }
    finally
    {
      // The timing entry is recorded under the private helper's name, not under this interface
      // method.
      _performanceLogger.Stop(nameof(GetSessionsWithSections), null, nameof(EntityFrameworkSqLiteBwsDataProvider));
    }

  }

  /// <summary>
  /// Get a Session object holding all the data including results 
  /// </summary>
  /// <param name="sessionGuid">Guid of the session to be retrieved</param>
  /// <param name="includeResults">True if you want to include results of boards</param>
  BellaLin.Quavovio3.Infrastructure.Models.ModelBasedEventData IBwsReader.GetFullSession(string sessionGuid, bool includeResults)
  {
    try
    {
      // An exception gives null here, unlike the other readers, which return empty collections.
      return GetFullSessions(includeResults, null, new[] { sessionGuid });
    }
    catch (Exception ex)
    {
      CompositeErrorLogger.Error(ex);
      return null;
    }
  }

  /// <summary>
  /// Get a Session object holding all the data including results 
  /// </summary>
  /// <param name="includeResults">True if you want to include results of boards</param>
  /// <param name="sectionFilter">Only include a filtered set of sections. Implicitly requests results for the section.</param>
  BellaLin.Quavovio3.Infrastructure.Models.ModelBasedEventData IBwsReader.GetFullSessions(bool includeResults, IEnumerable<string> sectionFilter)
  {
    return GetFullSessions(includeResults, sectionFilter);
  }

  #endregion Reading
}
