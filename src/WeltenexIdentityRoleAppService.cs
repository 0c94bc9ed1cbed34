/*
 * Replaces ABP's identity role application service with a subclass whose overrides only call the
 * base methods. Each override is marked RemoteService(false), so none of them is published as an
 * automatic HTTP endpoint.
 */
using System;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Identity;

namespace Weltenex.Saas
{
    [RemoteService(false)]
    [Dependency(ReplaceServices = true)]
    public class WeltenexIdentityRoleAppService : IdentityRoleAppService, IWeltenexIdentityRoleAppService
    {
        /// <summary>
        /// The constructor only forwards the role manager and role repository to the base service.
        /// </summary>
        public WeltenexIdentityRoleAppService(IdentityRoleManager roleManager, IIdentityRoleRepository roleRepository) : base(roleManager, roleRepository)
        {
        }

        [RemoteService(false)]
        public override Task DeleteAsync(Guid id)
        {
            return base.DeleteAsync(id);
        }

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
        /// Unlike the other overrides, this one awaits the base call instead of returning its task;
        /// the caller still receives the same paged list.
        /// </summary>
        [RemoteService(false)]
        public async override Task<PagedResultDto<IdentityRoleDto>> GetListAsync(GetIdentityRolesInput input)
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
