/*
 * Starts reverting an encrypted file at POST api/DeepCdr/revert/{fileId}. A command built by the
 * injected factory for the file and the current user is executed. An auditor from the auditor
 * factory then logs the start result, and the result's enum is mapped to 200 or 400. The class
 * needs only authentication, while this action adds the administrative policy.
 */
#nullable enable
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;

namespace jalridex.mdcs.api.gateway
{
    [SwaggerTag("Manage sanitized files")]
    [Route("api/[controller]")]
    [ApiController]
    [Authorize]
    public class DeepCdrController : ControllerBase
    {
        private readonly ICommandFactory _commandFactory;
        private readonly IAuditorFactory _auditorFactory;

        public DeepCdrController(ICommandFactory commandFactory, IAuditorFactory auditorFactory)
        {
            _commandFactory = commandFactory ?? throw new ArgumentNullException(nameof(commandFactory));
            _auditorFactory = auditorFactory ?? throw new ArgumentNullException(nameof(auditorFactory));
        }

        [HttpPost("revert/{fileId}")]
        [Authorize(Policy = Constants.Authorization.Policies.HasAdministrativePrivileges)]
        [SwaggerOperation(Summary = "Revert encrypted file")]
        public async Task<ActionResult> RevertEncryptedFile(string fileId, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The command is created per request from the file id and the caller's id, then
            // executed with the request's cancellation token.
            var result = await _commandFactory.RevertEncryptedFileCommand(fileId, this.GetCurrentUserId()).Execute(cancellationToken)
                .ConfigureAwait(false);

            // The auditor is created after the command runs and logs the result for every outcome,
            // so failed starts are recorded too.
            var auditor = await _auditorFactory.CreateDeepCdrAuditor(this.GetCurrentUserId()).ConfigureAwait(false);
            await auditor.LogStartRevertForEncryptedFile(result, cancellationToken).ConfigureAwait(false);

            return result.Result switch
            {
                RevertEncryptedFileStartDto.ResultType.Success => Ok(result),
                RevertEncryptedFileStartDto.ResultType.FailedToStartDecryption => BadRequest(result),
                RevertEncryptedFileStartDto.ResultType.FailedFileDecrypting => BadRequest(result),
                RevertEncryptedFileStartDto.ResultType.FailedFileNotFound => BadRequest(result),
                _ => throw new ArgumentOutOfRangeException(nameof(RevertEncryptedFileStartDto.Result))
            };
        }
    }
}
