/*
 * Loads the current event's sessions from the SQLite context with their sections, tables, rounds
 * and boards, optionally with board results, and turns them into a ModelBasedEventData. Reading
 * also stamps each loaded session's LastOpened with the current UTC time and saves it, so the call
 * writes as well as reads. After saving, sections are filtered and sorted by letters, and
 * Quavovios are loaded into the tracked graph. Scoring groups, players and TD calls are queried
 * separately and handed with the sessions to the converter. Every exception is logged and yields
 * null.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BellaLin.Quavovio.EfSqLiteDataProvider.Context;
using BellaLin.Quavovio.EfSqLiteDataProvider.Entities;
using BellaLin.Quavovio3.Infrastructure;
using BellaLin.Quavovio3.Infrastructure.Interfaces;
using BellaLin.Quavovio3.Infrastructure.Models;
using Microsoft.EntityFrameworkCore;

#endregion

namespace BellaLin.Quavovio.EfSqLiteDataProvider
{
    public partial class EntityFrameworkSqLiteBwsDataProvider : IBwsReader, IBwsWriter, ITableManagement, IManageLocalEvents, IEventManagement
    {
        /// <summary>
        /// Null or empty filters mean no filtering. The session filter applies in the query and the
        /// section filter in memory, matched against section Letters.
        /// </summary>
        private ModelBasedEventData GetFullSessions(bool includeResults, IEnumerable<string> sectionFilter = null, IEnumerable<string> sessionFilter = null)
        {
            try
            {
                // Paired with the Stop in the finally block, so the timing is logged on success
                // and on failure.
                _performanceLogger.Start();
                // One context serves every query below. The Quavovio fix-up depends on this,
                // because it only links entities tracked by the same context.
                using (var context = new BcsSqLiteDataContext())
                {
                    var result = new List<BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Session>();
                    var sections = new List<BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Section>();
                    IQueryable<BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Session> sessions;
                    // The two queries differ only in whether board results are eager-loaded. Keep
                    // their other includes and filters in step. A section filter implicitly
                    // requests results.
                    if (includeResults || (sectionFilter != null && sectionFilter.Any()))
                    {
                        sessions =
                            context.Sessions.Include(ev => ev.Sections)
                                .ThenInclude(sctn => sctn.Tables)
                                .ThenInclude(tbl => tbl.Rounds)
                                .ThenInclude(rnd => rnd.Boards)
                                .ThenInclude(brd => brd.BoardResults)
                                .Include(ev => ev.Sections)
                                .ThenInclude(sctn => sctn.NorthSouthPairsCombiSection)
                                .Include(ev => ev.Sections)
                                .ThenInclude(sctn => sctn.EastWestPairsCombiSection)
                                .Where(ses => ses.EventGuid == _currentEventGuid)
                                .Where((ses => sessionFilter == null || !sessionFilter.Any() || sessionFilter.Contains(ses.SessionGuid)));
                    }
                    else
                    {
                        sessions = context.Sessions.Include(ev => ev.Sections)
                            .ThenInclude(sctn => sctn.Tables)
                            .ThenInclude(tbl => tbl.Rounds)
                            .ThenInclude(rnd => rnd.Boards)
                            .Include(ev => ev.Sections)
                            .ThenInclude(sctn => sctn.NorthSouthPairsCombiSection)
                            .Include(ev => ev.Sections)
                            .ThenInclude(sctn => sctn.EastWestPairsCombiSection)
                            .Where(ses => ses.EventGuid == _currentEventGuid)
                            .Where((ses => sessionFilter == null || !sessionFilter.Any() || sessionFilter.Contains(ses.SessionGuid)));
                    }
                    // The query runs here. Later steps work on this materialized list, not on the
                    // IQueryable.
                    result = sessions.ToList();

                    // The sessions are tracked, so SaveChanges writes this timestamp back for each
                    // loaded session.
                    foreach (var ses in result)
                    {
                        ses.LastOpened = DateTime.UtcNow;
                    }
                    // If a later step throws, this save has already been committed even though the
                    // method returns null.
                    context.SaveChanges();

                    // This filtering and reordering comes after SaveChanges, so it only shapes the
                    // returned model. A null or empty section filter keeps every section.
                    foreach (var ev in result)
                    {
                        ev.Sections = ev.Sections.Where(s => sectionFilter == null || !sectionFilter.Any() || sectionFilter.Contains(s.Letters)).OrderBy(s => s.Letters).ToList();
                    }
                    // The queried Quavovios are thrown away on purpose. Because the context
                    // tracks them, EF Core fix-up attaches them to the loaded tables, one query
                    // per section.
                    foreach (var gr in result.SelectMany(ev => ev.Sections).OrderBy(s => s.Letters).SelectMany(section => section.Tables, (section, table) => new { section, table }).GroupBy(b => b.table.SectionId, b => b.table))
                    {
                        // Tables are grouped by SectionId so that each section issues one query
                        // for all its table numbers instead of one query per table.
                        var sectionId = gr.Key;
                        var tableNumbers = gr.Select(el => el.TableNumber).ToList();
                        context.Quavovios.Where(bm => bm.SectionId == sectionId && tableNumbers.Contains(bm.TableNumber))
                            .ToList();
                    }

                    var scoringGroups = new List<BellaLin.Quavovio.EfSqLiteDataProvider.Entities.ScoringGroup>();
                    var sectionIds = result.SelectMany(e => e.GetSectionIds()).ToList();
                    // Scoring groups are matched only by event GUID, so the session and section
                    // filters do not narrow them.
                    scoringGroups = context.ScoringGroups
                        .Include(sg => sg.Handrecords)
                        .Where(sg => sg.EventGuid == _currentEventGuid)
                        .ToList();

                    // The Movements rows are materialized first and then flattened in memory to
                    // their Participations, with each participation's Player loaded.
                    var participations = context.Movements
                        .Include(m => m.Participations)
                        .ThenInclude(p => p.Player)
                        .Where(movement => sectionIds.Contains(movement.SectionId)).ToList().SelectMany(m => m.Participations).ToList();

                    // Built from the filtered sections. ToDictionary throws on a repeated Id, and
                    // the catch below would turn that into a null result.
                    var sectionIdToLettersDict = result.SelectMany(ev => ev.Sections).ToDictionary(s => s.Id, s => s.Letters);

                    var sessionGuids = result.Select(ses => ses.SessionGuid).ToList();
                    // Players are selected by session GUID, not by section, so a section filter
                    // does not reduce this list.
                    var players = context.Players.Where(player => (sessionGuids.Contains(player.SessionGuid))).ToList();

                    // TD calls are limited to the section ids gathered from the loaded sessions.
                    var tdCalls = context.TdCalls.Where(tdCall => sectionIds.Contains(tdCall.SectionId)).ToList();


                    var dataSet =
                        new BM3BasedEntityModel()
                        {
                            Sessions = result,
                            ScoringGroups = scoringGroups,
                            Players = players,
                            TDCalls = tdCalls
                        };

                    // The converter receives the entity graph and the id-to-letters map and
                    // produces the result returned to the caller.
                    var converter = new BM3EntityToModelConverter();
                    return converter.Convert(dataSet, sectionIdToLettersDict);
                }
            }
            catch (Exception ex)
            {
                // Errors are not rethrown. Callers must treat a null return as failure.
                CompositeErrorLogger.Error(ex);
                return null;
            }
            finally
            {
                _performanceLogger.Stop("GetFullSessions");
            }
        }
    }
}
