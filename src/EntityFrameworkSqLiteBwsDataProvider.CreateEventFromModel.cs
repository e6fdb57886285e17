/*
 * Writes an in-memory event model into the SQLite database as the current event, optionally
 * deleting the stored sessions for that event first. CreateEvent stamps the current event guid on
 * sessions, sections, scoring groups and hand records. It then sets aside each section's tables
 * and combi-section links so the graph can be saved in two passes inside one transaction. After
 * the first save gives every section an Id, it fills in the composite keys of the tables and
 * everything under them, restores the combi links as IDs, saves again and commits.
 * _currentEventGuid must be set before the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BellaLin.Quavovio.EfSqLiteDataProvider.Context;
using BellaLin.Quavovio.EfSqLiteDataProvider.Entities;
using BellaLin.Quavovio3.Infrastructure.Interfaces;
using BellaLin.Framework.Net5;
using BellaLin.Framework.Net5.Extensions;
using BellaLin.Framework.Net5.Interfaces;
using BellaLin.Framework.Net5.Logging;
using Microsoft.EntityFrameworkCore;

namespace BellaLin.Quavovio.EfSqLiteDataProvider;

public partial class EntityFrameworkSqLiteBwsDataProvider : IBwsReader, IBwsWriter, ITableManagement, IManageLocalEvents, IEventManagement
{
    /// <summary>
    /// Returns true only after the commit, and false when anything inside the try throws; the
    /// exception is logged rather than rethrown. A null model is checked outside the try, so it
    /// throws to the caller instead of returning false.
    /// </summary>
    public bool CreateEvent(BM3BasedEntityModel entityModel, bool replaceEvent = true)
    {
        DebugLogger.Debug( $"{nameof(CreateEvent)}({nameof(BM3BasedEntityModel)}, {nameof(replaceEvent)}:={replaceEvent})");
        if (entityModel == null)
        {
            throw new ArgumentNullException(nameof(entityModel));
        }

        try
        {
            _performanceLogger.Start();
            // This check sits inside the try, so a missing event guid is logged and yields false
            // rather than reaching the caller.
            if (_currentEventGuid.IsNullOrEmpty())
            {
                throw new InvalidOperationException("_currentEventGuid has no value.");
            }

            using var context = new BcsSqLiteDataContext();
            // Brings the database schema up to date before any delete or insert runs against it.
            context.Database.Migrate();
            // The deletes and both saves run in one transaction, so a failed save keeps the old event.
            using var transaction = context.Database.BeginTransaction();

            if (replaceEvent)
            {
                // ExecuteDelete runs straight against the database without going through the
                // change tracker. The scoring group and player deletes run after the session
                // delete so they see its effect, removing scoring groups without sections and
                // players without participations.
                context.Sessions.Where(ses => ses.EventGuid == _currentEventGuid).ExecuteDelete();
                context.ScoringGroups.Where(sg => !sg.Sections.Any()).ExecuteDelete();
                context.Players.Where(p => !p.Participations.Any()).ExecuteDelete();
            }

            // One timestamp is shared by every session in the model, so all of them record the
            // same LastOpened value.
            var lastOpened = DateTime.UtcNow;
            foreach (var session in entityModel.Sessions)
            {
                session.EventGuid = _currentEventGuid;
                session.LastOpened = lastOpened;
            }

            foreach (var section in from s in entityModel.Sessions
                     from section in s.Sections
                     select section)
            {
                section.EventGuid = _currentEventGuid;
            }

            foreach (var scoringGroup in entityModel.ScoringGroups)
            {
                scoringGroup.EventGuid = _currentEventGuid;
                foreach (var handrecord in scoringGroup.Handrecords)
                {
                    handrecord.ScoringGroupEventGuid = _currentEventGuid;
                }
            }

            // Each section's tables are kept aside in a dictionary keyed by the section object and
            // then cleared, so the first SaveChanges inserts sections without tables whose
            // SectionId is not yet known.
            var tablesPerSection = new Dictionary<Section, List<BridgeTable>>();
            foreach (var section in from s in entityModel.Sessions
                     from section in s.Sections
                     select section)
            {
                var tableList = section.Tables.ToList();
                tablesPerSection[section] = tableList;
                section.Tables = new List<BridgeTable>();
            }

            // Combi-section references are held aside and cleared, so the first save inserts
            // sections without these cross-links; they are set back as foreign-key IDs at the end,
            // once every section has an Id.
            var combiSections = new List<(Section section, Section? ns, Section? ew)>();
            foreach (var section in from s in entityModel.Sessions
                     from section in s.Sections
                     select section)
            {
                if (section.NorthSouthPairsCombiSection != null || section.EastWestPairsCombiSection != null)
                {
                    combiSections.Add((section, section.NorthSouthPairsCombiSection, section.EastWestPairsCombiSection));
                    section.NorthSouthPairsCombiSection = null;
                    section.EastWestPairsCombiSection = null;
                }
            }

            // Players are only added when the model has any.
            if (entityModel.Players.Any())
            {
                context.Players.AddRange(entityModel.Players);
            }

            context.ScoringGroups.AddRange(entityModel.ScoringGroups);
            context.Sessions.AddRange(entityModel.Sessions);
            // The first save inserts players, scoring groups, sessions and their sections, and
            // this is the point where section Ids are assigned.
            context.SaveChanges();

            // Section IDs are only known after the first SaveChanges, so the composite keys for
            // tables, quavovios, rounds, boards, results and movements are filled in here, each
            // level copying the key parts from its parent.
            foreach (var (section, tables) in tablesPerSection)
            {
                var sectionId = section.Id;
                foreach (var table in tables)
                {
                    table.SectionId = sectionId;
                    foreach (var bm in table.Quavovios)
                    {
                        bm.SectionId = sectionId;
                        // For example, a Quavovio at table 3 of the section with Id 7 gets the key
                        // parts (7, 3), and its settings and TD calls get (7, 3, direction of that
                        // Quavovio).
                        bm.TableNumber = table.TableNumber;
                        foreach (var setting in bm.Settings)
                        {
                            setting.SectionId = sectionId;
                            setting.TableNumber = table.TableNumber;
                            setting.Direction = bm.Direction;
                        }
                        foreach (var call in bm.TDCalls)
                        {
                            call.SectionId = sectionId;
                            call.TableNumber = table.TableNumber;
                            call.Direction = bm.Direction;
                        }
                    }
                    foreach (var round in table.Rounds)
                    {
                        round.SectionId = sectionId;
                        round.TableNumber = table.TableNumber;
                        foreach (var board in round.Boards)
                        {
                            board.SectionId = sectionId;
                            board.TableNumber = table.TableNumber;
                            board.RoundNumber = round.RoundNumber;
                            // A board result for board 12 in round 2 at table 3 of section 7 ends
                            // up with the key parts (7, 3, 2, 12).
                            foreach (var br in board.BoardResults)
                            {
                                br.SectionId = sectionId;
                                br.TableNumber = table.TableNumber;
                                br.RoundNumber = round.RoundNumber;
                                br.BoardNumber = board.BoardNumber;
                            }
                        }
                        foreach (var movement in round.Movements)
                        {
                            movement.SectionId = sectionId;
                            movement.TableNumber = table.TableNumber;
                            movement.RoundNumber = round.RoundNumber;
                            foreach (var p in movement.Participations)
                            {
                                p.SectionId = sectionId;
                                p.TableNumber = table.TableNumber;
                                p.RoundNumber = round.RoundNumber;
                            }
                        }
                    }
                }
                // The held-aside table list is put back on the section, and the tables are also
                // added to the context so the second save inserts them with their children.
                section.Tables = tables;
                if (tables.Any())
                {
                    context.BridgeTables.AddRange(tables);
                }
            }

            foreach (var (section, ns, ew) in combiSections)
            {
                // Only the sides that were set are restored; a null side leaves that ID property
                // as it already was.
                if (ns != null)
                {
                    section.NorthSouthPairsCombiSectionId = ns.Id;
                }
                if (ew != null)
                {
                    section.EastWestPairsCombiSectionId = ew.Id;
                }
            }

            // The second save writes the tables, their children and the combi IDs, and the commit
            // makes both saves and the deletes permanent together.
            context.SaveChanges();
            transaction.Commit();
            _performanceLogger.Stop(nameof(CreateEvent), null, nameof(EntityFrameworkSqLiteBwsDataProvider));
            return true;
        }
        catch(Exception ex)
        {
            // Failures are only logged, so the caller must check the returned false.
            CompositeErrorLogger.Error(ex);
            return false;
        }
    }
}
