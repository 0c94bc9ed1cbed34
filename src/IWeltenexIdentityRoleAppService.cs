/*
 * Role app service contract that adds nothing to IIdentityRoleAppService.
 */
using Volo.Abp.Identity;

namespace Weltenex.Saas
{
    public interface IWeltenexIdentityRoleAppService : IIdentityRoleAppService
    {
    }
}
