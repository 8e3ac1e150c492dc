/*
 * Defines a query whose Execute returns a FileDto.
 */
namespace jalridex.mdcs.api.gateway
{
    public interface IGetFileDtoQuery
    {
        Task<FileDto> Execute(CancellationToken cancellationToken = default);
    }
}
