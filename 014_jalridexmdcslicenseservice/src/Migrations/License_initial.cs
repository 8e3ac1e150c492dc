/*
 * Applying this migration creates the encrypted_data_keys table, and rolling it back drops the
 * table again, so Up and Down must stay mirror images. Every column is non-nullable, and text is
 * stored as unbounded varchar.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace jalridex.mdcs.license.service.Migrations
{
    /// <inheritdoc />
    public partial class License_initial : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The timestamp columns use timestamp without time zone, so they hold no offset, and
            // writers must supply values already in UTC.
            migrationBuilder.CreateTable(
                name: "encrypted_data_keys",
                columns: table => new
                {
                    group_id = table.Column<string>(type: "varchar", nullable: false),
                    encrypted_symmetric_key = table.Column<string>(type: "varchar", nullable: false),
                    engine_id = table.Column<string>(type: "varchar", nullable: false),
                    created_user = table.Column<string>(type: "varchar", nullable: false),
                    created_utc = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    modified_user = table.Column<string>(type: "varchar", nullable: false),
                    rotated_user = table.Column<string>(type: "varchar", nullable: false),
                    modified_utc = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    rotated_utc = table.Column<DateTime>(type: "timestamp without time zone", nullable: false)
                },
                constraints: table =>
                {
                    // Because group_id is the sole primary key, each group holds exactly one row,
                    // and inserting a duplicate group_id fails.
                    table.PrimaryKey("PK_encrypted_data_keys", x => x.group_id);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also discards every stored key row.
            migrationBuilder.DropTable(
                name: "encrypted_data_keys");
        }
    }
}
