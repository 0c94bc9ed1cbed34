/*
 * Swaps ABP's user application service for a subclass that adds a filtered, paged user query and
 * otherwise forwards the single-user, update, delete, role and list methods to the base class.
 * GetPagedAsync queries the user repository twice with the same filters, once for the total count
 * and once for the requested page, and maps the page to DTOs. The class and every public method
 * carry RemoteService(false), so none of them becomes an HTTP endpoint; they are reached in
 * process through IIdentityUserAppService or IMireRoIdentityUserAppService.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Identity;
using Weltenex.Saas.Identity;
using Microsoft.Extensions.Options;

namespace Weltenex.Saas
{
    [RemoteService(false)]
    [Dependency(ReplaceServices = true)]
    [ExposeServices(typeof(IIdentityUserAppService))]
    public class MireRoIdentityUserAppService : IdentityUserAppService, IMireRoIdentityUserAppService
    {
        public MireRoIdentityUserAppService(IdentityUserManager userManager, IIdentityUserRepository userRepository, IIdentityRoleRepository roleRepository, IOptions<IdentityOptions> identityOptions) : base(userManager, userRepository, roleRepository, identityOptions)
        {

        }

        /// <summary>
        /// 重写分页方法 - 以获取总数（abp源码中called get count task 缩写）
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [RemoteService(false)]
        public async virtual Task<PagedResultDto<IdentityUserDto>> GetPagedAsync(WeltenexGetIdentityUsersInputDto input)
        {
            // Blank or whitespace-only text filters are turned into an empty string before
            // reaching the repository. Surname, organization unit and email-confirmed are always
            // passed as null. The flag filters IsLockedOut, NotActive and IsExternal pass through
            // as given.
            var count = await UserRepository.GetCountAsync(input.Filter,
                roleId: input.RoleId,
                organizationUnitId: null,
                userName: string.IsNullOrWhiteSpace(input.UserName) ? "" : input.UserName,
                phoneNumber: string.IsNullOrWhiteSpace(input.PhoneNumber) ? "" : input.PhoneNumber,
                emailAddress: string.IsNullOrWhiteSpace(input.EmailAddress) ? "" : input.EmailAddress,
                name: string.IsNullOrWhiteSpace(input.Name) ? "" : input.Name,
                surname: null,
                isLockedOut: input.IsLockedOut,
                notActive: input.NotActive,
                emailConfirmed: null,
                isExternal: input.IsExternal
                ).ConfigureAwait(false);
            // The filter arguments must stay identical to the count query above, or the total
            // would not describe the pages. For example, SkipCount 20 with MaxResultCount 10
            // returns the 21st to 30th matching users in Sorting order, while count still holds
            // every match. Users are loaded without details.
            var identityUsers = await UserRepository.GetListAsync(input.Sorting,
                input.MaxResultCount,
                input.SkipCount,
                input.Filter,
                includeDetails: false,
                roleId: input.RoleId,
                organizationUnitId: null,
                userName: string.IsNullOrWhiteSpace(input.UserName) ? "" : input.UserName,
                phoneNumber: string.IsNullOrWhiteSpace(input.PhoneNumber) ? "" : input.PhoneNumber,
                name: string.IsNullOrWhiteSpace(input.Name) ? "" : input.Name,
                emailAddress: string.IsNullOrWhiteSpace(input.EmailAddress) ? "" : input.EmailAddress,
                surname: null,
                notActive: input.NotActive,
                isLockedOut: input.IsLockedOut,
                emailConfirmed: null,
                isExternal: input.IsExternal
                ).ConfigureAwait(false);
            // The object mapper turns the entity list into DTOs in the same order, and the result
            // pairs them with the separately counted total.
            return new PagedResultDto<IdentityUserDto>(count, ObjectMapper.Map<List<IdentityUser>, List<IdentityUserDto>>(identityUsers));

        }

        /// <summary>
        /// 禁用默认方法 - 以获取总数（abp源码中called get count task 缩写）
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [RemoteService(false)]
        [Obsolete]
        public override Task<PagedResultDto<IdentityUserDto>> GetListAsync(GetIdentityUsersInput input)
        {
            // Marked Obsolete, so calling code gets a compiler warning; the call itself still runs
            // the base list query unchanged.
            return base.GetListAsync(input);
        }

        /// <summary>
        /// 禁用默认权限验证
        /// 为了不和AbpIdentityUserAppService权限分配冲突
        /// </summary>
        [RemoteService(false)]
        public override Task<IdentityUserDto> UpdateAsync(Guid id, IdentityUserUpdateDto input)
        {
            return base.UpdateAsync(id, input);
        }

        /// <summary>
        /// 禁用默认权限验证
        /// 为了不和AbpIdentityUserAppService权限分配冲突
        /// </summary>
        [RemoteService(false)]
        public override Task<IdentityUserDto> GetAsync(Guid id)
        {
            return base.GetAsync(id);
        }

        /// <summary>
        /// 禁用默认权限验证
        /// 为了不和AbpIdentityUserAppService权限分配冲突
        /// </summary>
        [RemoteService(false)]
        public override Task DeleteAsync(Guid id)
        {
            return base.DeleteAsync(id);
        }

        /// <summary>
        /// 禁用默认权限验证
        /// 为了不和AbpIdentityUserAppService权限分配冲突
        /// </summary>
        [RemoteService(false)]
        public override Task<ListResultDto<IdentityRoleDto>> GetRolesAsync(Guid id)
        {
            return base.GetRolesAsync(id);
        }

        /// <summary>
        /// 禁用默认权限验证
        /// 为了不和AbpIdentityUserAppService权限分配冲突
        /// </summary>
        /// <param name="id"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [RemoteService(false)]
        public override Task UpdateRolesAsync(Guid id, IdentityUserUpdateRolesDto input)
        {
            // Forwards the user's new role assignment unchanged to the base class.
            return base.UpdateRolesAsync(id, input);
        }

    }
}
