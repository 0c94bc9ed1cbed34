/*
 * Registers the AutoMapper map from the framework Tenant entity to WeltenexTenantDto, matching
 * properties by name.
 */
using AutoMapper;
using Volo.Abp.TenantManagement;

namespace Weltenex.Saas.TenantManagement
{
    public class WeltenexTenantAppServiceAutoMapperProfile : Profile
    {
        public WeltenexTenantAppServiceAutoMapperProfile()
        {
            CreateMap<Tenant, WeltenexTenantDto>();
        }
    }
}
