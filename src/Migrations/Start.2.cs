#nullable disable

using System;
using BellaLin.Quavovio.EfSqLiteDataProvider.Context;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace BellaLin.Quavovio.EfSqLiteDataProvider.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(BcsSqLiteDataContext))]
    [Migration("20240520081959_Start")]
    public partial class Start : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Up builds the two tables independently. No foreign keys link them, so their creation
            // order carries no dependency, and Down can drop them in any order.
            migrationBuilder.CreateTable(
                name: "Players",
                columns: table => new
                {
                    SessionGuid = table.Column<Guid>(type: "TEXT", nullable: false, comment: "GUID of the session that the player is in."),
                    PlayerNumber = table.Column<int>(type: "INTEGER", nullable: false, comment: "The number the player has within the event.")
                },
                constraints: table =>
                {
                    // The composite key lets the same player number recur across sessions but
                    // rejects a duplicate number within one session. Because SessionGuid comes
                    // first, lookups by session use the key index.
                    table.PrimaryKey("PK_Players", x => new { x.SessionGuid, x.PlayerNumber });
                },
                comment: "Players are assigned to a session when a player list is loaded.");

            migrationBuilder.CreateTable(
                name: "ScoringGroups",
                columns: table => new
                {
                    EventGuid = table.Column<Guid>(type: "TEXT", nullable: false, comment: "GUID of the event where the scoring group is in."),
                    ScoringGroupNumber = table.Column<int>(type: "INTEGER", nullable: false, comment: "The number of the scoring group within the event."),
                    Name = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true, comment: "Name, or title, of the scoring group.")
                },
                constraints: table =>
                {
                    // Scoring group numbers are unique only per event. Two events may both have
                    // group 1, but one event cannot hold two groups numbered 1.
                    table.PrimaryKey("PK_ScoringGroups", x => new { x.EventGuid, x.ScoringGroupNumber });
                },
                comment: "Groups are defined within an event. They split all the players in the event into distinct groups for strat scoring (f.ex. by Gender). ");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping Players deletes every stored player row. Rolling back loses that data
            // rather than preserving it.
            migrationBuilder.DropTable(
                name: "Players");

            migrationBuilder.DropTable(
                name: "ScoringGroups");
        }
    }
}
