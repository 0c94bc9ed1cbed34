/*
 * Contract that returns a list of PlatformUserTenantDto, each pairing a tenant with a user's
 * account in it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;

namespace Weltenex.Saas.PlatformUserTenants
{
    public interface IPlatformUserTenantAppService : IApplicationService
    {
        Task<List<PlatformUserTenantDto>> GetAllAsync();
    }
}
