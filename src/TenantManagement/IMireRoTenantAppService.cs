/*
 * Tenant app service contract that adds a create taking a per-tenant connection string, a get by
 * id, an update carrying a display name, and a paged list, all returning TenantDto.
 */
using System;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.TenantManagement;

namespace Weltenex.Saas.TenantManagement
{
    public interface IMireRoTenantAppService : ITenantAppService
    {
        Task<TenantDto> CreateAsync(MireRoTenantCreateDto input);

        Task<TenantDto> GetAsync(EntityDto<Guid> input);

        Task<TenantDto> UpdateAsync(WeltenexTenantUpdateDto input);

        Task<PagedResultDto<TenantDto>> GetPageAsync(GetTenantsInput input);
    }
}
