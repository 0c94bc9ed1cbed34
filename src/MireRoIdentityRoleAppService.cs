/*
 * Swaps ABP's role application service for a subclass whose role read, update, delete and list
 * methods only forward to the base class. The class and each override carry RemoteService(false),
 * so ABP builds no HTTP endpoints from them, and the operations are reached by in-process calls
 * through IIdentityRoleAppService or IMireRoIdentityRoleAppService.
 */
using Microsoft.AspNetCore.Authorization;
using System;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Identity;

namespace Weltenex.Saas
{
    /// <summary>
    /// ReplaceServices together with ExposeServices makes the container hand out this class
    /// wherever IIdentityRoleAppService is injected.
    /// </summary>
    [RemoteService(false)]
    [Dependency(ReplaceServices = true)]
    [ExposeServices(typeof(IIdentityRoleAppService))]
    public class MireRoIdentityRoleAppService : IdentityRoleAppService, IMireRoIdentityRoleAppService
    {
        /// <summary>
        /// The constructor only hands the role manager and repository to the base class, which uses
        /// them for every forwarded call.
        /// </summary>
        public MireRoIdentityRoleAppService(IdentityRoleManager roleManager, IIdentityRoleRepository roleRepository) : base(roleManager, roleRepository)
        {

        }

        /// <summary>
        /// 禁用权限验证
        /// 为了不和AbpIdentityRoleAppService权限分配冲突
        /// </summary>
        [RemoteService(false)]
        public override Task DeleteAsync(Guid id)
        {
            return base.DeleteAsync(id);
        }

        /// <summary>
        /// 禁用默认权限验证
        /// 为了不和AbpIdentityRoleAppService权限分配冲突
        /// </summary>
        [RemoteService(false)]
        public override Task<IdentityRoleDto> GetAsync(Guid id)
        {
            return base.GetAsync(id);
        }

        [RemoteService(false)]
        public override Task<IdentityRoleDto> UpdateAsync(Guid id, IdentityRoleUpdateDto input)
        {
            return base.UpdateAsync(id, input);
        }

        /// <summary>
        /// 禁用权限验证
        /// 为了不和AbpIdentityRoleAppService权限分配冲突
        /// </summary>
        [RemoteService(false)]
        public override async Task<PagedResultDto<IdentityRoleDto>> GetListAsync(GetIdentityRolesInput input)
        {
            return await base.GetListAsync(input);
        }

        [RemoteService(false)]
        public override Task<ListResultDto<IdentityRoleDto>> GetAllListAsync()
        {
            return base.GetAllListAsync();
        }

    }
}
