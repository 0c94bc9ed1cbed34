/*
 * Registers the AutoMapper map from stored user-to-tenant rows to the DTO that GetAllAsync then
 * fills.
 */
using AutoMapper;
using Weltenex.Saas.PlatformUserTenants;

namespace Weltenex.Saas.Weltenex.Saas.PlatformUserTenants
{
    public class PlatformUserTenantAppServiceAutoMapperProfile : Profile
    {
        public PlatformUserTenantAppServiceAutoMapperProfile()
        {
            CreateMap<PlatformUserTenant, PlatformUserTenantDto>();
        }
    }
}
