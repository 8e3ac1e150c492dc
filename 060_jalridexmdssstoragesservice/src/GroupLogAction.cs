/*
 * Kinds of change to a group that are logged: add, update or delete, numbered 0 to 2.
 */
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.storages.service
{
    public enum GroupLogAction
    {
        Add = 0,
        Update = 1,
        Delete = 2,
    }
}
