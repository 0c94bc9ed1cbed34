/*
 * Tenant app service contract whose get and paged list return WeltenexTenantDto, which also
 * carries the tenant's display name.
 */
using System;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.TenantManagement;

namespace Weltenex.Saas.TenantManagement
{
    public interface IWeltenexTenantAppService : ITenantAppService
    {
        Task<WeltenexTenantDto> GetAsync(EntityDto<Guid> input);

        Task<PagedResultDto<WeltenexTenantDto>> GetPageAsync(GetTenantsInput input);
    }
}
