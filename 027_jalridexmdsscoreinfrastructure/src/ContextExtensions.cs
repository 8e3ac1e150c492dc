/*
 * Returns a failed Result as a new Result carrying only its success flag, message and internal
 * code, and returns any other Result unchanged.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.core.infrastructure
{
    public static class ContextExtensions
    {
        public static Result ToResponse(this Result result)
        {
            if (result.IsFailed)
            {
                return new Result
                {
                    IsSucceed = result.IsSucceed,
                    Message = result.Message,
                    InternalCode = result.InternalCode
                };
            }
            return result;
        }
    }
}
