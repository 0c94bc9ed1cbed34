/*
 * Lists, for a user signed in outside any tenant, the tenant accounts linked to them. It reads the
 * user-to-tenant rows through Dapper and maps them to DTOs. Each DTO is then filled with the
 * tenant's name and tenancy name. It also gets the user's Name, read inside that tenant's context.
 */
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Weltenex.Saas.PlatformUserTenants;
using Weltenex.Saas.TenantManagement;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Identity;
using Volo.Abp.TenantManagement;
using Volo.Abp.Uow;

namespace Weltenex.Saas.Weltenex.Saas.PlatformUserTenants
{
    [Authorize]
    public class PlatformUserTenantAppService : SaasAppService, IPlatformUserTenantAppService
    {
        /// <summary>
        /// This holds the user-to-tenant rows keyed by platform user id.
        /// </summary>
        protected readonly IPlatformUserTenantDapperRepository _dapperRepository;

        protected ITenantRepository _tenantRepository;

        protected readonly IdentityUserStore _identityUserStore;
        protected readonly IIdentityUserRepository _identityUserRepository;


        public PlatformUserTenantAppService(
            IPlatformUserTenantDapperRepository dapperRepository,
            ITenantRepository tenantRepository,
            IdentityUserStore identityUserStore,
            IIdentityUserRepository identityUserRepository)
        {
            _tenantRepository = tenantRepository;
            _dapperRepository = dapperRepository;
            _identityUserStore = identityUserStore;
            _identityUserRepository = identityUserRepository;
        }

        /// <summary>
        /// 获取当前用户的租户Id集合
        /// </summary>
        /// <returns></returns>
        [UnitOfWork]
        public virtual async Task<List<PlatformUserTenantDto>> GetAllAsync()
        {
            // The method only works in the host context; a caller signed into a tenant is told to
            // log in again.
            if (CurrentTenant.Id != null) throw new UserFriendlyException("账户异常,请重新登录");

            // The cast throws if the caller has no user id.
            var userTenants = await _dapperRepository.GetTenantsOfUserIdAsync((Guid)CurrentUser.Id);

            var result = ObjectMapper.Map<List<PlatformUserTenant>, List<PlatformUserTenantDto>>(userTenants);

            foreach(var item in result)
            {
                var tenant = await _tenantRepository.FindAsync(item.TenantId);
                // A row whose tenant no longer exists stays in the result with only its mapped
                // fields, not removed.
                if (tenant == null) continue;

                item.TenantName = tenant.Name;
                item.TenancyName = tenant.GetTenancyName();
                // Switching tenant makes the user repository read that tenant's users. Disposing
                // the scope restores the host context for the next row.
                using (CurrentTenant.Change(item.TenantId))
                {
                    // GetAsync throws if the user is missing in that tenant, which ends the whole
                    // call. UserName is filled from the user's Name property.
                    var user = await _identityUserRepository.GetAsync(item.UserId);
                    item.UserName = user.Name;
                }
            }
            return result;
        }
    }
}
