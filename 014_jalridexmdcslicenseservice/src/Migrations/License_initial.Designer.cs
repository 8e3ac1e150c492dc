#pragma warning disable CS8981, CS1591
using System;
using License.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace jalridex.mdcs.license.service.Migrations
{
    [DbContext(typeof(LicenseDbContext))]
    [Migration("20250724102628_License_initial")]
    partial class License_initial
    {
        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "9.0.4")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            NpgsqlModelBuilderExtensions.UseIdentityByDefaultColumns(modelBuilder);

            modelBuilder.Entity("encrypted_data_keys", b =>
                {
                    b.Property<string>("group_id")
                        .HasColumnType("varchar");

                    b.Property<string>("engine_id")
                        .IsRequired()
                        .HasColumnType("varchar");

                    b.Property<DateTime>("created_utc")
                        .HasColumnType("timestamp without time zone");

                    b.Property<string>("created_user")
                        .IsRequired()
                        .HasColumnType("varchar");

                    b.Property<string>("encrypted_symmetric_key")
                        .IsRequired()
                        .HasColumnType("varchar");

                    b.Property<DateTime>("modified_utc")
                        .HasColumnType("timestamp without time zone");

                    b.Property<DateTime>("rotated_utc")
                        .HasColumnType("timestamp without time zone");

                    b.Property<string>("modified_user")
                        .IsRequired()
                        .HasColumnType("varchar");

                    b.Property<string>("rotated_user")
                        .IsRequired()
                        .HasColumnType("varchar");

                    b.HasKey("group_id");

                    b.ToTable("encrypted_data_keys", (string)null);
                });
#pragma warning restore 612, 618
        }
    }
}
