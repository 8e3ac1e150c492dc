/*
 * Creates a Box validator for a BoxStorage, where group and user names default to null, and
 * creates its error helper.
 */
using jalridex.mdcs.models;


namespace jalridex.mdcs.api.gateway
{
    public interface IBoxValidatorFactory
    {
        IBoxValidatorBySource CreateBoxValidator(BoxStorage boxStorage, string groupName = null, string userName = null);
        IBoxValidatorErrorHelper CreateBoxValidatorErrorHelper();
    }
}
