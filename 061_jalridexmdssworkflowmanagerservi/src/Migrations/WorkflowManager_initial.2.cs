using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using jalridex.mdss.workflowmanager.service.Database;

#nullable disable

namespace jalridex.mdss.workflowmanager.service.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(WorkflowManagerDbContext))]
    [Migration("20250724085332_WorkflowManager_initial")]
    public partial class WorkflowManager_initial : Migration
    {
    }
}
