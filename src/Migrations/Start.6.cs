using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using BellaLin.Quavovio.EfSqLiteDataProvider.Context;

#nullable disable

namespace BellaLin.Quavovio.EfSqLiteDataProvider.Migrations
{
    [DbContext(typeof(BcsSqLiteDataContext))]
    [Migration("20240520081959_Start")]
    public partial class Start : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Ns, Ew and NsMp are nullable, so a row can exist before a result is entered, while
            // extra points and end scores must always be set.
            migrationBuilder.CreateTable(
                name: "Movements",
                columns: table => new
                {
                    SectionId = table.Column<short>(type: "INTEGER", nullable: false),
                    TableNumber = table.Column<short>(type: "INTEGER", nullable: false),
                    RoundNumber = table.Column<short>(type: "INTEGER", nullable: false),
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Moment = table.Column<DateTime>(type: "DATETIME", nullable: false),
                    Status = table.Column<int>(type: "INTEGER", nullable: false),
                    StartScore = table.Column<short>(type: "INTEGER", nullable: false),
                    TeamOpponentSectionId = table.Column<short>(type: "INTEGER", nullable: false),
                    TeamOpponentTableNumber = table.Column<short>(type: "INTEGER", nullable: false),
                    TeamOpponentRoundNumber = table.Column<short>(type: "INTEGER", nullable: false),
                    Ns = table.Column<int>(type: "INTEGER", nullable: true),
                    Ew = table.Column<int>(type: "INTEGER", nullable: true),
                    NsMp = table.Column<decimal>(type: "DECIMAL(8,2)", nullable: true),
                    ExtraPointsNs = table.Column<decimal>(type: "DECIMAL(8,2)", nullable: false),
                    EndScoreNs = table.Column<short>(type: "INTEGER", nullable: false),
                    ExtraPointsEw = table.Column<decimal>(type: "DECIMAL(8,2)", nullable: false),
                    EndScoreEw = table.Column<short>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The key includes Moment, so one section/table/round can hold many rows over
                    // time; two rows for the same round with an identical Moment violate the key.
                    // Id autoincrements but is not part of the key.
                    table.PrimaryKey("PK_Movements", x => new { x.SectionId, x.TableNumber, x.RoundNumber, x.Moment });
                    // Deleting a round removes all of its rows here through this cascade.
                    table.ForeignKey(
                        name: "FK_Movements_Rounds_SectionId_TableNumber_RoundNumber",
                        columns: x => new { x.SectionId, x.TableNumber, x.RoundNumber },
                        principalTable: "Rounds",
                        principalColumns: new[] { "SectionId", "TableNumber", "RoundNumber" },
                        onDelete: ReferentialAction.Cascade);
                    // The opponent link uses NoAction so deleting a round does not cascade through
                    // it; a round still referenced as an opponent cannot be deleted until those
                    // rows go, which also avoids two cascade paths into this table.
                    table.ForeignKey(
                        name: "FK_Movements_Rounds_TeamOpponentSectionId_TeamOpponentTableNumber_TeamOpponentRoundNumber",
                        columns: x => new { x.TeamOpponentSectionId, x.TeamOpponentTableNumber, x.TeamOpponentRoundNumber },
                        principalTable: "Rounds",
                        principalColumns: new[] { "SectionId", "TableNumber", "RoundNumber" },
                        onDelete: ReferentialAction.NoAction);
                });
        }
    }
}
