/*
 * Reads participations, pair seatings, section mappings, winners settings and player data from a
 * SQLite project database through Entity Framework. Each method opens its own short-lived
 * BcsSqLiteDataContext and usually resolves section letters to a section id first. It then queries
 * Participations, Movements or seating helpers and turns entities into models through
 * EfConversion. The participation readers and GetSectionMapping log exceptions through
 * CompositeErrorLogger and return empty or default results, while the table-for-pair and winners
 * readers let errors propagate. Queries scoped by event use _currentEventGuid.
 */
using BellaLin.Quavovio.EfSqLiteDataProvider.Context;
using BellaLin.Quavovio.EfSqLiteDataProvider.Entities;
using BellaLin.Quavovio3.Infrastructure;
using BellaLin.Quavovio3.Infrastructure.Extensions;
using BellaLin.Quavovio3.Infrastructure.Interfaces;
using BellaLin.Quavovio3.Infrastructure.Models;
using BellaLin.Framework.Net5.Extensions;
using BellaLin.Framework.Net5.Logging;
using Microsoft.EntityFrameworkCore;
using BM3Infrastructure.Enums;
using SectionModelMapping = BellaLin.Quavovio3.Infrastructure.Models.SectionModelMapping;
using BellaLin.Quavovio3.DapperGeneralSupport;
using BellaLin.Framework.Net5.Interfaces;
using EfConversion = BellaLin.Quavovio.EfSqLiteDataProvider.BM3EntityToModelConverter;

namespace BellaLin.Quavovio.EfSqLiteDataProvider
{
  public partial class EntityFrameworkSqLiteBwsDataProvider : IBwsReader, IBwsWriter, ITableManagement, IManageLocalEvents, IEventManagement
  {
    /// <summary>
    /// Finds the player's participation in the earliest round of the section and turns its seat
    /// position into a side. It then reads the pair number on that side from the movement row for
    /// the same table and round. For example, a player seated North-South at table 3 in round 1,
    /// where that movement's PairNorthSouth is 5, gives (5, NorthSouth). A missing section,
    /// participation or movement, or any exception, gives (0, default).
    /// </summary>
    ValueTuple<int, B3I_ScoringSide> IBwsReader.GetPairForPlayer(string sectionLetters, string playerNumber)
    {
      var result = (0, default(B3I_ScoringSide));
      try
      {
        using (var projectDb = new BcsSqLiteDataContext())
        {
          var sectionId = GetSectionIdForLetter(projectDb, sectionLetters);
          if (sectionId == 0)
            return result;
          // Ordering by RoundNumber before FirstOrDefault picks the lowest round, so later
          // seatings never decide the pair.
          var record = (from p in projectDb.Participations where p.SectionId == sectionId && p.PlayerNumber == playerNumber orderby p.RoundNumber select p).FirstOrDefault();
          if (record == null)
          {
            return result;
          }

          var side = record.Position.ToScoringSide();
          var movement = (from m in projectDb.Movements where m.SectionId == sectionId && m.TableNumber == record.TableNumber && m.RoundNumber == record.RoundNumber select m).FirstOrDefault();
          if (movement == null)
          {
            return result;
          }
          // Any side other than NorthSouth, including the default value, reads PairEastWest.
          return side == B3I_ScoringSide.NorthSouth ? (movement.PairNorthSouth, side) : (movement.PairEastWest, side);
        }
      }
      catch (Exception e)
      {
 	      CompositeErrorLogger.Error(e);
        return result;
      }
    }
    
    List<ParticipationModel> IBwsReader.GetFirstParticipations()
    {
      try
      {
        using (BcsSqLiteDataContext projectDb = new BcsSqLiteDataContext())
        {
          var sessionGuids = GetSessionGuidsForEvent(projectDb, this._currentEventGuid);
          // Null SessionGuid values are compared as "", and RoundNumber <= 1 admits both round 0
          // and round 1 rows.
          var participations = GetParticipations(projectDb, participation => sessionGuids.Contains(participation.SessionGuid ?? "") && participation.RoundNumber <= 1);
          // The dictionary is keyed by section id; a duplicate id throws here, and the catch then
          // turns the whole result into an empty list.
          var mapping = GetSectionIdsForEvent(projectDb).ToDictionary(t => t.Item1);
          return participations.Select(p => EfConversion.ConvertParticipation(p, mapping.SafeGet(p.SectionId).Item2, p.PlayerNumber)).ToList();
        }
      }
      catch (Exception e)
      {
 	      CompositeErrorLogger.Error(e);
        return new List<ParticipationModel>();
      }
    }

    ParticipationModel? IBwsReader.GetFirstParticipationForPlayer(string playerNumber, string sectionLetters)
    {
      try
      {
        using (BcsSqLiteDataContext projectDb = new BcsSqLiteDataContext())
        {
          var sessionGuids = GetSessionGuidsForEvent(projectDb, this._currentEventGuid);
          var sectionId = GetSectionIdForLetter(projectDb, sectionLetters);
          // The stored PlayerNumber is compared against the trimmed input, and the section id is
          // used without a zero check, so unknown letters simply match no rows.
          var record = (from p in projectDb.Participations where sessionGuids.Contains(p.SessionGuid ?? "") && p.PlayerNumber == playerNumber.Trim() && p.SectionId == sectionId orderby p.RoundNumber select p).FirstOrDefault();
          if (record == null)
            return null;
          var mapping = GetSectionIdsForEvent(projectDb);
          // The caller's sectionLetters are passed through as given rather than looked up from the
          // record's section id.
          return EfConversion.ConvertParticipation(record, sectionLetters, record.PlayerNumber);
        }
      }
      catch (Exception e)
      {
 	      CompositeErrorLogger.Error(e);
        return null;
      }
    }

    List<ParticipationModel> IBwsReader.GetParticipationsForRound(string sectionLetters, int tableNumber, int roundNumber)
    {
      try
      {
        using (BcsSqLiteDataContext projectDb = new BcsSqLiteDataContext())
        {
          var sectionId = GetSectionIdForLetter(projectDb, sectionLetters);
          if (sectionId == 0)
            return new List<ParticipationModel>();
          // Round 0 is read as round 1, so callers before the first round still see the opening
          // seatings.
          if (roundNumber == 0)
          {
            roundNumber = 1;
          }
          // The empty-player-number filter and the conversion run in memory after ToList, once
          // Player has been loaded through Include.
          var records = projectDb.Participations
          .Include(p => p.Player)
          .Where(p => p.SectionId == sectionId && p.TableNumber == tableNumber && p.RoundNumber == roundNumber)
          .ToList()
          .Where(e => !e.PlayerNumber.IsNullOrEmpty())
          .Select(e => EfConversion.ConvertParticipation(e, sectionLetters, e.PlayerNumber))
          .ToList();

          return records;
        }
      }
      catch (Exception e)
      {
 	      CompositeErrorLogger.Error(e);
        return new List<ParticipationModel>();
      }
    }

    #region Sections en Tables

    
    SectionModelMapping IBwsReader.GetSectionMapping(bool includeCombiSections, bool useCache)
    {
      try
      {
        // The performance timer starts before any work, and the finally block stops it on success,
        // on error and after the fallback return.
        _performanceLogger.Start();
        using var projectDb = new BcsSqLiteDataContext();
        var (sessions, groups) = GetSessionsWithSections(projectDb, includeCombiSections);
        // Maps section id to letters across all returned sessions; duplicate ids throw and fall
        // through to the empty mapping.
        var mappings = sessions.SelectMany(ses => ses.Sections).ToDictionary(section => section.Id, section => section.Letters);
        return new SectionModelMapping(EfConversion.ConvertSessionsWithScoringGroups(sessions, groups, mappings).SelectMany(session => session.Sections));
      }
      catch (Exception e)
      {
 	      CompositeErrorLogger.Error(e);
        return new SectionModelMapping(new List<SectionModel>());
      }
      finally
      {
        _performanceLogger.Stop("GetSectionMapping", null, nameof(EntityFrameworkSqLiteBwsDataProvider));
      }
    }
    #endregion
    #region Table management

    (int, B3I_ScoringSide) IBwsReader.GetTableForPair(string sectionLetters, int roundNumber, int northSouthPairNumber, B3I_ScoringSide scoringSide)
    {
      using var projectDb = new BcsSqLiteDataContext();
      // SingleOrDefault throws if two sections share these letters; when none match, the default
      // tuple yields id 0 and the lookup fails with ArgumentOutOfRangeException.
      var sectionId = GetSectionPropertiessForScoringGroups(projectDb, this._currentEventGuid).SingleOrDefault(map => map.Item2 == sectionLetters).Item1;
      if (sectionId == 0)
        throw new ArgumentOutOfRangeException($"Section '{sectionLetters}' is unknown in the database.");

      var result = GetSeatingForPairInRound(projectDb, sectionId, roundNumber, northSouthPairNumber, scoringSide);
      // No seating in that round gives (0, default) rather than an exception.
      if (result == null)
        return default((int, B3I_ScoringSide));
      // A side asked for is returned as is; otherwise it is read from the end-of-round movement: the
      // pair counts as North-South only when its number equals that movement's North-South pair.
      return (result.TableNumber, scoringSide is B3I_ScoringSide.NorthSouth or B3I_ScoringSide.EastWest ? scoringSide : northSouthPairNumber == result.GetMovement(B3I_Moment.End)?.PairNorthSouth ? B3I_ScoringSide.NorthSouth : B3I_ScoringSide.EastWest);
    }

    /// <summary>
    /// Lists every round's seating for the pair, in round order, with letters, table, round and
    /// side. A side given as NorthSouth or EastWest is kept; otherwise each round's end-of-round
    /// movement decides it, as in GetTableForPair.
    /// </summary>
    List<(string, int, int, B3I_ScoringSide)> IBwsReader.GetTablesForPair(string sectionLetters, (int, B3I_ScoringSide) pair)
    {
      using var projectDb = new BcsSqLiteDataContext();
      var mappings = GetSectionPropertiessForScoringGroups(projectDb, this._currentEventGuid);
      var sectionId = mappings.SingleOrDefault(map => map.Item2 == sectionLetters).Item1;
      if (sectionId == 0)
        throw new ArgumentOutOfRangeException($"Section '{sectionLetters}' is unknown in the database.");
      // First throws if a seating belongs to a section id missing from the event's mappings.
      return GetSeatingsForPair(projectDb, sectionId, pair.Item1, pair.Item2).OrderBy(round => round.RoundNumber)
        .Select(round => (mappings.First(map => map.Item1 == round.SectionId).Item2, round.TableNumber, round.RoundNumber, pair.Item2 is B3I_ScoringSide.NorthSouth or B3I_ScoringSide.EastWest ? pair.Item2 : pair.Item1 == round.GetMovement(B3I_Moment.End)?.PairNorthSouth ? B3I_ScoringSide.NorthSouth : B3I_ScoringSide.EastWest)).ToList();
    }

    #endregion

    #region External player data

    /// <summary>
    /// Tries the external player source first when it is enabled and falls back to the locally
    /// known player, looked up by the number as a string. A candidate counts only if first and last
    /// name together are not blank. For example, an external player with both names empty is
    /// skipped in favour of the local record, and null comes back when neither source has a name.
    /// </summary>
    public PlayerModel? GetExternalPlayer(int playerNumberID)
    {
      if (_useExternalPlayerData())
      {
        var player = _externalPlayerDataCommunicator.GetPlayer(playerNumberID);
        if (player != null && !(player.FirstName + player.LastName).IsNullOrWhiteSpace())
        {
          return player;
        }
      }

      using var projectDb = new BcsSqLiteDataContext();
      var gotPlayer = GetKnownPlayer(projectDb, playerNumberID.ToString());
      if (gotPlayer != null && !(gotPlayer.FirstName + gotPlayer.LastName).IsNullOrWhiteSpace())
      {
        return gotPlayer;
      }
      return null;
    }

    /// <summary>
    /// Passes straight through to the external communicator without checking whether external data
    /// is enabled.
    /// </summary>
    public List<PlayerModel> GetExternalPlayers()
    {
      return _externalPlayerDataCommunicator.GetPlayers();
    }

    #endregion
    #region IBwsReader.GetParticipationsForSection
    /// <summary>
    /// Rounds from startingFromRound onward are included, and rows without a player number are
    /// dropped in memory after loading.
    /// </summary>
    List<ParticipationModel> IBwsReader.GetParticipationsForSection(string sectionLetters, int startingFromRound, bool clearUpdateFlags)
    {
      try
      {
        using BcsSqLiteDataContext projectDb = new BcsSqLiteDataContext();
        var sectionId = GetSectionIdForLetter(projectDb, sectionLetters);
        if (sectionId == 0)
          return new List<ParticipationModel>();
        var records = projectDb.Participations.Include(p => p.Player)
        .Where(p => p.SectionId == sectionId && p.RoundNumber >= startingFromRound)
        .ToList()
        .Where(e => !e.PlayerNumber.IsNullOrEmpty())
        .Select(e => EfConversion.ConvertParticipation(e, sectionLetters, e.PlayerNumber))
        .ToList();
        return records;
      }
      catch (Exception e)
      {
 	      CompositeErrorLogger.Error(e);
        return new List<ParticipationModel>();
      }
    }

    #endregion

    #region IBwsReader.GetUpdatedBoardResults

    /// <summary>
    /// Returns a new empty list on every call, so callers never receive updated results from this
    /// provider.
    /// </summary>
    List<TwinnedBoardResult> IBwsReader.GetUpdatedBoardResults(bool includeComparableResults)
    {
      return new List<TwinnedBoardResult>();
    }

    (List<PlayerModel>, List<ParticipationModel>) IBwsReader.GetUpdatedPlayers()
    {
      // Both lists in the returned tuple are always new and empty.
      return (new (), new ());
    }
    #endregion

    List<BridgeTableModel> IBwsReader.GetUpdatedTables()
    {
      // Always returns a new empty list.
      return new List<BridgeTableModel>();
    }


    WinnersType IBwsReader.GetWinnersForSection(string sectionLetters)
    {
      using var projectDb = new BcsSqLiteDataContext();
      // DefaultIfEmpty makes unknown letters yield the default WinnersType, while Single throws if
      // more than one section shares the letters; neither case is caught here.
      return GetSectionPropertiessForScoringGroups(projectDb, _currentEventGuid).Where(map => map.Item2 == sectionLetters).Select(map => map.Item4).DefaultIfEmpty().Single();
    }
  }
}
