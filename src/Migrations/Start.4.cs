using Microsoft.EntityFrameworkCore;
#nullable disable
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using BellaLin.Quavovio.EfSqLiteDataProvider.Context;

#nullable disable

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
            // Composite key: one device per seat direction at each table of a section. A second
            // row with the same section, table number and direction is rejected.
            migrationBuilder.AddPrimaryKey(
                name: "PK_Quavovios",
                table: "Quavovios",
                columns: new[] { "SectionId", "TableNumber", "Direction" });

            // Deleting a BridgeTables row cascades to its devices, and every device must match an
            // existing table by section and number.
            migrationBuilder.AddForeignKey(

name: "FK_Quavovios_BridgeTables_SectionId_TableNumber",
table: "Quavovios",
principalColumns: new[] { "SectionId", "TableNumber" },
principalTable: "BridgeTables",
columns: new[] { "SectionId", "TableNumber" },
onDelete: ReferentialAction.Cascade);
        }
    }
}
