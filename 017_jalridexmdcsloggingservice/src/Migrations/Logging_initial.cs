/*
 * Creates the logging service's PostgreSQL schema: an external_loggers table through the EF Core
 * builder, and a logs table through raw SQL so that it can be range-partitioned on Timestamp. Up
 * builds both tables, adds the Timestamp index, then calls GeneratePartitions, which emits one
 * catch-all partition for older rows and thirty-six monthly partitions from a fixed start month.
 * The partitions must come after the parent table, since each CREATE TABLE ... PARTITION OF
 * statement names logs. BuildTargetModel records the model snapshot that EF Core compares against
 * when it generates later migrations.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace jalridex.mdcs.logging.service.Migrations
{
    [DbContext(typeof(LoggingDbContext))]
    [Migration("20250725122605_Logging_initial")]
    public class Logging_initial : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "external_loggers",
                columns: table => new
                {
                    Id = table.Column<string>(type: "text", nullable: false),
                    IsEnabled = table.Column<bool>(type: "boolean", nullable: false),
                    LoggerType = table.Column<int>(type: "integer", nullable: false),
                    ConnectionSettings = table.Column<System.Text.Json.JsonDocument>(type: "jsonb", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    TenantId = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    // External loggers are keyed by Id alone; the nullable TenantId is not part of
                    // the key.
                    table.PrimaryKey("PK_external_loggers", x => x.Id);
                });

            // Written as raw SQL so the table can be declared PARTITION BY RANGE. The primary key
            // includes Timestamp because PostgreSQL requires every unique constraint on a
            // partitioned table to contain the partition key, so Id is unique only together with
            // Timestamp.
            migrationBuilder.Sql(
                """
                CREATE TABLE logs (
                    "Id" text NOT NULL,
                    "Level" integer NOT NULL,
                    "LogType" integer,
                    "Category" integer,
                    "Properties" jsonb NOT NULL,
                    "RenderedMessage" text NOT NULL,
                    "MessageTemplate" text NOT NULL,
                    "Timestamp" timestamp with time zone NOT NULL,
                    "TenantId" text,
                    "LastUpdated" timestamp with time zone NOT NULL,
                    "CreatedAt" timestamp with time zone NOT NULL,
                    CONSTRAINT "PK_logs" PRIMARY KEY ("Id", "Timestamp")
                ) PARTITION BY RANGE ("Timestamp");
                """);
            
            // The index is created on the partitioned parent, so PostgreSQL also builds it on each
            // partition, including the ones GeneratePartitions adds afterwards.
            migrationBuilder.CreateIndex(
                name: "IX_logs_Timestamp",
                table: "logs",
                column: "Timestamp");

            GeneratePartitions(migrationBuilder);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "external_loggers");

            // Dropping the partitioned logs table also drops all of its partitions, so Down needs
            // no per-partition statements.
            migrationBuilder.DropTable(
                name: "logs");
        }
        
        /// <summary>
        /// Emits the partitions in ascending order so that their ranges are contiguous. The first
        /// runs from negative infinity up to the start month, and each later one begins exactly
        /// where the previous one ended. PostgreSQL rejects a Timestamp at or after the end of the
        /// last monthly range until some partition covers it.
        /// </summary>
        private void GeneratePartitions(MigrationBuilder migrationBuilder)
        {
            // Add a partition for any dates before 07-01-2025
            migrationBuilder.Sql(GetCreateRangeStartPartitionSql(DateTime.MinValue, new DateTime(2025, 07, 01, 0, 0, 0, DateTimeKind.Utc)));

            // Create partitions starting from 07-01-2025 for the next 36 months
            var startDate = new DateTime(2025, 07, 01, 0, 0, 0, DateTimeKind.Utc);
            const int monthsToPartitionAhead = 36;
            for (var i = 0; i < monthsToPartitionAhead; i++)
            {
                // Each month is offset from the fixed start rather than from the previous end. For
                // example, i = 0 covers the start month, and i = 35 covers the thirty-sixth month,
                // whose end falls three years after the start.
                var currentStartDate = startDate.AddMonths(i);
                var currentEndDate = currentStartDate.AddMonths(1);

                migrationBuilder.Sql(GetCreateLogsPartitionSql(currentStartDate, currentEndDate));
            }
        }
        
        /// <summary>
        /// The partition name comes from startDate's year and month, so passing DateTime.MinValue
        /// yields logs_0001_01. Only endDate supplies a real bound here, because the lower bound is
        /// negative infinity.
        /// </summary>
        private string GetCreateRangeStartPartitionSql(DateTime startDate, DateTime endDate)
        {
            return $@"CREATE TABLE ""logs_{startDate:yyyy_MM}"" PARTITION OF logs FOR VALUES FROM (to_timestamp('-Infinity')) TO ('{endDate:yyyy-MM-dd}');";
        }
        
        /// <summary>
        /// Range bounds include the lower value and exclude the upper one, so a row stamped exactly
        /// at midnight on endDate lands in the next month's partition. Names follow logs_yyyy_MM,
        /// so each start month can be used only once.
        /// </summary>
        private string GetCreateLogsPartitionSql(DateTime startDate, DateTime endDate)
        {
            return $@"CREATE TABLE ""logs_{startDate:yyyy_MM}"" PARTITION OF logs FOR VALUES FROM ('{startDate:yyyy-MM-dd}') TO ('{endDate:yyyy-MM-dd}');";
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "9.0.1")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            NpgsqlModelBuilderExtensions.UseIdentityByDefaultColumns(modelBuilder);

            modelBuilder.Entity("jalridex.mdcs.logging.service.ExternalLogger", b =>
                {
                    b.Property<string>("Id")
                        .HasColumnType("text");

                    b.Property<System.Text.Json.JsonDocument>("ConnectionSettings")
                        .IsRequired()
                        .HasColumnType("jsonb");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<bool>("IsEnabled")
                        .HasColumnType("boolean");

                    b.Property<DateTime>("LastUpdated")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int>("LoggerType")
                        .HasColumnType("integer");

                    b.Property<string>("TenantId")
                        .HasColumnType("text");

                    b.HasKey("Id");

                    b.ToTable("external_loggers", (string)null);
                });

            // This snapshot lists Id as the only key and Timestamp as an indexed column. The
            // composite key and the partitioning appear only in the raw SQL in Up.
            modelBuilder.Entity("jalridex.mdcs.logging.service.SerilogLog", b =>
                {
                    b.Property<string>("Id")
                        .HasColumnType("text");

                    b.Property<int?>("Category")
                        .HasColumnType("integer");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("LastUpdated")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int>("Level")
                        .HasColumnType("integer");

                    b.Property<int?>("LogType")
                        .HasColumnType("integer");

                    b.Property<string>("MessageTemplate")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<LogProperties>("Properties")
                        .IsRequired()
                        .HasColumnType("jsonb");

                    b.Property<string>("RenderedMessage")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("TenantId")
                        .HasColumnType("text");

                    b.Property<DateTime>("Timestamp")
                        .HasColumnType("timestamp with time zone");

                    b.HasKey("Id");

                    b.HasIndex("Timestamp");

                    b.ToTable("logs", (string)null);
                });
        }
    }
}
