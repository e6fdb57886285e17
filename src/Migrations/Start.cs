/*
 * Builds the first version of an SQLite schema through Entity Framework Core. Up creates nineteen
 * tables, then their indexes, and Down drops the same nineteen. The main chain is Sessions to
 * Sections to BridgeTables, which branches into Rounds (then Boards and BoardResults, and
 * Movements and Participations) and into Quavovios (then QuavovioSettings and TdCalls);
 * ScoringGroups also own Sections and Handrecords. Most foreign keys cascade, so deleting a
 * session or scoring group clears everything beneath it. Up creates each principal table before
 * any table that references it, and Down drops them in the reverse order.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace BellaLin.Quavovio.EfSqLiteDataProvider.Migrations
{
    /// <inheritdoc />
    public partial class Start : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // EventSettings has no foreign keys in either direction, so its EventGuid is not tied
            // to ScoringGroups or Sections, and its rows survive deletion of that event's other
            // data. The two flags are bools mapped to SQLite INTEGER and stored as 0 or 1.
            migrationBuilder.CreateTable(
                name: "EventSettings",
                columns: table => new
                {
                    EventGuid = table.Column<string>(type: "TEXT", nullable: false),
                    AutoShutDown = table.Column<bool>(type: "INTEGER", nullable: false),
                    ShutDownNow = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreateDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ModifyDate = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Keyed by EventGuid alone, so each event has at most one settings row, and a
                    // row cannot be saved without an event id.
                    table.PrimaryKey("PK_EventSettings", x => x.EventGuid);
                });

            // KnownPlayers keeps player details outside any session: unlike Players it has no
            // SessionGuid and no table references it, so deleting sessions or players leaves it
            // untouched. Source is stored as its integer value.
            migrationBuilder.CreateTable(
                name: "KnownPlayers",
                columns: table => new
                {
                    PlayerNumber = table.Column<string>(type: "TEXT", nullable: false),
                    FirstName = table.Column<string>(type: "TEXT", nullable: true),
                    LastName = table.Column<string>(type: "TEXT", nullable: true),
                    CountryCode = table.Column<string>(type: "TEXT", nullable: true),
                    Source = table.Column<int>(type: "INTEGER", nullable: false),
                    CreateDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ModifyDate = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // With PlayerNumber as the only key, a second insert of the same number fails
                    // instead of adding a duplicate; name and country columns may be null.
                    table.PrimaryKey("PK_KnownPlayers", x => x.PlayerNumber);
                });

            // MovementValidationData references no table and none references it;
            // ScoringGroupNumber and SectionLetters are plain values, not keys into ScoringGroups
            // or Sections. Rows carry a Processed flag and a serialized text payload whose format
            // is set by whatever writes it.
            migrationBuilder.CreateTable(
                name: "MovementValidationData",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    EventGuid = table.Column<string>(type: "TEXT", nullable: true),
                    SessionGuid = table.Column<string>(type: "TEXT", nullable: true),
                    ScoringGroupNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    SectionLetters = table.Column<string>(type: "TEXT", nullable: true),
                    SerializedData = table.Column<string>(type: "TEXT", nullable: true),
                    Processed = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreateDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ModifyDate = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // The id comes from SQLite AUTOINCREMENT, which does not reuse a value freed
                    // by a deleted row, so an id once seen points at that row or at nothing.
                    table.PrimaryKey("PK_MovementValidationData", x => x.Id);
                });

            // Players are scoped to a session by SessionGuid, but there is no foreign key to
            // Sessions, so removing a session leaves its players in place; Participations is the
            // only table that points here.
            migrationBuilder.CreateTable(
                name: "Players",
                columns: table => new
                {
                    SessionGuid = table.Column<string>(type: "TEXT", nullable: false),
                    PlayerNumber = table.Column<string>(type: "TEXT", nullable: false),
                    FirstName = table.Column<string>(type: "TEXT", nullable: true),
                    LastName = table.Column<string>(type: "TEXT", nullable: true),
                    CountryCode = table.Column<string>(type: "TEXT", nullable: true),
                    Source = table.Column<int>(type: "INTEGER", nullable: false),
                    CreateDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ModifyDate = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key lets one PlayerNumber appear once per session:
                    // ("s1","123") and ("s2","123") are two rows, while a second ("s1","123") is
                    // rejected.
                    table.PrimaryKey("PK_Players", x => new { x.SessionGuid, x.PlayerNumber });
                });

            // Same key shape as Players, but with no foreign keys and no columns beyond the
            // timestamps, so a row only records a session and player-number pair.
            migrationBuilder.CreateTable(
                name: "PlayerValidationData",
                columns: table => new
                {
                    SessionGuid = table.Column<string>(type: "TEXT", nullable: false),
                    PlayerNumber = table.Column<string>(type: "TEXT", nullable: false),
                    CreateDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ModifyDate = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PlayerValidationData", x => new { x.SessionGuid, x.PlayerNumber });
                });

            // ScoringGroups is the principal for both Handrecords and Sections. Deleting a group
            // cascades to its hand records and to every section in it, and from those sections
            // down to tables, rounds, boards and results. ScoringMethod is stored as an integer.
            migrationBuilder.CreateTable(
                name: "ScoringGroups",
                columns: table => new
                {
                    EventGuid = table.Column<string>(type: "TEXT", nullable: false),
                    ScoringGroupNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    ScoringMethod = table.Column<int>(type: "INTEGER", nullable: false),
                    CreateDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ModifyDate = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Group numbers repeat across events, so (eventA,1) and (eventB,1) are
                    // distinct groups. Here EventGuid is a non-null key part, while the
                    // referencing Sections.EventGuid is nullable.
                    table.PrimaryKey("PK_ScoringGroups", x => new { x.EventGuid, x.ScoringGroupNumber });
                });

            // Sections reference Sessions through the integer surrogate key. SessionGuid is a
            // separate nullable text column made unique by IX_Sessions_SessionGuid. Players and
            // Participations hold SessionGuid values but reference no column of this table.
            migrationBuilder.CreateTable(
                name: "Sessions",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    SessionGuid = table.Column<string>(type: "TEXT", nullable: true),
                    EventGuid = table.Column<string>(type: "TEXT", nullable: true),
                    SessionName = table.Column<string>(type: "TEXT", nullable: true),
                    SessionDateTime = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ShowInApp = table.Column<bool>(type: "INTEGER", nullable: false),
                    LastOpened = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CreateDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ModifyDate = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // AUTOINCREMENT keeps a deleted session's id from being handed out again, so a
                    // stale Sections.SessionId cannot attach to a newer session.
                    table.PrimaryKey("PK_Sessions", x => x.Id);
                });

            // One hand record per board of a scoring group. The twenty dd_ integers cover four
            // seats times five strains and are all required. The sixteen holding strings cover
            // four seats times four suits and may be null. Source is an integer code.
            migrationBuilder.CreateTable(
                name: "Handrecords",
                columns: table => new
                {
                    ScoringGroupEventGuid = table.Column<string>(type: "TEXT", nullable: false),
                    ScoringGroupNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    BoardNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    dd_NorthSpades = table.Column<int>(type: "INTEGER", nullable: false),
                    dd_NorthHearts = table.Column<int>(type: "INTEGER", nullable: false),
                    dd_NorthDiamonds = table.Column<int>(type: "INTEGER", nullable: false),
                    dd_NorthClubs = table.Column<int>(type: "INTEGER", nullable: false),
                    dd_NorthNoTrump = table.Column<int>(type: "INTEGER", nullable: false),
                    dd_EastSpades = table.Column<int>(type: "INTEGER", nullable: false),
                    dd_EastHearts = table.Column<int>(type: "INTEGER", nullable: false),
                    dd_EastDiamonds = table.Column<int>(type: "INTEGER", nullable: false),
                    dd_EastClubs = table.Column<int>(type: "INTEGER", nullable: false),
                    dd_EastNoTrump = table.Column<int>(type: "INTEGER", nullable: false),
                    dd_SouthSpades = table.Column<int>(type: "INTEGER", nullable: false),
                    dd_SouthHearts = table.Column<int>(type: "INTEGER", nullable: false),
                    dd_SouthDiamonds = table.Column<int>(type: "INTEGER", nullable: false),
                    dd_SouthClubs = table.Column<int>(type: "INTEGER", nullable: false),
                    dd_SouthNoTrump = table.Column<int>(type: "INTEGER", nullable: false),
                    dd_WestSpades = table.Column<int>(type: "INTEGER", nullable: false),
                    dd_WestHearts = table.Column<int>(type: "INTEGER", nullable: false),
                    dd_WestDiamonds = table.Column<int>(type: "INTEGER", nullable: false),
                    dd_WestClubs = table.Column<int>(type: "INTEGER", nullable: false),
                    dd_WestNoTrump = table.Column<int>(type: "INTEGER", nullable: false),
                    NorthSpades = table.Column<string>(type: "TEXT", nullable: true),
                    NorthHearts = table.Column<string>(type: "TEXT", nullable: true),
                    NorthDiamonds = table.Column<string>(type: "TEXT", nullable: true),
                    NorthClubs = table.Column<string>(type: "TEXT", nullable: true),
                    EastSpades = table.Column<string>(type: "TEXT", nullable: true),
                    EastHearts = table.Column<string>(type: "TEXT", nullable: true),
                    EastDiamonds = table.Column<string>(type: "TEXT", nullable: true),
                    EastClubs = table.Column<string>(type: "TEXT", nullable: true),
                    SouthSpades = table.Column<string>(type: "TEXT", nullable: true),
                    SouthHearts = table.Column<string>(type: "TEXT", nullable: true),
                    SouthDiamonds = table.Column<string>(type: "TEXT", nullable: true),
                    SouthClubs = table.Column<string>(type: "TEXT", nullable: true),
                    WestSpades = table.Column<string>(type: "TEXT", nullable: true),
                    WestHearts = table.Column<string>(type: "TEXT", nullable: true),
                    WestDiamonds = table.Column<string>(type: "TEXT", nullable: true),
                    WestClubs = table.Column<string>(type: "TEXT", nullable: true),
                    Source = table.Column<int>(type: "INTEGER", nullable: false),
                    CreateDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ModifyDate = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Board 5 of group (eventA,1) and board 5 of group (eventA,2) have separate
                    // hand records, because BoardNumber is keyed under the group's two columns.
                    table.PrimaryKey("PK_Handrecords", x => new { x.ScoringGroupEventGuid, x.ScoringGroupNumber, x.BoardNumber });
                    // The first two key columns double as the foreign key, so a hand record can
                    // only exist for an existing scoring group and is deleted with it. The primary
                    // key, which starts with these columns, also serves lookups by them.
                    table.ForeignKey(
                        name: "FK_Handrecords_ScoringGroups_ScoringGroupEventGuid_ScoringGroupNumber",
                        columns: x => new { x.ScoringGroupEventGuid, x.ScoringGroupNumber },
                        principalTable: "ScoringGroups",
                        principalColumns: new[] { "EventGuid", "ScoringGroupNumber" },
                        onDelete: ReferentialAction.Cascade);
                });

            // A section has two cascading parents: a Sessions row through SessionId, and a scoring
            // group through (EventGuid, ScoringGroupNumber). Deleting either parent removes the
            // section and everything below it. A section can also point at up to two other
            // sections through the combi columns. GameType and similar columns are integers, and
            // RoundDuration is optional.
            migrationBuilder.CreateTable(
                name: "Sections",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    SessionId = table.Column<int>(type: "INTEGER", nullable: false),
                    Letters = table.Column<string>(type: "TEXT", nullable: true),
                    SectionName = table.Column<string>(type: "TEXT", nullable: true),
                    ScoringGroupNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    EventGuid = table.Column<string>(type: "TEXT", nullable: true),
                    Winners = table.Column<int>(type: "INTEGER", nullable: false),
                    KeepQuavoviosAlive = table.Column<bool>(type: "INTEGER", nullable: false),
                    HasExplicitParticipations = table.Column<bool>(type: "INTEGER", nullable: false),
                    GameType = table.Column<int>(type: "INTEGER", nullable: false),
                    MovingGroupId = table.Column<int>(type: "INTEGER", nullable: false),
                    NorthSouthPairsCombiSectionId = table.Column<int>(type: "INTEGER", nullable: true),
                    EastWestPairsCombiSectionId = table.Column<int>(type: "INTEGER", nullable: true),
                    IsCombiSection = table.Column<bool>(type: "INTEGER", nullable: false),
                    OnlineSessionGuid = table.Column<string>(type: "TEXT", nullable: true),
                    RoundDuration = table.Column<int>(type: "INTEGER", nullable: true),
                    CreateDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ModifyDate = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // BridgeTables, SectionQuavovioSettings and both combi links refer to this
                    // AUTOINCREMENT Id, so a deleted section's id is never reused for a new one.
                    table.PrimaryKey("PK_Sections", x => x.Id);
                    // EventGuid is nullable. SQLite does not check a composite foreign key when
                    // any of its columns is null, so a section without an EventGuid is accepted
                    // whatever its ScoringGroupNumber, and no scoring-group delete cascades to it.
                    table.ForeignKey(
                        name: "FK_Sections_ScoringGroups_EventGuid_ScoringGroupNumber",
                        columns: x => new { x.EventGuid, x.ScoringGroupNumber },
                        principalTable: "ScoringGroups",
                        principalColumns: new[] { "EventGuid", "ScoringGroupNumber" },
                        onDelete: ReferentialAction.Cascade);
                    // Self-reference with SetNull: if the section named in
                    // EastWestPairsCombiSectionId is deleted, the column becomes null and the
                    // referring section stays. IX_Sections_EastWestPairsCombiSectionId is unique,
                    // so at most one section can point at a given section this way.
                    table.ForeignKey(
                        name: "FK_Sections_Sections_EastWestPairsCombiSectionId",
                        column: x => x.EastWestPairsCombiSectionId,
                        principalTable: "Sections",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Same rule for the north-south link: deleting section 4 sets
                    // NorthSouthPairsCombiSectionId to null in the single section that named 4,
                    // without deleting that section. IX_Sections_NorthSouthPairsCombiSectionId
                    // keeps it to one referrer.
                    table.ForeignKey(
                        name: "FK_Sections_Sections_NorthSouthPairsCombiSectionId",
                        column: x => x.NorthSouthPairsCombiSectionId,
                        principalTable: "Sections",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // SessionId is required, so every section belongs to a session. Deleting
                    // session 7 deletes each section with SessionId 7, and from there their
                    // tables, rounds, boards, results, movements, Quavovios rows and settings.
                    table.ForeignKey(
                        name: "FK_Sections_Sessions_SessionId",
                        column: x => x.SessionId,
                        principalTable: "Sessions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // A bridge table is numbered within its section. It is the parent of Quavovios and
            // Rounds, and both start their own keys with (SectionId, TableNumber).
            migrationBuilder.CreateTable(
                name: "BridgeTables",
                columns: table => new
                {
                    SectionId = table.Column<int>(type: "INTEGER", nullable: false),
                    TableNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    KeepQuavoviosAlive = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreateDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ModifyDate = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Table numbers repeat across sections: (3,1) and (4,1) are table 1 of
                    // sections 3 and 4.
                    table.PrimaryKey("PK_BridgeTables", x => new { x.SectionId, x.TableNumber });
                    table.ForeignKey(
                        name: "FK_BridgeTables_Sections_SectionId",
                        column: x => x.SectionId,
                        principalTable: "Sections",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Per-section key/value settings. SettingValue is free text that may be null, and
            // BmType is an integer.
            migrationBuilder.CreateTable(
                name: "SectionQuavovioSettings",
                columns: table => new
                {
                    SectionId = table.Column<int>(type: "INTEGER", nullable: false),
                    SettingKey = table.Column<string>(type: "TEXT", nullable: false),
                    CreateDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ModifyDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    SettingValue = table.Column<string>(type: "TEXT", nullable: true),
                    BmType = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // One value per key per section: saving an existing (SectionId, SettingKey)
                    // pair has to update that row, because an insert violates the key.
                    table.PrimaryKey("PK_SectionQuavovioSettings", x => new { x.SectionId, x.SettingKey });
                    table.ForeignKey(
                        name: "FK_SectionQuavovioSettings_Sections_SectionId",
                        column: x => x.SectionId,
                        principalTable: "Sections",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each table holds at most one row per Direction value. BatteryLevel is a byte, so it
            // ranges from 0 to 255, and the state and mode columns are required.
            migrationBuilder.CreateTable(
                name: "Quavovios",
                columns: table => new
                {
                    SectionId = table.Column<int>(type: "INTEGER", nullable: false),
                    TableNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    Direction = table.Column<int>(type: "INTEGER", nullable: false),
                    SerialNumber = table.Column<string>(type: "TEXT", nullable: true),
                    MacAddress = table.Column<string>(type: "TEXT", nullable: true),
                    BatteryLevel = table.Column<byte>(type: "INTEGER", nullable: false),
                    BmType = table.Column<int>(type: "INTEGER", nullable: false),
                    ConnectionState = table.Column<bool>(type: "INTEGER", nullable: false),
                    LockedState = table.Column<bool>(type: "INTEGER", nullable: false),
                    ConnectionMode = table.Column<int>(type: "INTEGER", nullable: false),
                    CreateDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ModifyDate = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // QuavovioSettings and TdCalls both reference exactly this triple (SectionId,
                    // TableNumber, Direction).
                    table.PrimaryKey("PK_Quavovios", x => new { x.SectionId, x.TableNumber, x.Direction });
                    // A Quavovios row needs its bridge table to exist, and is deleted with it,
                    // taking its settings and TD calls along.
                    table.ForeignKey(
                        name: "FK_Quavovios_BridgeTables_SectionId_TableNumber",
                        columns: x => new { x.SectionId, x.TableNumber },
                        principalTable: "BridgeTables",
                        principalColumns: new[] { "SectionId", "TableNumber" },
                        onDelete: ReferentialAction.Cascade);
                });

            // Rounds hold only their identity and timestamps. They serve as the parent of Boards
            // and Movements and as the target of the movement opponent link.
            migrationBuilder.CreateTable(
                name: "Rounds",
                columns: table => new
                {
                    SectionId = table.Column<int>(type: "INTEGER", nullable: false),
                    TableNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    RoundNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    CreateDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ModifyDate = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Round numbers are per table: (3,1,1) and (3,2,1) are round 1 at two
                    // different tables of section 3.
                    table.PrimaryKey("PK_Rounds", x => new { x.SectionId, x.TableNumber, x.RoundNumber });
                    // Deleting a bridge table deletes its rounds, and through them their boards,
                    // board results, movements and participations.
                    table.ForeignKey(
                        name: "FK_Rounds_BridgeTables_SectionId_TableNumber",
                        columns: x => new { x.SectionId, x.TableNumber },
                        principalTable: "BridgeTables",
                        principalColumns: new[] { "SectionId", "TableNumber" },
                        onDelete: ReferentialAction.Cascade);
                });

            // Per-position settings, with the same key/value layout as SectionQuavovioSettings but
            // scoped to one Quavovios row.
            migrationBuilder.CreateTable(
                name: "QuavovioSettings",
                columns: table => new
                {
                    SectionId = table.Column<int>(type: "INTEGER", nullable: false),
                    SettingKey = table.Column<string>(type: "TEXT", nullable: false),
                    TableNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    Direction = table.Column<int>(type: "INTEGER", nullable: false),
                    CreateDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ModifyDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    SettingValue = table.Column<string>(type: "TEXT", nullable: true),
                    BmType = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The key begins with the foreign key triple, and SettingKey comes last
                    // although it is declared second. That prefix serves lookups by Quavovios row,
                    // so no separate index is created.
                    table.PrimaryKey("PK_QuavovioSettings", x => new { x.SectionId, x.TableNumber, x.Direction, x.SettingKey });
                    // Settings are deleted with the Quavovios row they belong to.
                    table.ForeignKey(
                        name: "FK_QuavovioSettings_Quavovios_SectionId_TableNumber_Direction",
                        columns: x => new { x.SectionId, x.TableNumber, x.Direction },
                        principalTable: "Quavovios",
                        principalColumns: new[] { "SectionId", "TableNumber", "Direction" },
                        onDelete: ReferentialAction.Cascade);
                });

            // TD calls get their own AUTOINCREMENT id, so one Quavovios row can have any number of
            // calls. RoundNumber is stored but belongs to no foreign key, so it need not match a
            // Rounds row. Timestamp is a 64-bit integer and Status an integer code.
            migrationBuilder.CreateTable(
                name: "TdCalls",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    SectionId = table.Column<int>(type: "INTEGER", nullable: false),
                    TableNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    Direction = table.Column<int>(type: "INTEGER", nullable: false),
                    RoundNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    Timestamp = table.Column<long>(type: "INTEGER", nullable: false),
                    Status = table.Column<int>(type: "INTEGER", nullable: false),
                    CreateDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ModifyDate = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TdCalls", x => x.Id);
                    // A call needs an existing Quavovios row and is deleted with it. The
                    // non-unique IX_TdCalls_SectionId_TableNumber_Direction index backs this link.
                    table.ForeignKey(
                        name: "FK_TdCalls_Quavovios_SectionId_TableNumber_Direction",
                        columns: x => new { x.SectionId, x.TableNumber, x.Direction },
                        principalTable: "Quavovios",
                        principalColumns: new[] { "SectionId", "TableNumber", "Direction" },
                        onDelete: ReferentialAction.Cascade);
                });

            // Boards played at a table in a round. The four MatesBoard columns optionally name
            // another Boards row; all four are nullable, and the link is only checked when all
            // four are set.
            migrationBuilder.CreateTable(
                name: "Boards",
                columns: table => new
                {
                    SectionId = table.Column<int>(type: "INTEGER", nullable: false),
                    TableNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    RoundNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    BoardNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    MatesBoardSectionId = table.Column<int>(type: "INTEGER", nullable: true),
                    MatesBoardTableNumber = table.Column<int>(type: "INTEGER", nullable: true),
                    MatesBoardRoundNumber = table.Column<int>(type: "INTEGER", nullable: true),
                    MatesBoardBoardNumber = table.Column<int>(type: "INTEGER", nullable: true),
                    CreateDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ModifyDate = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // The key extends the round key with BoardNumber, so the same board number can
                    // appear in every round of every table.
                    table.PrimaryKey("PK_Boards", x => new { x.SectionId, x.TableNumber, x.RoundNumber, x.BoardNumber });
                    // When the referenced board is deleted, SetNull clears all four MatesBoard
                    // columns and leaves the referring board in place.
                    table.ForeignKey(
                        name: "FK_Boards_Boards_MatesBoardSectionId_MatesBoardTableNumber_MatesBoardRoundNumber_MatesBoardBoardNumber",
                        columns: x => new { x.MatesBoardSectionId, x.MatesBoardTableNumber, x.MatesBoardRoundNumber, x.MatesBoardBoardNumber },
                        principalTable: "Boards",
                        principalColumns: new[] { "SectionId", "TableNumber", "RoundNumber", "BoardNumber" },
                        onDelete: ReferentialAction.SetNull);
                    // Boards cascade from their round: deleting round (3,1,2) deletes its boards
                    // and, through them, their BoardResults.
                    table.ForeignKey(
                        name: "FK_Boards_Rounds_SectionId_TableNumber_RoundNumber",
                        columns: x => new { x.SectionId, x.TableNumber, x.RoundNumber },
                        principalTable: "Rounds",
                        principalColumns: new[] { "SectionId", "TableNumber", "RoundNumber" },
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "Movements",
                columns: table => new
                {
                    SectionId = table.Column<int>(type: "INTEGER", nullable: false),
                    TableNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    RoundNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    Moment = table.Column<int>(type: "INTEGER", nullable: false),
                    PairNorthSouth = table.Column<int>(type: "INTEGER", nullable: false),
                    PairEastWest = table.Column<int>(type: "INTEGER", nullable: false),
                    North = table.Column<int>(type: "INTEGER", nullable: true),
                    South = table.Column<int>(type: "INTEGER", nullable: true),
                    East = table.Column<int>(type: "INTEGER", nullable: true),
                    West = table.Column<int>(type: "INTEGER", nullable: true),
                    TeamNS = table.Column<int>(type: "INTEGER", nullable: false),
                    TeamEW = table.Column<int>(type: "INTEGER", nullable: false),
                    TeamOpponentSectionId = table.Column<int>(type: "INTEGER", nullable: true),
                    TeamOpponentTableNumber = table.Column<int>(type: "INTEGER", nullable: true),
                    TeamOpponentRoundNumber = table.Column<int>(type: "INTEGER", nullable: true),
                    CreateDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ModifyDate = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // The key includes Moment, so one section/table/round can hold many rows over
                    // time; two rows for the same round with an identical Moment violate the key.
                    table.PrimaryKey("PK_Movements", x => new { x.SectionId, x.TableNumber, x.RoundNumber, x.Moment });
                    // The owning-round link cascades, so a round's movement rows, and through them
                    // its participations, are deleted with it.
                    table.ForeignKey(
                        name: "FK_Movements_Rounds_SectionId_TableNumber_RoundNumber",
                        columns: x => new { x.SectionId, x.TableNumber, x.RoundNumber },
                        principalTable: "Rounds",
                        principalColumns: new[] { "SectionId", "TableNumber", "RoundNumber" },
                        onDelete: ReferentialAction.Cascade);
                    // The opponent link takes no delete action, so deleting a round does not cascade through
                    // it; a round still referenced as an opponent cannot be deleted until those
                    // rows go, which also avoids two cascade paths into this table.
                    table.ForeignKey(
                        name: "FK_Movements_Rounds_TeamOpponentSectionId_TeamOpponentTableNumber_TeamOpponentRoundNumber",
                        columns: x => new { x.TeamOpponentSectionId, x.TeamOpponentTableNumber, x.TeamOpponentRoundNumber },
                        principalTable: "Rounds",
                        principalColumns: new[] { "SectionId", "TableNumber", "RoundNumber" });
                });

            // Results sit under a board with ScoringSide as the extra key part. Contract, lead and
            // score fields are required integers, and Completed is a signed byte. IsDeleted only
            // flags the row, so while a flagged row exists no new result can be inserted for the
            // same board and side.
            migrationBuilder.CreateTable(
                name: "BoardResults",
                columns: table => new
                {
                    SectionId = table.Column<int>(type: "INTEGER", nullable: false),
                    TableNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    RoundNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    BoardNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    ScoringSide = table.Column<int>(type: "INTEGER", nullable: false),
                    PairPlayer = table.Column<int>(type: "INTEGER", nullable: false),
                    PairSwitch = table.Column<bool>(type: "INTEGER", nullable: false),
                    DeclarerDirection = table.Column<int>(type: "INTEGER", nullable: false),
                    Denomination = table.Column<int>(type: "INTEGER", nullable: false),
                    Level = table.Column<int>(type: "INTEGER", nullable: false),
                    Stake = table.Column<int>(type: "INTEGER", nullable: false),
                    TotalTricks = table.Column<int>(type: "INTEGER", nullable: false),
                    ScorePoints = table.Column<int>(type: "INTEGER", nullable: false),
                    LeadCardSuit = table.Column<int>(type: "INTEGER", nullable: false),
                    LeadCardCard = table.Column<int>(type: "INTEGER", nullable: false),
                    Completed = table.Column<sbyte>(type: "INTEGER", nullable: false),
                    IsDeleted = table.Column<bool>(type: "INTEGER", nullable: false),
                    Source = table.Column<int>(type: "INTEGER", nullable: false),
                    SuspicionLevel = table.Column<int>(type: "INTEGER", nullable: false),
                    CreateDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ModifyDate = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Two results for board (3,1,2,5) must differ in ScoringSide, or the second
                    // insert fails.
                    table.PrimaryKey("PK_BoardResults", x => new { x.SectionId, x.TableNumber, x.RoundNumber, x.BoardNumber, x.ScoringSide });
                    // Results are deleted with their board.
                    table.ForeignKey(
                        name: "FK_BoardResults_Boards_SectionId_TableNumber_RoundNumber_BoardNumber",
                        columns: x => new { x.SectionId, x.TableNumber, x.RoundNumber, x.BoardNumber },
                        principalTable: "Boards",
                        principalColumns: new[] { "SectionId", "TableNumber", "RoundNumber", "BoardNumber" },
                        onDelete: ReferentialAction.Cascade);
                });

            // Participations put a player number at a Position within one movement row, optionally
            // linked to a Players row.
            migrationBuilder.CreateTable(
                name: "Participations",
                columns: table => new
                {
                    SectionId = table.Column<int>(type: "INTEGER", nullable: false),
                    TableNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    RoundNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    Moment = table.Column<int>(type: "INTEGER", nullable: false),
                    Position = table.Column<int>(type: "INTEGER", nullable: false),
                    SessionGuid = table.Column<string>(type: "TEXT", nullable: true),
                    PlayerNumber = table.Column<string>(type: "TEXT", nullable: true),
                    Source = table.Column<int>(type: "INTEGER", nullable: false),
                    CreateDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ModifyDate = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // The key extends the Movements key with Position, so each position of a given
                    // movement moment holds one row.
                    table.PrimaryKey("PK_Participations", x => new { x.SectionId, x.TableNumber, x.RoundNumber, x.Moment, x.Position });
                    // Moment is part of this foreign key, so a participation belongs to one timed
                    // movement row and is deleted with it.
                    table.ForeignKey(
                        name: "FK_Participations_Movements_SectionId_TableNumber_RoundNumber_Moment",
                        columns: x => new { x.SectionId, x.TableNumber, x.RoundNumber, x.Moment },
                        principalTable: "Movements",
                        principalColumns: new[] { "SectionId", "TableNumber", "RoundNumber", "Moment" },
                        onDelete: ReferentialAction.Cascade);
                    // SetNull: deleting Players ("s1","123") clears SessionGuid and PlayerNumber
                    // in its participations but keeps those rows. The link is not checked while
                    // either column is null.
                    table.ForeignKey(
                        name: "FK_Participations_Players_SessionGuid_PlayerNumber",
                        columns: x => new { x.SessionGuid, x.PlayerNumber },
                        principalTable: "Players",
                        principalColumns: new[] { "SessionGuid", "PlayerNumber" },
                        onDelete: ReferentialAction.SetNull);
                });

            // Unique over the four mate columns, so a board can be named as mate by at most one
            // other board. SQLite treats nulls as distinct, so boards with no mate never collide.
            migrationBuilder.CreateIndex(
                name: "IX_Boards_MatesBoardSectionId_MatesBoardTableNumber_MatesBoardRoundNumber_MatesBoardBoardNumber",
                table: "Boards",
                columns: new[] { "MatesBoardSectionId", "MatesBoardTableNumber", "MatesBoardRoundNumber", "MatesBoardBoardNumber" },
                unique: true);

            // A round can be named as opponent by at most one movement row across all moments.
            // Rows with a null in any of the three columns do not collide.
            migrationBuilder.CreateIndex(
                name: "IX_Movements_TeamOpponentSectionId_TeamOpponentTableNumber_TeamOpponentRoundNumber",
                table: "Movements",
                columns: new[] { "TeamOpponentSectionId", "TeamOpponentTableNumber", "TeamOpponentRoundNumber" },
                unique: true);

            // A second row for the same session and section letters is rejected. Rows with a null
            // in either column never conflict.
            migrationBuilder.CreateIndex(
                name: "IX_MovementValidationData_SessionGuid_SectionLetters",
                table: "MovementValidationData",
                columns: new[] { "SessionGuid", "SectionLetters" },
                unique: true);

            // TableNumber and Position are left out of this index, so within one section, round
            // and moment a player number may appear only once. Putting 123 at table 1 and table 2
            // of round 2, moment 0 fails. Rows with a null PlayerNumber, including those nulled by
            // the Players SetNull, are exempt.
            migrationBuilder.CreateIndex(
                name: "IX_Participations_SectionId_RoundNumber_Moment_PlayerNumber",
                table: "Participations",
                columns: new[] { "SectionId", "RoundNumber", "Moment", "PlayerNumber" },
                unique: true);

            // Non-unique index over the Players link columns. It serves lookups from a player to
            // its participations, such as the SetNull update when a player is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_Participations_SessionGuid_PlayerNumber",
                table: "Participations",
                columns: new[] { "SessionGuid", "PlayerNumber" });

            migrationBuilder.CreateIndex(
                name: "IX_Sections_EastWestPairsCombiSectionId",
                table: "Sections",
                column: "EastWestPairsCombiSectionId",
                unique: true);

            // Section letters are unique within an event: two sections with EventGuid eventA and
            // Letters "A" cannot coexist. Sections with a null EventGuid or null Letters are not
            // limited by this index.
            migrationBuilder.CreateIndex(
                name: "IX_Sections_EventGuid_Letters",
                table: "Sections",
                columns: new[] { "EventGuid", "Letters" },
                unique: true);

            // Non-unique, because many sections share one scoring group; it backs the
            // scoring-group foreign key.
            migrationBuilder.CreateIndex(
                name: "IX_Sections_EventGuid_ScoringGroupNumber",
                table: "Sections",
                columns: new[] { "EventGuid", "ScoringGroupNumber" });

            migrationBuilder.CreateIndex(
                name: "IX_Sections_NorthSouthPairsCombiSectionId",
                table: "Sections",
                column: "NorthSouthPairsCombiSectionId",
                unique: true);

            // Non-unique, because a session holds many sections; it serves the cascade from
            // Sessions.
            migrationBuilder.CreateIndex(
                name: "IX_Sections_SessionId",
                table: "Sections",
                column: "SessionId");

            // Although SessionGuid is nullable, it is unique: several sessions may have no guid,
            // but two cannot share one.
            migrationBuilder.CreateIndex(
                name: "IX_Sessions_SessionGuid",
                table: "Sessions",
                column: "SessionGuid",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_TdCalls_SectionId_TableNumber_Direction",
                table: "TdCalls",
                columns: new[] { "SectionId", "TableNumber", "Direction" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down drops each table only after every table that references it. Dropping a
            // principal first can fail while its dependents still reference its rows. Tables
            // without links are dropped in between.
            migrationBuilder.DropTable(
                name: "BoardResults");

            migrationBuilder.DropTable(
                name: "QuavovioSettings");

            migrationBuilder.DropTable(
                name: "EventSettings");

            migrationBuilder.DropTable(
                name: "Handrecords");

            // Participations goes before both of its principals, Movements and Players.
            migrationBuilder.DropTable(
                name: "Participations");

            migrationBuilder.DropTable(
                name: "SectionQuavovioSettings");

            migrationBuilder.DropTable(
                name: "TdCalls");

            // Boards goes after BoardResults, the only other table referencing it.
            migrationBuilder.DropTable(
                name: "Boards");

            // Movements after Participations, which reference it.
            migrationBuilder.DropTable(
                name: "Movements");

            migrationBuilder.DropTable(
                name: "Players");

            // Quavovios after QuavovioSettings and TdCalls.
            migrationBuilder.DropTable(
                name: "Quavovios");

            // Rounds after Boards and Movements, both of which reference it.
            migrationBuilder.DropTable(
                name: "Rounds");

            // BridgeTables after Quavovios and Rounds.
            migrationBuilder.DropTable(
                name: "BridgeTables");

            // Sections after BridgeTables and SectionQuavovioSettings; its self-links are removed
            // with it.
            migrationBuilder.DropTable(
                name: "Sections");

            // ScoringGroups after Handrecords and Sections.
            migrationBuilder.DropTable(
                name: "ScoringGroups");

            migrationBuilder.DropTable(
                name: "MovementValidationData");

            migrationBuilder.DropTable(
                name: "PlayerValidationData");

            migrationBuilder.DropTable(
                name: "KnownPlayers");

            // Sessions last, once Sections, its only dependent, is gone.
            migrationBuilder.DropTable(
                name: "Sessions");
        }
    }
}
