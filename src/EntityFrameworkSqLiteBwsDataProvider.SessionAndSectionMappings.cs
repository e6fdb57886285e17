/*
 * Read and write helpers for sessions and sections in an Entity Framework Core SQLite store. Every
 * method works on a context passed in by the caller. The read methods filter sessions or scoring
 * groups by an event or session GUID, flatten their sections with SelectMany and run the query
 * with ToList before turning each row into a tuple in memory. Several methods then build
 * dictionaries from those tuples. The one write method sets a session's ShowInApp flag and saves
 * at once.
 */
#nullable disable

using System.Collections.Generic;
using System.Linq;
using BellaLin.Quavovio.EfSqLiteDataProvider.Context;
using BellaLin.Quavovio.EfSqLiteDataProvider.Entities;
using BellaLin.Quavovio3.Infrastructure.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace BellaLin.Quavovio.EfSqLiteDataProvider;

public partial class EntityFrameworkSqLiteBwsDataProvider : IBwsReader, IBwsWriter, ITableManagement, IManageLocalEvents, IEventManagement
{
    protected bool MarkSessionForCloudUplaod(BcsSqLiteDataContext context, int sessionId, bool mark)
    {
        // Returns false without saving when no session has the id; otherwise it changes ShowInApp
        // to mark and saves right away.
        Session session = context.Sessions.FirstOrDefault(ses => ses.Id == sessionId);
        if (session == null)
            return false;
        session.ShowInApp = mark;
        context.SaveChanges();
        return true;
    }

    protected List<(int Id, string SessionGuid)> GetSessionIdMapping(BcsSqLiteDataContext context, string eventGuid)
    {
        // The database returns only Id and SessionGuid. The rows become tuples after ToList,
        // because an expression tree cannot contain a tuple literal.
        var sessions = context.Sessions.Where(session => session.EventGuid == eventGuid)
                           .Select(session => new {session.Id, session.SessionGuid}).ToList()
                           .Select(t => new { t.Id, t.SessionGuid }).ToList();
        return sessions.Select(t => (t.Id, t.SessionGuid)).ToList();
    }

    protected List<string> GetSessionGuidsForEvent(BcsSqLiteDataContext context, string eventGuid)
    {
        return context.Sessions.Where(session => session.EventGuid == eventGuid).Select(session => session.SessionGuid).ToList();
    }

    /// <summary>
    /// Keys are section letters and values are section ids, so section Id 7 with letters "A" gives
    /// {"A": 7}. ToDictionary throws if two sections of the session share the same letters.
    /// </summary>
    protected Dictionary<string, int> GetSectionLetterToIdMappingForSession(BcsSqLiteDataContext context, string sessionGuid)
    {
        var sectionIds = GetSectionIdsForSession(context, sessionGuid);
        return sectionIds.ToDictionary(id => id.Item2, id => id.Item1);
    }

    /// <summary>
    /// Maps letters to (Id, ScoringGroupNumber) for every scoring group of the event. Letters must
    /// be unique across all groups, or ToDictionary throws.
    /// </summary>
    protected Dictionary<string, (int Id, int ScoringGroupNumber)> GetSectionLetterToIdMappingForScoringGroup(BcsSqLiteDataContext context, string eventGuid)
    {
        var scoringGroupSections = GetSectionPropertiessForScoringGroups(context, eventGuid);
        //The Winners value is not used, 
        return scoringGroupSections.ToDictionary(id => id.Item2, id => (id.Item1, id.Item3));
    }

    /// <summary>
    /// The reverse lookup keys on section id, so duplicate letters do not throw here. Section ids
    /// that appear in more than one scoring group would throw.
    /// </summary>
    protected Dictionary<int, string> GetSectionIdToLettersMappingForScoringGroups(BcsSqLiteDataContext context, string eventGuid)
    {
        var scoringGroupSections = GetSectionPropertiessForScoringGroups(context, eventGuid);
        //The Winners value is not used, 
        return scoringGroupSections.ToDictionary(id => id.Item1, id => id.Item2);
    }

    /// <summary>
    /// Filters by the _currentEventGuid field rather than a parameter, so the event must be set
    /// before this is called.
    /// </summary>
    protected List<(int, string, BM3Infrastructure.Enums.WinnersType)> GetSectionIdsForEvent(BcsSqLiteDataContext context)
    {
        var sessionSections = context.Sessions.Where(session => session.EventGuid == _currentEventGuid)
                                  .SelectMany(session => session.Sections, (session, section) => new
                                  {
                                      section.Id,
                                      section.Letters,
                                      section.Winners,
                                  }).ToList();
        return sessionSections.Select(id => (id.Id, id.Letters, id.Winners)).ToList();
    }

    /// <summary>
    /// Returns (Id, Letters, Winners) for the sections of sessions matching sessionGuid, or an
    /// empty list when none match.
    /// </summary>
    protected List<(int, string, BM3Infrastructure.Enums.WinnersType)> GetSectionIdsForSession(
           BcsSqLiteDataContext context, string sessionGuid)
    {
        var sessionSections = context.Sessions.Where(session => session.SessionGuid == sessionGuid)
                                  .SelectMany(session => session.Sections, (session, section) => new
                                  {
                                      section.Id,
                                      section.Letters,
                                      section.Winners,
                                  }).ToList();
        return sessionSections.Select(id => (id.Id, id.Letters, id.Winners)).ToList();
    }

    //Returns the private id of the section ans the sectionLetters
    protected List<(int sectionId, string sectionLetters, int scoringGroupNumber, BM3Infrastructure.Enums.WinnersType winnersType)> GetSectionPropertiessForScoringGroups(BcsSqLiteDataContext context, string eventGuid, int? scoringGroubNumber = null)
    {
        // A null scoringGroubNumber keeps every scoring group of the event; a value such as 2
        // keeps only group 2.
        var sections = context.ScoringGroups.Where(scoringGroup => scoringGroup.EventGuid == eventGuid).Where(scoringGroup => scoringGroubNumber == null || scoringGroup.ScoringGroupNumber == scoringGroubNumber.Value)
                              .SelectMany(scoringGroup => scoringGroup.Sections, (scoringGroup, section) => new
                              {
                                  section.Id,
                                  section.Letters,
                                  section.ScoringGroupNumber,
                                  section.Winners
                              }).ToList();

        // ScoringGroupNumber is read from the section itself, not from the scoring group it was
        // reached through.
        return sections.Select(id => (id.Id, id.Letters, id.ScoringGroupNumber, id.Winners)).ToList();
    }

    /// <summary>
    /// Each tuple carries its session's GUID, so sections from different sessions can share letters
    /// without clashing.
    /// </summary>
    protected List<(int, string, string, int, BM3Infrastructure.Enums.WinnersType)> GetSectionPropertiessForSessions(BcsSqLiteDataContext context, string eventGuid)
    {
        var sessionSections = context.Sessions.Where(session => session.EventGuid == eventGuid)
                                     .SelectMany(session => session.Sections, (session, section) => new
                                     {
                                         section.Id,
                                         section.Letters,
                                         session.SessionGuid,
                                         section.ScoringGroupNumber,
                                         section.Winners
                                     }).ToList();

        return sessionSections.Select(id => (id.Id, id.Letters, id.SessionGuid, id.ScoringGroupNumber, id.Winners)).ToList();
    }
}
