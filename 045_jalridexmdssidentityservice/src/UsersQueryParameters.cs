/*
 * Sort field and direction for user lists; default(OrderType) is Descending.
 */
namespace jalridex.mdss.identity.service
{
    public enum OrderBy
    {
        Id,
        FullName,
        Username,
        Email,
        Role
    }

    public enum OrderType
    {
        Descending,
        Ascending
    }
}
