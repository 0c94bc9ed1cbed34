/*
 * Contract that loads each PlatformUserTenant row whose PlatformUserId matches the given id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Weltenex.Saas.PlatformUserTenants
{
    public interface IPlatformUserTenantDapperRepository
    {
        Task<List<PlatformUserTenant>> GetTenantsOfUserIdAsync(Guid platformUserId);
    }
}
