using System.Text;
using Xunit;

namespace jalridex.mdss.remediations.Tests;

public class RemediationRulesTests
{
    [Fact]
    public void FixPath_UsesBackslashesOnSmb_AndSlashesElsewhere()
    {
        Assert.Equal(@"share\dir\a.txt", "share/dir/a.txt".FixPath(ProtocolType.Smb));
        Assert.Equal("bucket/dir/a.txt", @"bucket\dir\a.txt".FixPath(ProtocolType.AwsSdk));
    }

    [Fact]
    public void CreateName_StampsTheOriginalBeforeTheExtension()
    {
        Assert.Matches(@"^dir/report_original_\d{8}_\d{6}\.pdf$", SanitizedObjectHelper.CreateName("dir/report.pdf"));
        Assert.Matches(@"^report_original_\d{8}_\d{6}$", SanitizedObjectHelper.CreateName("report"));
    }

    [Fact]
    public void ReplaceLastOccurrence_ChangesOnlyTheLastMatch() =>
        Assert.Equal("a.b.c", SanitizedObjectHelper.ReplaceLastOccurrence("a.b.b", ".b", ".c"));

    [Fact]
    public void ActionTypes_DecideWhichPreAndPostProcessRequestsAreSent()
    {
        Assert.True(RemediationActionType.KeepSanitized.ShouldSendPostProcess());
        Assert.False(RemediationActionType.MoveSanitized.ShouldSendPostProcess());
        Assert.True(RemediationActionType.MoveAllowedAfterQuarantine.ShouldSendPostProcess());
        Assert.True(RemediationActionType.Tagging.GetRemediationPreProcessType());
        Assert.False(RemediationActionType.KeepAllowed.GetRemediationPreProcessType());
        Assert.True(RemediationActionType.SanitizationFailed.GetRemediationPostProcessType());
        Assert.True(RemediationActionType.CopyDiscovered.IsTypeCopiedOriginal());
        Assert.True(RemediationActionType.DeleteSanitized.IsTypeDelete());
    }

    [Fact]
    public void CanDeleteObject_NeedsEveryActionOfTheTypeApplied()
    {
        static ObjectMessageRemediationAction Action(ObjectMessageRemediationActionType type, ObjectMessageRemediationActionState state) =>
            new() { Id = Guid.NewGuid().ToString(), ObjectActionType = type, ObjectActionState = state };

        var actions = new[]
        {
            Action(ObjectMessageRemediationActionType.AllowedMoved, ObjectMessageRemediationActionState.Applied),
            Action(ObjectMessageRemediationActionType.AllowedMoved, ObjectMessageRemediationActionState.Error),
            Action(ObjectMessageRemediationActionType.BlockedMoved, ObjectMessageRemediationActionState.Applied)
        };

        Assert.False(PostProcessHelper.CanDeleteObject(actions, ObjectMessageRemediationActionType.AllowedMoved));
        Assert.True(PostProcessHelper.CanDeleteObject(actions, ObjectMessageRemediationActionType.BlockedMoved));
    }

    [Fact]
    public void Rollback_IsDoneOnTheSecondRetryOnly()
    {
        Assert.True(RollbackHelpers.CanDoRollback(2));
        Assert.False(RollbackHelpers.CanDoRollback(1));
    }

    [Fact]
    public void RealTimeScans_AreProcessedAsRealTime()
    {
        Assert.Equal(ProcessingType.RealTime, new ScanMessage("s", ScanTypeMessage.RealTime).GetProcessingType());
        Assert.Equal(ProcessingType.OnDemand, new ScanMessage("s", ScanTypeMessage.Scheduled).GetProcessingType());
    }

    [Fact]
    public void ScanResult_GivesTheVerdictsDisplayName() =>
        Assert.Equal("No Threat Detected", ScanResult.ConvertToString(jalridex.mdcs.common.ScanInstanceResultI.NoThreat));

    [Fact]
    public void DeserializeMessages_FailsWhenEitherMessageIsMissing() =>
        Assert.Throws<FailedToCreateMessagesException>(() =>
            DeserializerDataHelper.DeserializeMessages<ObjectMessage, ScanMessage>("{\"Id\":\"o\"}", "null"));

    [Fact]
    public void SislWrappedContent_UnwrapsToTheOriginalBytes()
    {
        Environment.SetEnvironmentVariable(SislEncryption.KeyVariable, Convert.ToBase64String(new byte[32]));
        var plain = Encoding.UTF8.GetBytes(new string('x', 5000));

        using var wrapped = new MemoryStream();
        using (var wrapping = SislEncryption.WrapsStream(new MemoryStream(plain), false))
        {
            wrapping.CopyTo(wrapped);
        }

        Assert.NotEqual(plain, wrapped.ToArray().Take(plain.Length));
        wrapped.Position = 0;
        using var unwrapped = new MemoryStream();
        using (var unwrapping = SislEncryption.UnwrapsStream(wrapped, leaveOpen: true))
        {
            unwrapping.CopyTo(unwrapped);
        }

        Assert.Equal(plain, unwrapped.ToArray());
    }
}
