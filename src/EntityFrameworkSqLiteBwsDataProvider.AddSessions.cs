/*
 * Stores a batch of sessions with their scoring groups, sections and hand records in the SQLite
 * context, after first clearing the rows they replace. Old sessions are removed with set-based
 * deletes that run at once in the database. Scoring groups left with no sections are then deleted,
 * and, if any session was removed, so are players without participations. New entities are built
 * in memory from the DTOs, reusing scoring groups already stored, and are saved in one SaveChanges
 * call, with hand records following in a separate bulk insert.
 */
using System.Data.Common;
using BellaLin.Quavovio.DataConnectorClasses.SharedDTO;
using BellaLin.Quavovio.EfSqLiteDataProvider.Context;
using BellaLin.Quavovio.EfSqLiteDataProvider.Entities;
using BellaLin.Quavovio3.Infrastructure.Interfaces;
using BellaLin.Framework.Net5.Interfaces;
using BellaLin.Framework.Net5.Logging;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using EFCore.BulkExtensions;
using BellaLin.Framework.Net5.Extensions;

namespace BellaLin.Quavovio.EfSqLiteDataProvider;

public partial class EntityFrameworkSqLiteBwsDataProvider : IBwsReader, IBwsWriter, IManageLocalEvents, ITableManagement, IEventManagement
{
    /// <summary>
    /// Returns true with every section entity built; any exception is logged and turned into false
    /// with an empty list, so callers must check the flag.
    /// </summary>
    private (bool, List<Section>) AddSessions(BcsSqLiteDataContext context, IEnumerable<SessionDTO> newSessionDtos, IEnumerable<HandrecordDTO> handrecordDtos, bool replace)
    {
        DebugLogger.Debug(nameof(AddSessions));
        try
        {
            List<Session> sessions = [];
            List<ScoringGroup> newScoringGroups = [];
            List<Section> sectionEnumerable = [];
            List<ScoringGroup> updateScoringGroups = [];
            List<ScoringGroupDTO> newScoringGroupDtos = [];
            List<Section> newSections = [];
            List<Handrecord> newHandrecordEnumerable = [];

            var sessionGuids = newSessionDtos.Select(s => s.SessionGuid).ToList();
            int recordsAffected = 0;
            // With replace set, every session of the current event is removed; otherwise only
            // sessions whose guids appear in the incoming batch are removed, so other sessions of
            // the event survive.
            if (replace)
            {
                recordsAffected = context.Sessions.Where(ses => ses.EventGuid == _currentEventGuid).ExecuteDelete();
            }
            else
            {
                recordsAffected = context.Sessions.Where(ses => sessionGuids.Contains(ses.SessionGuid)).ExecuteDelete();
            }

            // Runs after the session delete, so a scoring group with no sections at that point is
            // gone before the lookups below.
            if (context.ScoringGroups.Where(sg => !sg.Sections.Any()).ExecuteDelete() > 0)
            {
                CompositeErrorLogger.Info("One or more of the scoringgroups already existed. They have been deleted.");
            }

            // Player cleanup and the log message run only when at least one session row was
            // deleted.
            if (recordsAffected > 0)
            {
                context.Players.Where(player => !player.Participations.Any()).ExecuteDelete();
                CompositeErrorLogger.Info($"One or more of the sessions with session guids {string.Join(",", sessionGuids)} already existed. They have been deleted.");
            }


            foreach (var sessionDto in newSessionDtos)
            {
                var newSession = new Session(sessionDto);
                sessions.Add(newSession);
                newScoringGroupDtos.AddRange(sessionDto.ScoringGroups.ToList());
                foreach (var scoringGroupDto in sessionDto.ScoringGroups)
                {
                    // The lookup queries the database, keyed on the session's event guid or, when
                    // that is blank, its session guid; groups created earlier in this loop are not
                    // saved yet and so are not found here.
                    var scoringGroupEntity =
                        context.ScoringGroups.FirstOrDefault(
                            sg => sg.EventGuid == (sessionDto.EventGuid.IsNullOrWhiteSpace() ? sessionDto.SessionGuid : sessionDto.EventGuid)
                                && sg.ScoringGroupNumber == scoringGroupDto.ScoringGroupNumber);
                    var newScoringGroup = scoringGroupEntity == null;
                    if (newScoringGroup)
                    {
                        scoringGroupEntity = new ScoringGroup(scoringGroupDto, _currentEventGuid);
                        newScoringGroups.Add(scoringGroupEntity);
                    }
                    else
                    {
                        updateScoringGroups.Add(scoringGroupEntity);
                    }

                    foreach (var sectionDto in scoringGroupDto.Sections)
                    {
                        var sectionEntity = new Section(sectionDto, _currentEventGuid);

                        sectionEnumerable.Add(sectionEntity);
                        newSession.Sections.Add(sectionEntity);
                        // Sections of a new group are linked to it so they are saved with it; for
                        // a group already stored they are linked only through the session.
                        if (newScoringGroup)
                        {
                            scoringGroupEntity!.Sections.Add(sectionEntity);
                        }
                        else
                        {
                            newSections.Add(sectionEntity);
                        }

                    }

                    // Hand records are matched on the entity's event guid and group number, so a
                    // group that appears in two sessions pulls its hand records twice.
                    foreach (var handrecordDto in handrecordDtos.Where(hrdto =>
                        hrdto.EventGuid == scoringGroupEntity!.EventGuid
                        && hrdto.ScoringGroupNumber == scoringGroupEntity.ScoringGroupNumber).ToList())
                    {
                        var newHandrecordEntity = new Handrecord(scoringGroupEntity!.EventGuid, scoringGroupEntity.ScoringGroupNumber, handrecordDto);
                        newHandrecordEnumerable.Add(newHandrecordEntity);

                    }
                }

                // This runs once per session: the sections come from all session DTOs, while
                // allSections holds only the sessions built so far, ordered by TimeStamp; sections
                // with a blank TimeStamp are skipped.
                var touchedSections = newSessionDtos.SelectMany(ses => ses.ScoringGroups).SelectMany(sg => sg.Sections).ToList();

                List<Section> allSections = sessions.SelectMany(ses => ses.Sections).OrderBy(section => section.TimeStamp).ToList();

                foreach (var touchedSection in touchedSections.Where(sect2 => !sect2.TimeStamp.IsNullOrWhiteSpace()))
                {
                    CreateCombiSectionCouplings(allSections, touchedSection);
                }
            }

            context.Sessions.AddRange(sessions);
            // Sessions of one event can share a new scoring group; it is added once.
            context.ScoringGroups.AddRange(newScoringGroups.DistinctBy(sg => sg.ScoringGroupNumber));
            context.ScoringGroups.UpdateRange(updateScoringGroups);
            context.SaveChanges();
            // Removes the repeats from above: if sessions A and B both hold group 1, hand record 5
            // of group 1 is added twice and kept once.
            newHandrecordEnumerable = newHandrecordEnumerable.DistinctBy(hr =>
                                                                     new { hr.EventGuid, hr.ScoringGroupNumber, hr.HandrecordNumber })
                .ToList();
            if (newHandrecordEnumerable.Any())
            {
                // Written after SaveChanges, so the sessions and scoring groups are already
                // stored; the bulk insert goes outside the change tracker.
                context.BulkInsert(newHandrecordEnumerable);
            }
            return (true, sectionEnumerable);
        }
        catch (Exception ex)
        {
            CompositeErrorLogger.Error(ex);
            return (false, []);
        }
    }

}
