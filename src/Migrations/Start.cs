using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace BellaLin.Quavovio.EfSqLiteDataProvider.Migrations
{
    /// <inheritdoc />
    public partial class Start : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Tables are dropped in reverse dependency order, dependents before the tables they
            // reference, so no drop hits a foreign key that still points at it; reordering can
            // fail on SQLite with foreign keys enforced.
            migrationBuilder.DropTable(
                name: "BoardResults");

            migrationBuilder.DropTable(
                name: "QuavovioSettings");

            migrationBuilder.DropTable(
                name: "EventSettings");

            migrationBuilder.DropTable(
                name: "Handrecords");

            migrationBuilder.DropTable(
                name: "Participations");

            migrationBuilder.DropTable(
                name: "SectionQuavovioSettings");

            migrationBuilder.DropTable(
                name: "TdCalls");

            // Boards goes only after the tables listed above are gone.
            migrationBuilder.DropTable(
                name: "Boards");

            migrationBuilder.DropTable(
                name: "Movements");

            migrationBuilder.DropTable(
                name: "Players");

            migrationBuilder.DropTable(
                name: "Quavovios");

            migrationBuilder.DropTable(
                name: "Rounds");

            migrationBuilder.DropTable(
                name: "BridgeTables");

            migrationBuilder.DropTable(
                name: "Sections");

            migrationBuilder.DropTable(
                name: "ScoringGroups");

            // Sessions is dropped last because everything else sits under it, directly or through
            // Sections.
            migrationBuilder.DropTable(
                name: "Sessions");
        }
    }
}
