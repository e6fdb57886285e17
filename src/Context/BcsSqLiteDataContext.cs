/*
 * An Entity Framework Core context over an SQLite file holding scoring data: event settings,
 * sessions, scoring groups, sections, tables, rounds, boards, results, movements and players.
 * Static members resolve the database path and build connection strings, and UpdateDatabase uses
 * them to migrate the default file and, if it differs, the configured one. An instance either
 * opens its own connection from ConnectionString() or reuses a connection passed to its
 * constructor, which is how migration targets one specific file. OnModelCreating declares the
 * composite keys and relationships. SaveChanges stamps modification times, and the query helpers
 * return lookup ids or rounds with their children.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BellaLin.Quavovio.EfSqLiteDataProvider.Entities;
using BellaLin.Framework.Net5.Interfaces;
using BellaLin.Framework.Net5.IO;
using BellaLin.Framework.Net5.Logging;
using BellaLin.Framework.Net5.Extensions;
using BellaLin.Framework.Net5.DatabaseWork.EfCore9;
using BM3Infrastructure.Enums;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace BellaLin.Quavovio.EfSqLiteDataProvider.Context
{
    public class BcsSqLiteDataContext : DbContext
    {
        private static readonly ILoggingService DebugLogger = LoggingProvider.GetLogger("DebugLogger");
        private static readonly ILoggingService ErrorLogger = LoggingProvider.GetLogger("ErrorLogger");
        /// <summary>
        /// Errors sent here are written to both the debug and the error logger.
        /// </summary>
        private static readonly ILoggingService CompositeErrorLogger = new CompositeLogger(DebugLogger, ErrorLogger);

        /// <summary>
        /// Set only by the connection-taking constructor; when null, OnConfiguring builds a
        /// connection from ConnectionString() instead. The caller owns this connection, and
        /// MigrateDatabase disposes it through its using block.
        /// </summary>
        private readonly SqliteConnection _preconfiguredConnection;

        private const string LocalApplicationDataFolderName = "BCS.Net";
        private const string ScoringFileFolder = "ScoringFiles";
        public static readonly string LocalAppDataPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), LocalApplicationDataFolderName, ScoringFileFolder);
        public static readonly string DatabaseFileName = "BellaLin.Quavovio.BCSData.db";

        private static string _fullDatabasePath;

        public static string FullDbatabasePath
        {
            // A null or empty override falls back to the default file under LocalAppDataPath, so
            // assigning an empty string restores the default path.
            get => _fullDatabasePath.IsNullOrEmpty() ? Path.Combine(LocalAppDataPath, DatabaseFileName) : _fullDatabasePath;
            set => _fullDatabasePath = value;
        }

        public static string ConnectionString(string databasePath = null)
        {
            // The path is wrapped in double quotes so paths with spaces parse. A null databasePath
            // uses FullDbatabasePath, so a caller that omits the argument follows any override
            // currently set.
            return $"Data Source=\"{databasePath ?? FullDbatabasePath}\";Password=DATABASE_PASSWORD_PLACEHOLDER";
        }

        public static void UpdateDatabase()
        {
            // Always ensure the default database is migrated.
            var defaultDatabasePath = Path.Combine(LocalAppDataPath, DatabaseFileName);
            // MigrateDatabase logs and swallows its own exceptions, so a failure on the default
            // file does not stop the configured file from being migrated.
            MigrateDatabase(defaultDatabasePath);

            // Additionally migrate the configured DB path if it differs.
            var configuredPath = FullDbatabasePath;
            // The comparison ignores case, so a configured path differing only in letter case
            // counts as the default and is not migrated twice.
            if (!string.Equals(configuredPath, defaultDatabasePath, StringComparison.OrdinalIgnoreCase))
            {
                MigrateDatabase(configuredPath);
            }
        }

        /// <summary>
        /// Migration runs only when PrepareMigrateDataContext returns true for the opened
        /// connection. Any exception is logged and swallowed, so callers of UpdateDatabase are not
        /// told that it failed.
        /// </summary>
        private static void MigrateDatabase(string databasePath)
        {
            try
            {
                using (var conn = new SqliteConnection(ConnectionString(databasePath)))
                {
                    bool isUpdated = MigrationHelper.PrepareMigrateDataContext(conn);
                    if (isUpdated)
                    {
                        // The context is built on the same connection so that the migration
                        // applies to databasePath rather than to FullDbatabasePath.
                        using (var context = new BcsSqLiteDataContext(conn))
                        {
                            MigrationHelper.Migrate(context);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CompositeErrorLogger.Error(e);
            }
        }

        public BcsSqLiteDataContext()
        {
            // Creates the folder for FullDbatabasePath so that SQLite can create the file on first
            // use.
            FileExtensions.EnsureBaseDirectory(FullDbatabasePath);
        }

        public BcsSqLiteDataContext(SqliteConnection connection)
        {
            // This ensures the folder of FullDbatabasePath, even when the passed connection points
            // at a different file.
            FileExtensions.EnsureBaseDirectory(FullDbatabasePath);
            _preconfiguredConnection = connection;
        }

        public DbSet<EventSetting> EventSettings { get; set; }
        public DbSet<Session> Sessions { get; set; }
        public DbSet<ScoringGroup> ScoringGroups { get; set; }
        public DbSet<Handrecord> Handrecords { get; set; }
        public DbSet<Section> Sections { get; set; }
        public DbSet<SectionQuavovioSetting> SectionQuavovioSettings { get; set; }
        public DbSet<BridgeTable> BridgeTables { get; set; }
        public DbSet<TDCall> TdCalls { get; set; }
        public DbSet<Entities.Quavovio> Quavovios { get; set; }
        public DbSet<QuavovioSetting> QuavovioSettings { get; set; }
        public DbSet<Round> Rounds { get; set; }
        public DbSet<Board> Boards { get; set; }
        public DbSet<BoardResult> BoardResults { get; set; }
        public DbSet<Movement> Movements { get; set; }
        public DbSet<Participation> Participations { get; set; }
        public DbSet<Player> Players { get; set; }
        public DbSet<KnownPlayer> KnownPlayers { get; set; }
        public DbSet<MovementValidationData> MovementValidationData { get; set; }
        public DbSet<PlayerValidationData> PlayerValidationData { get; set; }

        public override int SaveChanges()
        {
            // Every entry in the Modified state must map a ModifyDate property, because looking up
            // a missing property name throws. Added entries are not stamped. The value is local
            // time, not UTC.
            ChangeTracker.Entries().Where(e => e.State == EntityState.Modified).ToList().ForEach(e => e.Property("ModifyDate").CurrentValue = DateTime.Now);
            return base.SaveChanges();
        }

        protected override void OnConfiguring(DbContextOptionsBuilder options)
        { 
            // connect to sqlite database
            if (_preconfiguredConnection == null)
                options.UseSqlite(ConnectionString());
            else
                options.UseSqlite(_preconfiguredConnection);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // One settings row per event, keyed directly by its guid.
            modelBuilder.Entity<EventSetting>().HasKey(setting => setting.EventGuid);

            modelBuilder.Entity<Session>().HasIndex(ev => ev.SessionGuid).IsUnique();
            modelBuilder.Entity<ScoringGroup>().HasKey(sg => new { sg.EventGuid, sg.ScoringGroupNumber });
            modelBuilder.Entity<ScoringGroup>().Property(sg => sg.EventGuid).ValueGeneratedNever();
            modelBuilder.Entity<ScoringGroup>().Property(sg => sg.ScoringGroupNumber).ValueGeneratedNever();

            // Deleting a scoring group deletes its sections, matched on the same event guid and
            // group number pair.
            modelBuilder.Entity<ScoringGroup>().HasMany(sg => sg.Sections).WithOne()
                .HasForeignKey(section => new { section.EventGuid, section.ScoringGroupNumber }).OnDelete(DeleteBehavior.Cascade);

            modelBuilder.Entity<ScoringGroup>().HasMany(sg => sg.Handrecords).WithOne()
                .HasForeignKey(hr => new { ScoringGroupEventGuid = hr.ScoringGroupEventGuid, hr.ScoringGroupNumber })
                .OnDelete(DeleteBehavior.Cascade);
            // One hand record per board number within a scoring group. These rows are also removed
            // with the group.
            modelBuilder.Entity<Handrecord>().HasKey(hr => new { hr.ScoringGroupEventGuid, hr.ScoringGroupNumber, hr.BoardNumber });

            // Section letters are unique within an event, which lets GetSectionParameters take the
            // first match as the only one.
            modelBuilder.Entity<Section>().HasIndex(section => new { section.EventGuid, section.Letters }).IsUnique();
            // Optional one-to-one links to the sections combined for North-South and East-West
            // pairs. Deleting the referenced section nulls the link instead of deleting this
            // section.
            modelBuilder.Entity<Section>().HasOne(mov => mov.NorthSouthPairsCombiSection).WithOne()
                .HasForeignKey<Section>(section => section.NorthSouthPairsCombiSectionId)
                .IsRequired(false).OnDelete(DeleteBehavior.SetNull);
            modelBuilder.Entity<Section>().HasOne(mov => mov.EastWestPairsCombiSection).WithOne()
                .HasForeignKey<Section>(section => section.EastWestPairsCombiSectionId)
                .IsRequired(false).OnDelete(DeleteBehavior.SetNull);

            // Tables are numbered within a section, and Quavovio rows below add a direction to
            // that key.
            modelBuilder.Entity<BridgeTable>().HasKey(table => new { table.SectionId, table.TableNumber });

            modelBuilder.Entity<Entities.Quavovio>().HasKey(bm => new { bm.SectionId, bm.TableNumber, bm.Direction });

            // Settings and TD calls share the owner's section, table and direction as their
            // foreign key, and are deleted with it.
            modelBuilder.Entity<Entities.Quavovio>().HasMany(bm => bm.Settings).WithOne()
                .HasForeignKey(s => new { s.SectionId, s.TableNumber, s.Direction })
                .OnDelete(DeleteBehavior.Cascade);

            modelBuilder.Entity<Entities.Quavovio>().HasMany(bm => bm.TDCalls).WithOne()
                .HasForeignKey(s => new { s.SectionId, s.TableNumber, s.Direction })
                .OnDelete(DeleteBehavior.Cascade);

            modelBuilder.Entity<SectionQuavovioSetting>().HasKey(sestting => new { sestting.SectionId, sestting.SettingKey });
            modelBuilder.Entity<QuavovioSetting>().HasKey(bm => new { bm.SectionId, bm.TableNumber, bm.Direction, bm.SettingKey });

            modelBuilder.Entity<Round>().HasKey(round => new { round.SectionId, round.TableNumber, round.RoundNumber });
            // Optional one-to-one link from a movement to the teammates' movement, through the
            // three TeamOpponent columns.
            modelBuilder.Entity<Movement>().HasOne(mov => mov.TeamMatesMovement).WithOne()
                .HasForeignKey<Movement>(mov => new { mov.TeamOpponentSectionId, mov.TeamOpponentTableNumber, mov.TeamOpponentRoundNumber })
                .IsRequired(false);

            modelBuilder.Entity<Board>().HasKey(board => new { board.SectionId, board.TableNumber, board.RoundNumber, board.BoardNumber });

            modelBuilder.Entity<Board>().HasMany(board => board.BoardResults).WithOne().HasForeignKey(result => new
                {
                    result.SectionId, result.TableNumber, result.RoundNumber, result.BoardNumber
                }).
                OnDelete(DeleteBehavior.Cascade);
            // Each board holds one result per scoring side, deleted with the board.
            modelBuilder.Entity<BoardResult>().HasKey(result => new { result.SectionId, result.TableNumber, result.RoundNumber, result.BoardNumber, result.ScoringSide });
            // Optional link to the matching board elsewhere, through the four MatesBoard columns.
            // Deleting that board clears the link.
            modelBuilder.Entity<Board>().HasOne(brd => brd.MatesBoard).WithOne().HasForeignKey<Board>(
                bd => new { bd.MatesBoardSectionId, bd.MatesBoardTableNumber, bd.MatesBoardRoundNumber, bd.MatesBoardBoardNumber})
                .IsRequired(false).OnDelete(DeleteBehavior.SetNull);

            // Moment is part of the key, so one table round can have several movement rows, each
            // owning its participations.
            modelBuilder.Entity<Movement>().HasKey(mov => new { mov.SectionId, mov.TableNumber, mov.RoundNumber, mov.Moment });

            modelBuilder.Entity<Movement>().HasMany(mov => mov.Participations).WithOne().HasForeignKey(mov => new { mov.SectionId, mov.TableNumber, mov.RoundNumber, mov.Moment }).
                OnDelete(DeleteBehavior.Cascade);

            modelBuilder.Entity<Player>().HasKey(p => new { p.SessionGuid, p.PlayerNumber });

            // Deleting a player nulls the session guid and player number on the player's
            // participations rather than removing them.
            modelBuilder.Entity<Player>().HasMany(player => player.Participations)
                .WithOne(participation => participation.Player)
                .HasForeignKey(participation => new {participation.SessionGuid, participation.PlayerNumber})
                .OnDelete(DeleteBehavior.SetNull);

            // Known players are keyed by player number alone, unlike Player rows, which are scoped
            // to a session.
            modelBuilder.Entity<KnownPlayer>().HasKey(p => p.PlayerNumber);

            modelBuilder.Entity<Participation>().HasKey(p => new { p.SectionId, p.TableNumber, p.RoundNumber, p.Moment, p.Position });

            modelBuilder.Entity<Participation>().HasIndex(p => new
                {
                    p.SectionId,
                    p.RoundNumber,
                    p.Moment,
                    p.PlayerNumber
                }).IsUnique(); // each player can only appear once per (section, round, moment)


            // At most one validation row per session and section letters.
            modelBuilder.Entity<MovementValidationData>().HasIndex(data => new {data.SessionGuid, data.SectionLetters}).IsUnique();
            modelBuilder.Entity<PlayerValidationData>().HasKey(data => new {data.SessionGuid, data.PlayerNumber});
        }

        /// <summary>
        /// The tuple order is event guid first, then the session row id. An unknown session yields
        /// (null, 0).
        /// </summary>
        protected async Task<(string, int)> GetEventGuidForSession(string sessionGuid)
        {
            return await Sessions.Where(session => session.SessionGuid == sessionGuid).Select(session =>
                new
                {
                    session.Id,
                    session.EventGuid
                }).FirstOrDefaultAsync() is {} ev ? (ev.EventGuid, ev.Id) : (null, 0);
        }

        /// <summary>
        /// An unknown event or section yields (0, 0, default), so an Id of 0 signals that nothing
        /// was found.
        /// </summary>
        protected async Task<(int Id, int ScoringGroupNumber, WinnersType Winners)> GetSectionParameters(string eventGuid, string sectionLetters)
        {
            var eventSection = await Sections.Where(section => section.EventGuid == eventGuid && section.Letters == sectionLetters).Select(section =>
                new
                {
                    section.Id,
                    section.ScoringGroupNumber,
                    section.Winners
                }).FirstOrDefaultAsync();
            return eventSection != null
                ? (eventSection.Id, eventSection.ScoringGroupNumber, eventSection.Winners)
                : (0, 0, default);
        }

        /// <summary>
        /// The roundNumber and startingWithRound filters apply only when tableNumber is given, and
        /// both may apply together. For example, with table 3 and startingWithRound 2, the method
        /// returns rounds 2 and later of table 3. Without a table number, it returns every round of
        /// the section, whatever round filters are passed.
        /// </summary>
        public List<Round> GetFullRounds(int sectionId, int? tableNumber = null, int? roundNumber = null, int? startingWithRound=null)
        {
            var query = Rounds
                .Include(round => round.Movements)
                .Include(round => round.Boards)
                .Where(round => round.SectionId == sectionId);
            if (tableNumber.HasValue)
            {
                query = query.Where(round => round.TableNumber == tableNumber.Value);
                if (roundNumber.HasValue)
                    query = query.Where(round => round.RoundNumber == roundNumber.Value);
                if (startingWithRound != null)
                    query = query.Where(round => round.RoundNumber >= startingWithRound.Value);
            }

            // Movements and boards are loaded eagerly with each round, and the query runs
            // synchronously.
            return query.ToList();
        }
    }
}
