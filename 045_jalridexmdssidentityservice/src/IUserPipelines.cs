/*
 * Contracts of the user pipelines. Each pipeline handles one operation through a single Handle
 * method that takes its own request type and a cancellation token and returns its own response
 * type. Adding, registering and creating a user all return AddUserResponse, so callers read those
 * outcomes the same way. Listing, deleting, updating, changing a password, authenticating and
 * importing each have a dedicated response type.
 */
namespace jalridex.mdss.identity.service;

internal interface IGetUsersPipeline
{
    Task<GetUsersPipelineResponse> Handle(GetUsersPipelineRequest request, CancellationToken cancellationToken);
}

internal interface IAddUserPipeline
{
    Task<AddUserResponse> Handle(AddUserPipelineRequest request, CancellationToken cancellationToken);
}

internal interface IRegisterUserPipeline
{
    Task<AddUserResponse> Handle(RegisterUserPipelineRequest request, CancellationToken cancellationToken);
}

internal interface ICreateUserPipeline
{
    Task<AddUserResponse> Handle(CreateUserPipelineRequest request, CancellationToken cancellationToken);
}

internal interface IDeleteUserPipeline
{
    Task<DeleteUserPipelineResponse> Handle(DeleteUserPipelineRequest request, CancellationToken cancellationToken);
}

internal interface IUpdateUserPipeline
{
    Task<UpdateUserPipelineResponse> Handle(UpdateUserPipelineRequest request, CancellationToken cancellationToken);
}

internal interface IUpdatePasswordPipeline
{
    Task<UpdatePasswordPipelineResponse> Handle(UpdatePasswordPipelineRequest request, CancellationToken cancellationToken);
}

internal interface IAuthenticateUserPipeline
{
    Task<AuthenticateUserPipelineResponse> Handle(AuthenticateUserPipelineRequest request, CancellationToken cancellationToken);
}

internal interface IImportUsersPipeline
{
    Task<ImportUsersPipelineResponse> Handle(ImportUsersPipelineRequest request, CancellationToken cancellationToken);
}
