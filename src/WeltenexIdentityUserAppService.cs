/*
 * Replaces ABP's identity user service with a subclass that adds GetPagedAsync, a paged user
 * search. Its filters cover user name, phone, email, name, role, lock-out, NotActive and external
 * state. The inherited operations are overridden only to forward to the base. Every method carries
 * RemoteService(false), so none is exposed as an automatic HTTP API.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Options;
using Weltenex.Saas.Identity;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Identity;

namespace Weltenex.Saas
{
    [RemoteService(false)]
    [Dependency(ReplaceServices = true)]
    public class WeltenexIdentityUserAppService : IdentityUserAppService, IWeltenexIdentityUserAppService
    {
        /// <summary>
        /// 用户服务
        /// </summary>
        public WeltenexIdentityUserAppService(IdentityUserManager userManager, IIdentityUserRepository userRepository, IIdentityRoleRepository roleRepository, IOptions<IdentityOptions> identityOptions) : base(userManager, userRepository, roleRepository, identityOptions)
        {
        }

        [RemoteService(false)]
        public virtual async Task<PagedResultDto<IdentityUserDto>> GetPagedAsync(WeltenexGetIdentityUsersInputDto input)
        {

            // Blank or whitespace-only text filters become empty strings before they reach the
            // repository. The count and the page query get the same filters, so TotalCount matches
            // the set the page is taken from.
            var count = await UserRepository.GetCountAsync(
                input.Filter, input.RoleId,
                 null,
                 string.IsNullOrWhiteSpace(input.UserName) ? "" : input.UserName,
                string.IsNullOrWhiteSpace(input.PhoneNumber) ? "" : input.PhoneNumber,

                string.IsNullOrWhiteSpace(input.EmailAddress) ? "" : input.EmailAddress,
                 string.IsNullOrWhiteSpace(input.Name) ? "" : input.Name
                , null,
                   input.IsLockedOut, input.NotActive, null, input.IsExternal);


            // Sorting, MaxResultCount and SkipCount apply only here. For example, SkipCount 20
            // with MaxResultCount 10 returns the third page of 10, while the count still reports
            // every match.
            var list = await UserRepository.GetListAsync(
input.Sorting, input.MaxResultCount, input.SkipCount, input.Filter, false, input.RoleId, null, string.IsNullOrWhiteSpace(input.UserName) ? "" : input.UserName, string.IsNullOrWhiteSpace(input.PhoneNumber) ? "" : input.PhoneNumber, string.IsNullOrWhiteSpace(input.EmailAddress) ? "" : input.EmailAddress, string.IsNullOrWhiteSpace(input.Name) ? "" : input.Name, null, input.IsLockedOut, input.NotActive, null, input.IsExternal);


            // The entities are mapped as a whole list to IdentityUserDto through the object
            // mapper.
            return new PagedResultDto<IdentityUserDto>(count, ObjectMapper.Map<List<IdentityUser>, List<IdentityUserDto>>(list));
        }


        /// <summary>
        /// Obsolete gives callers a compile-time warning. The base list offers only the framework's
        /// filters, while GetPagedAsync takes the extended ones.
        /// </summary>
        [RemoteService(false)]
        [Obsolete()]
        public override Task<PagedResultDto<IdentityUserDto>> GetListAsync(GetIdentityUsersInput input)
        {
            return base.GetListAsync(input);
        }


        [RemoteService(false)]
        public override Task<IdentityUserDto> UpdateAsync(Guid id, IdentityUserUpdateDto input)
        {
            return base.UpdateAsync(id, input);
        }


        [RemoteService(false)]
        public override Task<IdentityUserDto> GetAsync(Guid id)
        {
            return base.GetAsync(id);
        }

        [RemoteService(false)]
        public override Task DeleteAsync(Guid id)
        {
            return base.DeleteAsync(id);
        }


        [RemoteService(false)]
        public override Task<ListResultDto<IdentityRoleDto>> GetRolesAsync(Guid id)
        {
            return base.GetRolesAsync(id);
        }


        [RemoteService(false)]
        public override Task UpdateRolesAsync(Guid id, IdentityUserUpdateRolesDto input)
        {
            return base.UpdateRolesAsync(id, input);
        }


    }
}
