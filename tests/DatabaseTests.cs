/*
 * Checks that a fresh database file is stored encrypted, that both expected migrations are
 * applied, and that deleting a session cascades through every row hanging below it. Each phase
 * uses its own context, so every check reads what was saved to the file rather than what a change
 * tracker still holds.
 */
using System.Text;
using BellaLin.Quavovio.EfSqLiteDataProvider.Context;
using BellaLin.Quavovio.EfSqLiteDataProvider.Entities;
using Microsoft.EntityFrameworkCore;

namespace BellaLin.Quavovio.EfSqLiteDataProvider.Tests;

public class DatabaseTests
{
    [Fact]
    public void UpdateDatabaseCreatesAnEncryptedDatabaseWhoseGraphCascades()
    {
        var path = TestDatabase.CreateFresh();

        var header = new byte[15];
        using (var file = File.OpenRead(path))
        {
            file.ReadExactly(header);
        }
        // A plain SQLite file starts with the 15 ASCII bytes "SQLite format 3", so any other
        // header shows the file content is not stored in the plain format.
        Assert.NotEqual("SQLite format 3", Encoding.ASCII.GetString(header));

        using (var context = new BcsSqLiteDataContext())
        {
            Assert.Equal(new[] { "20240520081959_Start", "20260524163320_Quavovio_KeepAlive" }, context.Database.GetAppliedMigrations());
            var session = new Session("S1", "Monday", "E1");
            context.ScoringGroups.Add(new ScoringGroup("E1", 1, ScoringTypes.UnknownOrNotRelevant));
            context.Sessions.Add(session);
            // Saves are staged because the section needs session.Id and the table needs
            // section.Id, and those ids only exist after the parent row is saved.
            context.SaveChanges();
            var section = new Section("E1", session.Id, 1, "A");
            context.Sections.Add(section);
            context.SaveChanges();
            var table = new BridgeTable(section.Id, 1);
            table.Quavovios.Add(new Entities.Quavovio(section.Id, 1, B3I_Direction.NorthSouth) { KeepAlive = true });
            var round = new Round(section.Id, 1, 1);
            round.Boards.Add(new Board(section.Id, 1, 1, 7));
            round.Movements.Add(new Movement(section.Id, 1, 1) { PairNorthSouth = 1, PairEastWest = 2 });
            table.Rounds.Add(round);
            context.BridgeTables.Add(table);
            context.SaveChanges();
        }

        using (var context = new BcsSqLiteDataContext())
        {
            // The context is new and tracks nothing, so the board and movement checks pass only if
            // GetFullRounds loads them together with the round.
            var round = context.GetFullRounds(context.Sections.Single().Id).Single();
            Assert.Equal(7, round.Boards.Single().BoardNumber);
            Assert.Equal(2, round.Movements.Single().PairEastWest);
            Assert.True(context.Quavovios.Single().KeepAlive);

            // Only the session is removed; the next context expects its sections, tables, devices,
            // rounds, boards and movements to be gone as well.
            context.Sessions.Remove(context.Sessions.Single());
            context.SaveChanges();
        }

        using (var context = new BcsSqLiteDataContext())
        {
            Assert.Empty(context.Sections);
            Assert.Empty(context.BridgeTables);
            Assert.Empty(context.Quavovios);
            Assert.Empty(context.Rounds);
            Assert.Empty(context.Boards);
            Assert.Empty(context.Movements);
        }
    }
}
