using jalridex.mdcs.common;
using jalridex.mdss.core.events;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace jalridex.mdss.remediations.tests;

public sealed class RemediationJobTests(ServiceFixture fixture) : IClassFixture<ServiceFixture>
{
    private static readonly EventBusOptions ObjectScannedHigh =
        EventBusOptions.ForFanoutCompetingConsumer("object_scanned_queue_High", "scanning_remediation_high");

    private static RemediationDto Remediation(RemediationType type, RemediationHandlingType handling) => new()
    {
        Id = Guid.NewGuid().ToString("N"), WorkflowId = "wf", IsEnabled = true, Configuration = "{}", Type = type, HandlingType = handling
    };

    private Task PublishScanned(string fileId) => fixture.Bus.Publish(new ObjectScannedEvent
    {
        ObjectId = fileId, ScanInstanceId = "si1", ObjectType = ObjectType.File, TenantId = "", MessagePriority = MessagePriority.High
    }, ObjectScannedHigh);

    [Fact]
    public async Task Blocked_file_is_sent_to_the_protocol_worker_and_its_completion_finishes_the_file()
    {
        var fileId = await fixture.AddScannedFile("Blocked",
            Remediation(RemediationType.BlockedFileRemediation, RemediationHandlingType.Delete));

        await PublishScanned(fileId);

        var start = await ServiceFixture.Next(fixture.Started, e => e.ObjectId == fileId);
        Assert.Equal(RemediationActionType.DeleteOriginal, start.ActionDetails.ActionType);
        Assert.Empty(fixture.PostProcessed.Where(e => e.ObjectId == fileId));

        await fixture.Bus.Publish(new RemediationActionCompletedEvent
        {
            ObjectId = fileId, ScanInstanceId = start.ScanInstanceId, RetryCount = 0, RemediationError = new RemediationError(),
            Result = RemediationResult.Success, StorageMetadata = start.StorageMetadata, StorageProtocolType = start.StorageProtocolType,
            AccountMetadata = start.AccountMetadata, ActionDetails = start.ActionDetails, RemediationType = start.RemediationType,
            TenantId = ""
        }, RemediationsEvents.GetOptions(nameof(RemediationActionCompletedEvent)));

        var done = await ServiceFixture.Next(fixture.PostProcessed, e => e.ObjectId == fileId);
        Assert.Equal(PostProcessedObjectStatus.Blocked, done.PostProcessedFileStatus);
        await using var files = ServiceFixture.Files();
        Assert.True(await files.ObjectRemediationActions.AnyAsync(a => a.FileId == fileId));
    }

    [Fact]
    public async Task Clean_file_without_remediation_finishes_directly()
    {
        var fileId = await fixture.AddScannedFile("Allowed");

        await PublishScanned(fileId);

        var done = await ServiceFixture.Next(fixture.PostProcessed, e => e.ObjectId == fileId);
        Assert.Equal(PostProcessedObjectStatus.Clean, done.PostProcessedFileStatus);
        Assert.Empty(fixture.Started.Where(e => e.ObjectId == fileId));
    }
}
