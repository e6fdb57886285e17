/*
 * Adds a non-null KeepAlive flag to the Quavovios table of the SQLite store, and records the full
 * entity model as it stands once that column exists. Up adds one boolean column and Down drops it
 * again. The two are inverses, except that the stored values are lost on the way down.
 * BuildTargetModel does not touch the database. Using entity name strings rather than CLR types,
 * it rebuilds the tables, keys, indexes and relationships EF Core expects after Up has run: first
 * every entity's columns, then the foreign keys with their delete rules, then the collection
 * navigations.
 */
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional
using Microsoft.EntityFrameworkCore;

namespace BellaLin.Quavovio.EfSqLiteDataProvider.Migrations
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(BellaLin.Quavovio.EfSqLiteDataProvider.Context.BcsSqLiteDataContext))]
    [Microsoft.EntityFrameworkCore.Migrations.Migration("20260524163320_Quavovio_KeepAlive")]
    public class Quavovio_KeepAlive : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <inheritdoc />
        protected override void Up(Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            // Adding a NOT NULL column to a table that already has rows needs a default, so every
            // existing Quavovios row gets false (stored as 0 in the SQLite INTEGER column).
            // Removing the default or making the column nullable changes how the rows already
            // there are filled.
            migrationBuilder.AddColumn<bool>(
                name: "KeepAlive",
                table: "Quavovios",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every stored KeepAlive value. A row that held true,
            // taken through Down and then Up again, comes back false, because Up fills rows that
            // already exist with its default rather than with anything remembered.
            migrationBuilder.DropColumn(
                name: "KeepAlive",
                table: "Quavovios");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(Microsoft.EntityFrameworkCore.ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "10.0.7");

            // A Board row is identified by section, table, round and board number, so one board
            // number appears as separate rows when it is played at two tables. For example, board
            // 5 at table 1 round 2 and board 5 at table 3 round 2 are two rows. The four nullable
            // MatesBoard columns point at another Board through a one-to-one link that is set up
            // in the relationships part further down.
            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Board", b =>
                {
                    b.Property<int>("SectionId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("TableNumber")
                        .HasColumnType("INTEGER");

                    b.Property<int>("RoundNumber")
                        .HasColumnType("INTEGER");

                    b.Property<int>("BoardNumber")
                        .HasColumnType("INTEGER");

                    // SQLite has no date column type, so every DateTime in this model, including
                    // each CreateDate and ModifyDate, maps to a TEXT column.
                    b.Property<System.DateTime>("CreateDate")
                        .HasColumnType("TEXT");

                    // The mate columns are nullable ints, so a board with no mate stores NULL in
                    // all four, while the key columns above can never be NULL.
                    b.Property<int?>("MatesBoardBoardNumber")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("MatesBoardRoundNumber")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("MatesBoardSectionId")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("MatesBoardTableNumber")
                        .HasColumnType("INTEGER");

                    b.Property<System.DateTime>("ModifyDate")
                        .HasColumnType("TEXT");

                    // The column order of this key matters: BoardResult's foreign key lists the
                    // same four columns in the same order to find its board.
                    b.HasKey("SectionId", "TableNumber", "RoundNumber", "BoardNumber");

                    // Because this index is unique across the four mate columns, two boards cannot
                    // name the same mate. SQLite treats NULLs as distinct in a unique index, so
                    // any number of boards with no mate can exist together.
                    b.HasIndex("MatesBoardSectionId", "MatesBoardTableNumber", "MatesBoardRoundNumber", "MatesBoardBoardNumber")
                        .IsUnique();

                    b.ToTable("Boards");
                });

            // A result is keyed by its board plus ScoringSide, so a board holds at most one result
            // per side value. For example, board (1, 2, 3, 7) with ScoringSide 0 and with
            // ScoringSide 1 are two rows, but a second row for side 0 clashes with the first.
            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.BoardResult", b =>
                {
                    b.Property<int>("SectionId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("TableNumber")
                        .HasColumnType("INTEGER");

                    b.Property<int>("RoundNumber")
                        .HasColumnType("INTEGER");

                    b.Property<int>("BoardNumber")
                        .HasColumnType("INTEGER");

                    b.Property<int>("ScoringSide")
                        .HasColumnType("INTEGER");

                    // Completed is a signed byte rather than a bool, so it can hold any value from
                    // -128 to 127, all kept in an INTEGER column.
                    b.Property<sbyte>("Completed")
                        .HasColumnType("INTEGER");

                    b.Property<System.DateTime>("CreateDate")
                        .HasColumnType("TEXT");

                    b.Property<int>("DeclarerDirection")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Denomination")
                        .HasColumnType("INTEGER");

                    // IsDeleted only marks a row; it does not stop the Board cascade further down
                    // from physically deleting the row together with its board.
                    b.Property<bool>("IsDeleted")
                        .HasColumnType("INTEGER");

                    b.Property<int>("LeadCardCard")
                        .HasColumnType("INTEGER");

                    b.Property<int>("LeadCardSuit")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Level")
                        .HasColumnType("INTEGER");

                    b.Property<System.DateTime>("ModifyDate")
                        .HasColumnType("TEXT");

                    b.Property<int>("PairPlayer")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("PairSwitch")
                        .HasColumnType("INTEGER");

                    b.Property<int>("ScorePoints")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Source")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Stake")
                        .HasColumnType("INTEGER");

                    b.Property<int>("SuspicionLevel")
                        .HasColumnType("INTEGER");

                    b.Property<int>("TotalTricks")
                        .HasColumnType("INTEGER");

                    b.HasKey("SectionId", "TableNumber", "RoundNumber", "BoardNumber", "ScoringSide");

                    b.ToTable("BoardResults");
                });

            // A table is keyed by section and table number, so table numbers repeat from one
            // section to the next. Both Rounds and Quavovios use this pair as their foreign key.
            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.BridgeTable", b =>
                {
                    b.Property<int>("SectionId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("TableNumber")
                        .HasColumnType("INTEGER");

                    b.Property<System.DateTime>("CreateDate")
                        .HasColumnType("TEXT");

                    // KeepQuavoviosAlive appears on BridgeTable and Section. The per-terminal
                    // KeepAlive flag is set up in the Quavovio entity below.
                    b.Property<bool>("KeepQuavoviosAlive")
                        .HasColumnType("INTEGER");

                    b.Property<System.DateTime>("ModifyDate")
                        .HasColumnType("TEXT");

                    b.HasKey("SectionId", "TableNumber");

                    b.ToTable("BridgeTables");
                });

            // There is one Quavovio row per section, table and Direction, so a table holds at most
            // one device row per direction value. QuavovioSetting and TDCall both point back at
            // this three-column key.
            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Quavovio", b =>
                {
                    b.Property<int>("SectionId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("TableNumber")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Direction")
                        .HasColumnType("INTEGER");

                    // BatteryLevel is a byte, so it can only hold 0 to 255.
                    b.Property<byte>("BatteryLevel")
                        .HasColumnType("INTEGER");

                    b.Property<int>("BmType")
                        .HasColumnType("INTEGER");

                    b.Property<int>("ConnectionMode")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("ConnectionState")
                        .HasColumnType("INTEGER");

                    b.Property<System.DateTime>("CreateDate")
                        .HasColumnType("TEXT");

                    // This is the column that Up creates. Its bool type and INTEGER column type
                    // match the AddColumn call, and it needs no IsRequired because a non-nullable
                    // bool already maps to NOT NULL.
                    b.Property<bool>("KeepAlive")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("LockedState")
                        .HasColumnType("INTEGER");

                    // Strings are nullable by default, so IsRequired is what makes MacAddress, and
                    // SerialNumber below, NOT NULL TEXT columns.
                    b.Property<string>("MacAddress")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<System.DateTime>("ModifyDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("SerialNumber")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasKey("SectionId", "TableNumber", "Direction");

                    b.ToTable("Quavovios");
                });

            // A setting belongs to a single Quavovio and is keyed by that device's key plus
            // SettingKey. Writing the same SettingKey twice for one device is therefore a key
            // clash, not a second value.
            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.QuavovioSetting", b =>
                {
                    b.Property<int>("SectionId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("TableNumber")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Direction")
                        .HasColumnType("INTEGER");

                    // SettingKey has no IsRequired, but it is part of the primary key and EF
                    // treats key properties as required, so it is never NULL.
                    b.Property<string>("SettingKey")
                        .HasColumnType("TEXT");

                    b.Property<int>("BmType")
                        .HasColumnType("INTEGER");

                    b.Property<System.DateTime>("CreateDate")
                        .HasColumnType("TEXT");

                    b.Property<System.DateTime>("ModifyDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("SettingValue")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasKey("SectionId", "TableNumber", "Direction", "SettingKey");

                    b.ToTable("QuavovioSettings");
                });

            // EventSettings has one row per EventGuid string and takes part in no relationship in
            // this model, so no cascade from sessions, sections or scoring groups reaches it.
            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.EventSetting", b =>
                {
                    b.Property<string>("EventGuid")
                        .HasColumnType("TEXT");

                    b.Property<bool>("AutoShutDown")
                        .HasColumnType("INTEGER");

                    b.Property<System.DateTime>("CreateDate")
                        .HasColumnType("TEXT");

                    b.Property<System.DateTime>("ModifyDate")
                        .HasColumnType("TEXT");

                    b.Property<bool>("ShutDownNow")
                        .HasColumnType("INTEGER");

                    b.HasKey("EventGuid");

                    b.ToTable("EventSettings");
                });

            // A hand record is keyed by scoring group (event string and number) plus board number,
            // giving one row per board in a group. It hangs off ScoringGroup, not off any section,
            // table or round.
            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Handrecord", b =>
                {
                    b.Property<string>("ScoringGroupEventGuid")
                        .HasColumnType("TEXT");

                    b.Property<int>("ScoringGroupNumber")
                        .HasColumnType("INTEGER");

                    b.Property<int>("BoardNumber")
                        .HasColumnType("INTEGER");

                    b.Property<System.DateTime>("CreateDate")
                        .HasColumnType("TEXT");

                    // The sixteen hand columns, four seats by four suits, are all required TEXT,
                    // so a Handrecord can only be saved with every one of them set.
                    b.Property<string>("EastClubs")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("EastDiamonds")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("EastHearts")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("EastSpades")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<System.DateTime>("ModifyDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("NorthClubs")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("NorthDiamonds")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("NorthHearts")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("NorthSpades")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int>("Source")
                        .HasColumnType("INTEGER");

                    b.Property<string>("SouthClubs")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("SouthDiamonds")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("SouthHearts")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("SouthSpades")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("WestClubs")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("WestDiamonds")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("WestHearts")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("WestSpades")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // There are twenty non-nullable integer columns, one per seat for each of the
                    // four suits and NoTrump.
                    b.Property<int>("dd_EastClubs")
                        .HasColumnType("INTEGER");

                    b.Property<int>("dd_EastDiamonds")
                        .HasColumnType("INTEGER");

                    b.Property<int>("dd_EastHearts")
                        .HasColumnType("INTEGER");

                    b.Property<int>("dd_EastNoTrump")
                        .HasColumnType("INTEGER");

                    b.Property<int>("dd_EastSpades")
                        .HasColumnType("INTEGER");

                    b.Property<int>("dd_NorthClubs")
                        .HasColumnType("INTEGER");

                    b.Property<int>("dd_NorthDiamonds")
                        .HasColumnType("INTEGER");

                    b.Property<int>("dd_NorthHearts")
                        .HasColumnType("INTEGER");

                    b.Property<int>("dd_NorthNoTrump")
                        .HasColumnType("INTEGER");

                    b.Property<int>("dd_NorthSpades")
                        .HasColumnType("INTEGER");

                    b.Property<int>("dd_SouthClubs")
                        .HasColumnType("INTEGER");

                    b.Property<int>("dd_SouthDiamonds")
                        .HasColumnType("INTEGER");

                    b.Property<int>("dd_SouthHearts")
                        .HasColumnType("INTEGER");

                    b.Property<int>("dd_SouthNoTrump")
                        .HasColumnType("INTEGER");

                    b.Property<int>("dd_SouthSpades")
                        .HasColumnType("INTEGER");

                    b.Property<int>("dd_WestClubs")
                        .HasColumnType("INTEGER");

                    b.Property<int>("dd_WestDiamonds")
                        .HasColumnType("INTEGER");

                    b.Property<int>("dd_WestHearts")
                        .HasColumnType("INTEGER");

                    b.Property<int>("dd_WestNoTrump")
                        .HasColumnType("INTEGER");

                    b.Property<int>("dd_WestSpades")
                        .HasColumnType("INTEGER");

                    b.HasKey("ScoringGroupEventGuid", "ScoringGroupNumber", "BoardNumber");

                    b.ToTable("Handrecords");
                });

            // A movement is one Moment within a round at a table, keyed by the Round key plus
            // Moment. For example, section 1, table 2, round 4 can hold moments 0 and 1 as two
            // rows.
            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Movement", b =>
                {
                    b.Property<int>("SectionId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("TableNumber")
                        .HasColumnType("INTEGER");

                    b.Property<int>("RoundNumber")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Moment")
                        .HasColumnType("INTEGER");

                    b.Property<System.DateTime>("CreateDate")
                        .HasColumnType("TEXT");

                    // The four seat columns are nullable, so a seat may be left empty.
                    // PairNorthSouth, PairEastWest, TeamNS and TeamEW are non-null ints and always
                    // hold a number.
                    b.Property<int?>("East")
                        .HasColumnType("INTEGER");

                    b.Property<System.DateTime>("ModifyDate")
                        .HasColumnType("TEXT");

                    b.Property<int?>("North")
                        .HasColumnType("INTEGER");

                    b.Property<int>("PairEastWest")
                        .HasColumnType("INTEGER");

                    b.Property<int>("PairNorthSouth")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("South")
                        .HasColumnType("INTEGER");

                    b.Property<int>("TeamEW")
                        .HasColumnType("INTEGER");

                    b.Property<int>("TeamNS")
                        .HasColumnType("INTEGER");

                    // The three TeamOpponent columns are nullable and together form the foreign
                    // key of the optional one-to-one link defined in the relationships part.
                    b.Property<int?>("TeamOpponentRoundNumber")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("TeamOpponentSectionId")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("TeamOpponentTableNumber")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("West")
                        .HasColumnType("INTEGER");

                    b.HasKey("SectionId", "TableNumber", "RoundNumber", "Moment");

                    // No two movements may point at the same TeamOpponent section, table and
                    // round. Movements with these columns left NULL never clash, since SQLite
                    // treats NULLs as distinct.
                    b.HasIndex("TeamOpponentSectionId", "TeamOpponentTableNumber", "TeamOpponentRoundNumber")
                        .IsUnique();

                    b.ToTable("Movements");
                });

            // This is a standalone table with a generated integer Id and no foreign keys. Its
            // unique index allows only one row per SessionGuid and SectionLetters pair.
            // SerializedData is required TEXT whose content the database does not inspect.
            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.MovementValidationData", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<System.DateTime>("CreateDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("EventGuid")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<System.DateTime>("ModifyDate")
                        .HasColumnType("TEXT");

                    // Processed is a plain flag with a default-free bool mapping, so every row
                    // must be saved with it set to true or false.
                    b.Property<bool>("Processed")
                        .HasColumnType("INTEGER");

                    b.Property<int>("ScoringGroupNumber")
                        .HasColumnType("INTEGER");

                    b.Property<string>("SectionLetters")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("SerializedData")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("SessionGuid")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("SessionGuid", "SectionLetters")
                        .IsUnique();

                    b.ToTable("MovementValidationData");
                });

            // A participation fills one Position within a movement moment; its key is the Movement
            // key plus Position. The player it refers to is given separately by the SessionGuid
            // and PlayerNumber pair.
            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Participation", b =>
                {
                    b.Property<int>("SectionId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("TableNumber")
                        .HasColumnType("INTEGER");

                    b.Property<int>("RoundNumber")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Moment")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Position")
                        .HasColumnType("INTEGER");

                    b.Property<System.DateTime>("CreateDate")
                        .HasColumnType("TEXT");

                    b.Property<System.DateTime>("ModifyDate")
                        .HasColumnType("TEXT");

                    // PlayerNumber and SessionGuid are nullable TEXT. The SetNull rule on the
                    // Player link needs this: deleting a player clears these two columns and keeps
                    // the participation row.
                    b.Property<string>("PlayerNumber")
                        .HasColumnType("TEXT");

                    b.Property<string>("SessionGuid")
                        .HasColumnType("TEXT");

                    b.Property<int>("Source")
                        .HasColumnType("INTEGER");

                    b.HasKey("SectionId", "TableNumber", "RoundNumber", "Moment", "Position");

                    // This non-unique index covers the two columns of the foreign key to Player,
                    // so looking up a player's participations does not scan the table.
                    b.HasIndex("SessionGuid", "PlayerNumber");

                    // A player number can appear only once per section, round and moment, whatever
                    // the table or position. For example, PlayerNumber "12" at table 2 and again
                    // at table 5 in section 1, round 3, moment 0 is rejected. Rows whose
                    // PlayerNumber is NULL do not clash.
                    b.HasIndex("SectionId", "RoundNumber", "Moment", "PlayerNumber")
                        .IsUnique();

                    b.ToTable("Participations");
                });

            // Players are keyed by session string and player number, both TEXT, with no integer
            // id. No foreign key runs from Player to Session, so the Session cascade does not
            // remove players.
            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Player", b =>
                {
                    b.Property<string>("SessionGuid")
                        .HasColumnType("TEXT");

                    b.Property<string>("PlayerNumber")
                        .HasColumnType("TEXT");

                    b.Property<string>("CountryCode")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<System.DateTime>("CreateDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("FirstName")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("LastName")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<System.DateTime>("ModifyDate")
                        .HasColumnType("TEXT");

                    b.Property<int>("Source")
                        .HasColumnType("INTEGER");

                    b.HasKey("SessionGuid", "PlayerNumber");

                    b.ToTable("Players");
                });

            // This entity has the same key as Player, but it carries only the two dates and takes
            // part in no relationship, so its rows neither need nor create a Player.
            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.PlayerValidationData", b =>
                {
                    b.Property<string>("SessionGuid")
                        .HasColumnType("TEXT");

                    b.Property<string>("PlayerNumber")
                        .HasColumnType("TEXT");

                    b.Property<System.DateTime>("CreateDate")
                        .HasColumnType("TEXT");

                    b.Property<System.DateTime>("ModifyDate")
                        .HasColumnType("TEXT");

                    b.HasKey("SessionGuid", "PlayerNumber");

                    b.ToTable("PlayerValidationData");
                });

            // A round is keyed by section, table and round number. It sits between BridgeTable and
            // its Boards and Movements, which both extend this key with one more column.
            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Round", b =>
                {
                    b.Property<int>("SectionId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("TableNumber")
                        .HasColumnType("INTEGER");

                    b.Property<int>("RoundNumber")
                        .HasColumnType("INTEGER");

                    b.Property<System.DateTime>("CreateDate")
                        .HasColumnType("TEXT");

                    b.Property<System.DateTime>("ModifyDate")
                        .HasColumnType("TEXT");

                    b.HasKey("SectionId", "TableNumber", "RoundNumber");

                    b.ToTable("Rounds");
                });

            // A scoring group is keyed by event string and group number and has no parent in this
            // model. Removing one cascades to its Handrecords and to its Sections.
            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.ScoringGroup", b =>
                {
                    b.Property<string>("EventGuid")
                        .HasColumnType("TEXT");

                    b.Property<int>("ScoringGroupNumber")
                        .HasColumnType("INTEGER");

                    b.Property<System.DateTime>("CreateDate")
                        .HasColumnType("TEXT");

                    b.Property<System.DateTime>("ModifyDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.Property<int>("ScoringMethod")
                        .HasColumnType("INTEGER");

                    b.HasKey("EventGuid", "ScoringGroupNumber");

                    b.ToTable("ScoringGroups");
                });

            // A section has a generated integer Id. The entities below it carry that Id as
            // SectionId inside their composite keys instead of having ids of their own.
            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Section", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<System.DateTime>("CreateDate")
                        .HasColumnType("TEXT");

                    // The two combi-section ids are nullable self references, each made unique
                    // further down, so a section can be named as the east-west combi section of at
                    // most one other section, and likewise for north-south.
                    b.Property<int?>("EastWestPairsCombiSectionId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("EventGuid")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int>("GameType")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsCombiSection")
                        .HasColumnType("INTEGER");

                    // The section-level flag is a column of its own, separate from BridgeTable's;
                    // no constraint in this model keeps the two values in step.
                    b.Property<bool>("KeepQuavoviosAlive")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Letters")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<System.DateTime>("ModifyDate")
                        .HasColumnType("TEXT");

                    b.Property<int>("MovingGroupId")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("NorthSouthPairsCombiSectionId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("OnlineSessionGuid")
                        .HasColumnType("TEXT");

                    // RoundDuration is nullable, so a section may be stored with no duration at
                    // all, unlike the non-null GameType, MovingGroupId and Winners.
                    b.Property<int?>("RoundDuration")
                        .HasColumnType("INTEGER");

                    b.Property<int>("ScoringGroupNumber")
                        .HasColumnType("INTEGER");

                    b.Property<string>("SectionName")
                        .HasColumnType("TEXT");

                    b.Property<int>("SessionId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Winners")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("EastWestPairsCombiSectionId")
                        .IsUnique();

                    b.HasIndex("NorthSouthPairsCombiSectionId")
                        .IsUnique();

                    // This index backs the required foreign key to Session.
                    b.HasIndex("SessionId");

                    // Within one event, each Letters value belongs to one section only. A second
                    // section with the same letters in the same event fails, while the same
                    // letters under another EventGuid are allowed.
                    b.HasIndex("EventGuid", "Letters")
                        .IsUnique();

                    // This index is non-unique because many sections share one scoring group; it
                    // backs the foreign key to ScoringGroup.
                    b.HasIndex("EventGuid", "ScoringGroupNumber");

                    b.ToTable("Sections");
                });

            // Section-level settings are keyed by SectionId plus SettingKey, allowing one value
            // per key per section. They use the same column set as QuavovioSetting without table
            // and direction.
            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.SectionQuavovioSetting", b =>
                {
                    b.Property<int>("SectionId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("SettingKey")
                        .HasColumnType("TEXT");

                    b.Property<int>("BmType")
                        .HasColumnType("INTEGER");

                    b.Property<System.DateTime>("CreateDate")
                        .HasColumnType("TEXT");

                    b.Property<System.DateTime>("ModifyDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("SettingValue")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasKey("SectionId", "SettingKey");

                    b.ToTable("SectionQuavovioSettings");
                });

            // A session has both a generated integer Id, which Section links by, and a SessionGuid
            // string kept unique by the index below.
            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Session", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<System.DateTime>("CreateDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("EventGuid")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<System.DateTime>("LastOpened")
                        .HasColumnType("TEXT");

                    b.Property<System.DateTime>("ModifyDate")
                        .HasColumnType("TEXT");

                    b.Property<System.DateTime>("SessionDateTime")
                        .HasColumnType("TEXT");

                    b.Property<string>("SessionGuid")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("SessionName")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<bool>("ShowInApp")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    // Because SessionGuid is unique, it identifies a session as surely as Id does.
                    // Player, Participation and the validation tables store it as text with no
                    // foreign key to this table.
                    b.HasIndex("SessionGuid")
                        .IsUnique();

                    b.ToTable("Sessions");
                });

            // Each call gets its own generated Id rather than a composite key, so one device can
            // log any number of calls. The non-unique index on section, table and direction backs
            // the foreign key to Quavovio.
            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.TDCall", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<System.DateTime>("CreateDate")
                        .HasColumnType("TEXT");

                    b.Property<int>("Direction")
                        .HasColumnType("INTEGER");

                    b.Property<System.DateTime>("ModifyDate")
                        .HasColumnType("TEXT");

                    b.Property<int>("RoundNumber")
                        .HasColumnType("INTEGER");

                    b.Property<int>("SectionId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Status")
                        .HasColumnType("INTEGER");

                    b.Property<int>("TableNumber")
                        .HasColumnType("INTEGER");

                    // Timestamp is a 64-bit integer column, kept apart from the TEXT date columns.
                    b.Property<long>("Timestamp")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("SectionId", "TableNumber", "Direction");

                    b.ToTable("TdCalls");
                });

            // The blocks from here on reopen entities declared above and add only foreign keys and
            // delete rules. Board's link to Round reuses the first three columns of Board's own
            // key, so it needs no extra column and a board is deleted with its round.
            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Board", b =>
                {
                    b.HasOne("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Round", null)
                        .WithMany("Boards")
                        .HasForeignKey("SectionId", "TableNumber", "RoundNumber")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    // This is a one-to-one self link on the four mate columns. With SetNull,
                    // deleting a board clears the mate columns of the board that pointed at it
                    // instead of deleting that board as well.
                    b.HasOne("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Board", "MatesBoard")
                        .WithOne()
                        .HasForeignKey("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Board", "MatesBoardSectionId", "MatesBoardTableNumber", "MatesBoardRoundNumber", "MatesBoardBoardNumber")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);

                    b.Navigation("MatesBoard");
                });

            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.BoardResult", b =>
                {
                    // A board result's foreign key is its first four key columns, which is why
                    // ScoringSide is the only key column a result adds to its board.
                    b.HasOne("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Board", null)
                        .WithMany("BoardResults")
                        .HasForeignKey("SectionId", "TableNumber", "RoundNumber", "BoardNumber")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.BridgeTable", b =>
                {
                    // The cascade chain runs Session, then Section, then BridgeTable, then Rounds
                    // and Quavovios, and on down to boards, results, participations, settings
                    // and director calls. Deleting a session removes all of that data.
                    b.HasOne("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Section", null)
                        .WithMany("Tables")
                        .HasForeignKey("SectionId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Quavovio", b =>
                {
                    // This link is required and uses the first two columns of the Quavovio key, so
                    // a device row must name an existing section and table pair in BridgeTables.
                    b.HasOne("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.BridgeTable", null)
                        .WithMany("Quavovios")
                        .HasForeignKey("SectionId", "TableNumber")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.QuavovioSetting", b =>
                {
                    // The Settings navigation on Quavovio holds QuavovioSetting rows; the Settings
                    // navigation on Section, set up below, holds the different
                    // SectionQuavovioSetting rows.
                    b.HasOne("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Quavovio", null)
                        .WithMany("Settings")
                        .HasForeignKey("SectionId", "TableNumber", "Direction")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Handrecord", b =>
                {
                    // The columns ScoringGroupEventGuid and ScoringGroupNumber match, in order,
                    // the EventGuid and ScoringGroupNumber key of ScoringGroup. Removing a scoring
                    // group therefore removes its hand records.
                    b.HasOne("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.ScoringGroup", null)
                        .WithMany("Handrecords")
                        .HasForeignKey("ScoringGroupEventGuid", "ScoringGroupNumber")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Movement", b =>
                {
                    // A movement's first three key columns double as its required foreign key to
                    // Round, so a movement goes when its round is deleted.
                    b.HasOne("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Round", null)
                        .WithMany("Movements")
                        .HasForeignKey("SectionId", "TableNumber", "RoundNumber")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    // This is a second, optional link from Movement to Round through the
                    // TeamOpponent columns. It is neither required nor given a delete rule, so it
                    // is not a cascade: removing that round does not delete the movement pointing
                    // at it.
                    b.HasOne("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Round", "TeamMatesMovement")
                        .WithOne()
                        .HasForeignKey("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Movement", "TeamOpponentSectionId", "TeamOpponentTableNumber", "TeamOpponentRoundNumber");

                    b.Navigation("TeamMatesMovement");
                });

            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Participation", b =>
                {
                    // The player link is optional and uses SetNull, so a participation outlives
                    // the player it named and is left with both player columns NULL.
                    b.HasOne("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Player", "Player")
                        .WithMany("Participations")
                        .HasForeignKey("SessionGuid", "PlayerNumber")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);

                    // The movement link is required and cascades, so a participation is deleted
                    // along with its movement even when it still names a player.
                    b.HasOne("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Movement", null)
                        .WithMany("Participations")
                        .HasForeignKey("SectionId", "TableNumber", "RoundNumber", "Moment")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Player");
                });

            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Round", b =>
                {
                    // The cascade from BridgeTable to Round is what carries deletions on down to
                    // boards, results, movements and participations.
                    b.HasOne("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.BridgeTable", null)
                        .WithMany("Rounds")
                        .HasForeignKey("SectionId", "TableNumber")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Section", b =>
                {
                    // Both combi-section links use SetNull: deleting the section being pointed at
                    // clears the id on the section that points to it, and that section stays.
                    b.HasOne("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Section", "EastWestPairsCombiSection")
                        .WithOne()
                        .HasForeignKey("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Section", "EastWestPairsCombiSectionId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);

                    b.HasOne("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Section", "NorthSouthPairsCombiSection")
                        .WithOne()
                        .HasForeignKey("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Section", "NorthSouthPairsCombiSectionId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);

                    // This parent is identified by the integer SessionId, not by the SessionGuid
                    // string.
                    b.HasOne("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Session", null)
                        .WithMany("Sections")
                        .HasForeignKey("SessionId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    // A section also has ScoringGroup as a required parent with Cascade. Deleting
                    // a scoring group therefore deletes its sections and everything under them,
                    // even while their session remains.
                    b.HasOne("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.ScoringGroup", null)
                        .WithMany("Sections")
                        .HasForeignKey("EventGuid", "ScoringGroupNumber")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("EastWestPairsCombiSection");

                    b.Navigation("NorthSouthPairsCombiSection");
                });

            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.SectionQuavovioSetting", b =>
                {
                    // Section-level settings go with their section, independently of the
                    // per-device settings that go with each Quavovio.
                    b.HasOne("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Section", null)
                        .WithMany("Settings")
                        .HasForeignKey("SectionId")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.TDCall", b =>
                {
                    // TDCall's foreign key is three plain columns rather than part of its key, and
                    // it cascades, so a device's calls are deleted with it.
                    b.HasOne("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Quavovio", null)
                        .WithMany("TDCalls")
                        .HasForeignKey("SectionId", "TableNumber", "Direction")
                        .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // The remaining blocks only name the collection navigations on the principal side.
            // Each name matches a WithMany string above; for example, BoardResults here pairs with
            // WithMany("BoardResults") on BoardResult.
            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Board", b =>
                {
                    b.Navigation("BoardResults");
                });

            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.BridgeTable", b =>
                {
                    // BridgeTable exposes both child collections, Quavovios and Rounds, which
                    // match the two cascading links defined above.
                    b.Navigation("Quavovios");

                    b.Navigation("Rounds");
                });

            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Quavovio", b =>
                {
                    // Quavovio's two collections match the links from QuavovioSetting and TDCall.
                    b.Navigation("Settings");

                    b.Navigation("TDCalls");
                });

            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Movement", b =>
                {
                    // Movement's Participations collection matches the required cascading link,
                    // not the optional Player link.
                    b.Navigation("Participations");
                });

            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Player", b =>
                {
                    // Player's Participations collection is the other side of the SetNull link, so
                    // it can shrink when a participation is deleted without the player being
                    // affected.
                    b.Navigation("Participations");
                });

            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Round", b =>
                {
                    // Round exposes Boards and Movements. The optional TeamMatesMovement link has
                    // no collection here, because it was declared with a bare WithOne.
                    b.Navigation("Boards");

                    b.Navigation("Movements");
                });

            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.ScoringGroup", b =>
                {
                    // ScoringGroup is the principal of two cascading collections, Handrecords and
                    // Sections.
                    b.Navigation("Handrecords");

                    b.Navigation("Sections");
                });

            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Section", b =>
                {
                    // Section's Tables and Settings match its two cascading child links. The
                    // combi-section links were given as reference navigations in the block above.
                    b.Navigation("Settings");

                    b.Navigation("Tables");
                });

            modelBuilder.Entity("BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Session", b =>
                {
                    // Sections is the only navigation on Session; players and validation rows are
                    // tied to sessions only by the SessionGuid text they store.
                    b.Navigation("Sections");
                });
#pragma warning restore 612, 618
        }
    }
}
