/*
 * EF Core model snapshot of the PostgreSQL schema for the accounts, groups and storages tables.
 * The migrations tooling compares the current model with this snapshot to work out what a new
 * migration must change. Entities are first declared with their columns, keys and indexes, and
 * then later blocks for the same entity names add relationships and navigations. Every storage
 * must belong to one account and one group, and every account must point to a group as its
 * autodiscovery destination. All of these foreign keys delete in cascade.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using System;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace jalridex.mdss.storages.service.Migrations
{
    [DbContext(typeof(StoragesDbContext))]
    class StoragesDbContextModelSnapshot : ModelSnapshot
    {
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // A maximum identifier length of 63 matches PostgreSQL's limit on identifier names.
            modelBuilder
                .HasAnnotation("ProductVersion", "9.0.1")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            // Integer keys get identity-by-default generation, but every key in this model is a
            // text Id.
            NpgsqlModelBuilderExtensions.UseIdentityByDefaultColumns(modelBuilder);

            // Entities are named by string rather than by CLR type, so the snapshot still compiles
            // when the classes change.
            modelBuilder.Entity("jalridex.mdss.storages.service.AccountSql", b =>
                {
                    b.Property<string>("Id")
                        .HasColumnType("text");

                    b.Property<bool>("AutoDiscovery")
                        .HasColumnType("boolean");

                    // IsRequired makes the column NOT NULL. TenantId below has no IsRequired, so
                    // it may be null, as the entity's own comment says.
                    b.Property<string>("AutodiscoveryDestinationGroupId")
                        .IsRequired()
                        .HasColumnType("text");

                    // Npgsql expects DateTime values of Kind Utc for timestamp with time zone
                    // columns.
                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Credentials")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<DateTime>("LastUpdated")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("text");

                    // Enum values are stored as integers, so renumbering ProtocolType would change
                    // the meaning of existing rows.
                    b.Property<int>("ProtocolType")
                        .HasColumnType("integer");

                    b.Property<string>("TenantId")
                        .HasColumnType("text");

                    // VendorType may be null on accounts but is required on storages.
                    b.Property<int?>("VendorType")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    // Indexes the foreign key that the relationship block below uses for the
                    // destination group.
                    b.HasIndex("AutodiscoveryDestinationGroupId");

                    // A non-unique index: two accounts may have the same name.
                    b.HasIndex("Name");

                    b.ToTable("accounts");
                });

            modelBuilder.Entity("jalridex.mdss.storages.service.GroupSql", b =>
                {
                    b.Property<string>("Id")
                        .HasColumnType("text");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<DateTime>("LastUpdated")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("TenantId")
                        .HasColumnType("text");

                    b.HasKey("Id");

                    b.HasIndex("Name");

                    b.ToTable("groups");
                });

            modelBuilder.Entity("jalridex.mdss.storages.service.StorageSql", b =>
                {
                    b.Property<string>("Id")
                        .HasColumnType("text");

                    b.Property<string>("AccountId")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<int>("CategoryType")
                        .HasColumnType("integer");

                    b.Property<string>("ClientId")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("DefaultWorkflowId")
                        .HasColumnType("text");

                    b.Property<string>("GroupId")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<DateTime>("LastUpdated")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<int>("ProtocolType")
                        .HasColumnType("integer");

                    b.Property<string>("Source")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<int>("Status")
                        .HasColumnType("integer");

                    b.Property<string>("StatusMessage")
                        .HasColumnType("text");

                    // Required text column that IStorageRepository.GetAllByFunctionality filters
                    // on.
                    b.Property<string>("StorageFunctionality")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("TenantId")
                        .HasColumnType("text");

                    b.Property<string>("TypeName")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<int>("VendorType")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    b.HasIndex("AccountId");

                    // ClientId is unique across the whole table, whatever the tenant.
                    b.HasIndex("ClientId")
                        .IsUnique();

                    b.HasIndex("GroupId");

                    b.HasIndex("Name");

                    // Name is unique only within a tenant. PostgreSQL treats nulls as distinct in
                    // a unique index, so rows with the same name and a null TenantId do not
                    // conflict.
                    b.HasIndex("Name", "TenantId")
                        .IsUnique();

                    b.ToTable("storages");
                });

            // A second block for AccountSql; EF merges it with the column definitions above.
            modelBuilder.Entity("jalridex.mdss.storages.service.AccountSql", b =>
                {
                    // WithMany() without an inverse navigation means groups do not list the
                    // accounts that target them. Deleting a group deletes those accounts too.
                    b.HasOne("jalridex.mdss.storages.service.GroupSql", "AutodiscoveryDestinationGroup")
                        .WithMany()
                        .HasForeignKey("AutodiscoveryDestinationGroupId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("AutodiscoveryDestinationGroup");
                });

            modelBuilder.Entity("jalridex.mdss.storages.service.StorageSql", b =>
                {
                    // Deleting an account deletes its storages, and deleting a group deletes its
                    // storages. A group delete can therefore reach a storage both directly and
                    // through an account.
                    b.HasOne("jalridex.mdss.storages.service.AccountSql", "Account")
                        .WithMany("Storages")
                        .HasForeignKey("AccountId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("jalridex.mdss.storages.service.GroupSql", "Group")
                        .WithMany("Storages")
                        .HasForeignKey("GroupId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Account");

                    b.Navigation("Group");
                });

            // Inverse collections: AccountSql.Storages and GroupSql.Storages are the many sides of
            // the storage foreign keys.
            modelBuilder.Entity("jalridex.mdss.storages.service.AccountSql", b =>
                {
                    b.Navigation("Storages");
                });

            modelBuilder.Entity("jalridex.mdss.storages.service.GroupSql", b =>
                {
                    b.Navigation("Storages");
                });
#pragma warning restore 612, 618
        }
    }
}
