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
            // Composite key: one board per section, table, round and number.
            migrationBuilder.AddPrimaryKey(
                name: "PK_Boards",
                table: "Boards",
                columns: new[] { "SectionId", "TableNumber", "RoundNumber", "BoardNumber" });

            // Self-reference links a board to its mate's board. SetNull clears the mate columns
            // when that board is deleted, so the partner row survives. Cascade here could chain
            // deletes across boards.
            migrationBuilder.AddForeignKey(
                name: "FK_Boards_Boards_MatesBoardSectionId_MatesBoardTableNumber_MatesBoardRoundNumber_MatesBoardBoardNumber",
                table: "Boards",
                columns: new[] { "MatesBoardSectionId", "MatesBoardTableNumber", "MatesBoardRoundNumber", "MatesBoardBoardNumber" },
                principalTable: "Boards",
                principalColumns: new[] { "SectionId", "TableNumber", "RoundNumber", "BoardNumber" },
                onDelete: ReferentialAction.SetNull);

            // Deleting a round deletes all its boards; the key reuses the first three primary key
            // columns.
            migrationBuilder.AddForeignKey(
                name: "FK_Boards_Rounds_SectionId_TableNumber_RoundNumber",
                table: "Boards",
                columns: new[] { "SectionId", "TableNumber", "RoundNumber" },
                principalTable: "Rounds",
                principalColumns: new[] { "SectionId", "TableNumber", "RoundNumber" },
                onDelete: ReferentialAction.Cascade);
        }
    }
}
