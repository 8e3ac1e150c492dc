/*
 * Contract for MdssEvent rows: list all or those with one event name, fetch by id, insert one or
 * many, and delete by id.
 */
namespace jalridex.mdss.database.common;

public interface IEventsRepository
{
    Task<IEnumerable<MdssEvent>> GetAll(CancellationToken cancellationToken = default);
    Task<IEnumerable<MdssEvent>> GetByEventName(string eventName, CancellationToken cancellationToken = default);
    Task<bool> Add(MdssEvent eventSql, CancellationToken cancellationToken = default);
    Task<bool> AddRange(IEnumerable<MdssEvent> eventSqls, CancellationToken cancellationToken = default);
    /// <summary>
    /// The declared result is not nullable.
    /// </summary>
    Task<MdssEvent> GetById(string id, CancellationToken cancellationToken = default);
    Task<bool> Delete(string id, CancellationToken cancellationToken = default);
}
