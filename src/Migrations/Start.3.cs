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
            // SQLite has no native Guid or bool type. Guids are stored as TEXT and bools as
            // INTEGER 0 or 1, so raw queries must compare against those storage forms. The four
            // pair-range columns are named with spaces ("NS Pairs From" and so on), so
            // hand-written SQL has to quote them, while the entity keeps the names without spaces.
            migrationBuilder.CreateTable(
                name: "Sections",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    SessionId = table.Column<Guid>(type: "TEXT", nullable: false),
                    ScoringGroupNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    SectionNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    SectionName = table.Column<string>(type: "TEXT", nullable: false),
                    EventGuid = table.Column<Guid>(type: "TEXT", nullable: false),
                    Phase = table.Column<int>(type: "INTEGER", nullable: false),
                    FirstRoundNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    LastRoundNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    MovementCode = table.Column<string>(type: "TEXT", nullable: true),
                    HandsPerRound = table.Column<int>(type: "INTEGER", nullable: false),
                    FirstHand = table.Column<int>(type: "INTEGER", nullable: false),
                    LastHand = table.Column<int>(type: "INTEGER", nullable: false),
                    MatchPoints = table.Column<bool>(type: "INTEGER", nullable: false),
                    IncludeOpponents = table.Column<bool>(type: "INTEGER", nullable: false),
                    DisplayScores = table.Column<bool>(type: "INTEGER", nullable: false),
                    SectionScoringType = table.Column<int>(type: "INTEGER", nullable: false),
                    SectionScoringSubType = table.Column<int>(type: "INTEGER", nullable: false),
                    HandScoreAdjustmentApplicableAsPercentage = table.Column<bool>(type: "INTEGER", nullable: false),
                    CarryForwardAbsoluteScore = table.Column<int>(type: "INTEGER", nullable: false),
                    CarryForwardPercentageScore = table.Column<double>(type: "REAL", nullable: false),
                    CarryForwardMatchpointsScore = table.Column<int>(type: "INTEGER", nullable: false),
                    CarryForwardIMPsScore = table.Column<int>(type: "INTEGER", nullable: false),
                    IsHiddenInScoreboard = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsExtraSection = table.Column<bool>(type: "INTEGER", nullable: false),
                    NSPairsFrom = table.Column<int>(name: "NS Pairs From", type: "INTEGER", nullable: true),
                    NSPairsTo = table.Column<int>(name: "NS Pairs To", type: "INTEGER", nullable: true),
                    EWPairsFrom = table.Column<int>(name: "EW Pairs From", type: "INTEGER", nullable: true),
                    EWPairsTo = table.Column<int>(name: "EW Pairs To", type: "INTEGER", nullable: true),
                    PairsCount = table.Column<int>(type: "INTEGER", nullable: false),
                    TotalHands = table.Column<int>(type: "INTEGER", nullable: false),
                    TotalMatches = table.Column<int>(type: "INTEGER", nullable: false),
                    HandsCompleted = table.Column<int>(type: "INTEGER", nullable: false),
                    MatchStartTime = table.Column<int>(type: "INTEGER", nullable: false),
                    MatchEndTime = table.Column<int>(type: "INTEGER", nullable: false),
                    SectionAlwaysOnTop = table.Column<bool>(type: "INTEGER", nullable: false),
                    HasHandDetailedTraveller = table.Column<bool>(type: "INTEGER", nullable: false),
                    PlayComplete = table.Column<bool>(type: "INTEGER", nullable: false),
                    DuplimateCode = table.Column<int>(type: "INTEGER", nullable: false),
                    PairsCombiSectionName = table.Column<string>(type: "TEXT", nullable: true),
                    AbsoluteTopScore = table.Column<int>(type: "INTEGER", nullable: false),
                    References1Description = table.Column<string>(type: "TEXT", nullable: true),
                    References2Description = table.Column<string>(type: "TEXT", nullable: true),
                    NumericFieldsCount = table.Column<int>(type: "INTEGER", nullable: true),
                    CardScoringComputer = table.Column<bool>(type: "INTEGER", nullable: false),
                    ManualScoringDesktop = table.Column<bool>(type: "INTEGER", nullable: false),
                    ManualScoringTablet = table.Column<bool>(type: "INTEGER", nullable: false),
                    AllowNoPlayHands = table.Column<bool>(type: "INTEGER", nullable: false),
                    SwapEWOrientation = table.Column<bool>(type: "INTEGER", nullable: false),
                    UseFixedHand = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsIndividualSection = table.Column<bool>(type: "INTEGER", nullable: false),
                    NorthSouthPairsCombiSectionId = table.Column<int>(type: "INTEGER", nullable: true),
                    EastWestPairsCombiSectionId = table.Column<int>(type: "INTEGER", nullable: true),
                    CalculatedMaxScore = table.Column<int>(type: "INTEGER", nullable: false),
                    CalculatedMaxScoreForImps = table.Column<int>(type: "INTEGER", nullable: false),
                    WinnersListsJson = table.Column<string>(type: "TEXT", nullable: true),
                    WinnersBottomRank = table.Column<int>(type: "INTEGER", nullable: false),
                    WinnersExcludingPlayed = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Id is a SQLite autoincrement integer, so ids of deleted rows are not handed
                    // out again. This keeps an old combined-section id from silently pointing at a
                    // newly inserted section.
                    table.PrimaryKey("PK_Sections", x => x.Id);
                    // The section references its scoring group through the composite key EventGuid
                    // plus ScoringGroupNumber, so both columns must match an existing
                    // ScoringGroups row. Deleting that scoring group cascades and removes every
                    // section in it.
                    table.ForeignKey(
                        name: "FK_Sections_ScoringGroups_EventGuid_ScoringGroupNumber",
                        columns: x => new { x.EventGuid, x.ScoringGroupNumber },
                        principalTable: "ScoringGroups",
                        principalColumns: new[] { "EventGuid", "ScoringGroupNumber" },
                        onDelete: ReferentialAction.Cascade);
                    // This is a self-reference: the east-west pairs may point to another row of
                    // this same table as their combined section. SetNull means deleting the
                    // combined section clears this column instead of deleting the sections that
                    // point at it, so the column must stay nullable.
                    table.ForeignKey(
                        name: "FK_Sections_Sections_EastWestPairsCombiSectionId",
                        column: x => x.EastWestPairsCombiSectionId,
                        principalTable: "Sections",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // The north-south pairs follow the same self-referencing rule as the east-west
                    // pairs. Deleting the referenced section sets this column to null rather than
                    // cascading, so a chain of combined sections never causes a cascade through
                    // the table.
                    table.ForeignKey(
                        name: "FK_Sections_Sections_NorthSouthPairsCombiSectionId",
                        column: x => x.NorthSouthPairsCombiSectionId,
                        principalTable: "Sections",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Deleting a session cascades and removes its sections. A section can
                    // therefore be reached for deletion through its session or through its scoring
                    // group, and either path removes it.
                    table.ForeignKey(
                        name: "FK_Sections_Sessions_SessionId",
                        column: x => x.SessionId,
                        principalTable: "Sessions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });
        }
    }
}
