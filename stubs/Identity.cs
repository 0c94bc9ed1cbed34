// Stand-in for ABP's identity, account, permission, feature and setting modules (Volo.Abp.Identity, Volo.Abp.Account, ...): users, roles and linked users in memory.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Security.Cryptography;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Options;
using Volo.Abp.Account.Emailing;
using Volo.Abp.Application;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Identity;
using Volo.Abp.Modularity;
using Volo.Abp.MultiTenancy;
using Volo.Abp.ObjectExtending;

namespace Volo.Abp.Identity
{
    [DependsOn(typeof(AbpDddApplicationModule))]
    public class AbpIdentityApplicationModule : AbpModule
    {
    }

    public class IdentityUser : AggregateRoot<Guid>, IMultiTenant
    {
        public Guid? TenantId { get; set; }

        public string UserName { get; set; }

        public string Email { get; set; }

        public string Name { get; set; }

        public string Surname { get; set; }

        public string PhoneNumber { get; set; }

        public bool IsActive { get; set; } = true;

        public DateTimeOffset? LockoutEnd { get; set; }

        public bool IsExternal { get; set; }

        public List<Guid> RoleIds { get; set; } = new();
    }

    public class IdentityRole : AggregateRoot<Guid>, IMultiTenant
    {
        public Guid? TenantId { get; set; }

        public string Name { get; set; }

        public bool IsDefault { get; set; }

        public bool IsPublic { get; set; }
    }

    public class IdentityUserDto : ExtensibleEntityDto<Guid>
    {
        public string UserName { get; set; }

        public string Email { get; set; }

        public string Name { get; set; }

        public string Surname { get; set; }

        public string PhoneNumber { get; set; }

        public bool IsActive { get; set; }
    }

    public class IdentityRoleDto : ExtensibleEntityDto<Guid>
    {
        public string Name { get; set; }

        public bool IsDefault { get; set; }

        public bool IsPublic { get; set; }
    }

    public class IdentityUserUpdateDto : ExtensibleObject
    {
        public string UserName { get; set; }

        public string Email { get; set; }

        public string Name { get; set; }

        public string Surname { get; set; }

        public string PhoneNumber { get; set; }

        public bool IsActive { get; set; } = true;

        public string[] RoleNames { get; set; }

        public string ConcurrencyStamp { get; set; }
    }

    public class IdentityUserUpdateRolesDto
    {
        public string[] RoleNames { get; set; }
    }

    public class IdentityRoleUpdateDto : ExtensibleObject
    {
        public string Name { get; set; }

        public bool IsDefault { get; set; }

        public bool IsPublic { get; set; }

        public string ConcurrencyStamp { get; set; }
    }

    public class GetIdentityUsersInput : PagedAndSortedResultRequestDto
    {
        public string Filter { get; set; }
    }

    public class GetIdentityRolesInput : PagedAndSortedResultRequestDto
    {
        public string Filter { get; set; }
    }

    public class IdentityStubAutoMapperProfile : Profile
    {
        public IdentityStubAutoMapperProfile()
        {
            CreateMap<IdentityUser, IdentityUserDto>();
            CreateMap<IdentityRole, IdentityRoleDto>();
            CreateMap<IdentityUser, Account.ProfileDto>();
        }
    }

    public interface IIdentityUserRepository : IRepository<IdentityUser, Guid>
    {
        Task<long> GetCountAsync(string filter = null, Guid? roleId = null, Guid? organizationUnitId = null, string userName = null, string phoneNumber = null, string emailAddress = null, string name = null, string surname = null, bool? isLockedOut = null, bool? notActive = null, bool? emailConfirmed = null, bool? isExternal = null);

        Task<List<IdentityUser>> GetListAsync(string sorting = null, int maxResultCount = int.MaxValue, int skipCount = 0, string filter = null, bool includeDetails = false, Guid? roleId = null, Guid? organizationUnitId = null, string userName = null, string phoneNumber = null, string emailAddress = null, string name = null, string surname = null, bool? isLockedOut = null, bool? notActive = null, bool? emailConfirmed = null, bool? isExternal = null);
    }

    // Organization units and e-mail confirmation are not modelled; their filters are ignored.
    public class IdentityUserRepository : InMemoryRepository<IdentityUser, Guid>, IIdentityUserRepository
    {
        public IdentityUserRepository(InMemoryDb db, ICurrentTenant currentTenant) : base(db, currentTenant)
        {
        }

        public async Task<long> GetCountAsync(string filter, Guid? roleId, Guid? organizationUnitId, string userName, string phoneNumber, string emailAddress, string name, string surname, bool? isLockedOut, bool? notActive, bool? emailConfirmed, bool? isExternal) =>
            (await FilterAsync(filter, roleId, userName, phoneNumber, emailAddress, name, surname, isLockedOut, notActive, isExternal)).LongCount();

        public async Task<List<IdentityUser>> GetListAsync(string sorting, int maxResultCount, int skipCount, string filter, bool includeDetails, Guid? roleId, Guid? organizationUnitId, string userName, string phoneNumber, string emailAddress, string name, string surname, bool? isLockedOut, bool? notActive, bool? emailConfirmed, bool? isExternal) =>
            (await FilterAsync(filter, roleId, userName, phoneNumber, emailAddress, name, surname, isLockedOut, notActive, isExternal))
                .OrderBy(sorting.IsNullOrWhiteSpace() ? nameof(IdentityUser.UserName) : sorting).PageBy(skipCount, maxResultCount).ToList();

        private async Task<IQueryable<IdentityUser>> FilterAsync(string filter, Guid? roleId, string userName, string phoneNumber, string emailAddress, string name, string surname, bool? isLockedOut, bool? notActive, bool? isExternal) =>
            (await GetQueryableAsync())
                .WhereIf(!filter.IsNullOrWhiteSpace(), u => new[] { u.UserName, u.Email, u.Name, u.Surname, u.PhoneNumber }.Any(v => v != null && v.Contains(filter)))
                .WhereIf(roleId.HasValue, u => u.RoleIds.Contains(roleId.Value))
                .WhereIf(!userName.IsNullOrWhiteSpace(), u => u.UserName == userName)
                .WhereIf(!phoneNumber.IsNullOrWhiteSpace(), u => u.PhoneNumber == phoneNumber)
                .WhereIf(!emailAddress.IsNullOrWhiteSpace(), u => u.Email == emailAddress)
                .WhereIf(!name.IsNullOrWhiteSpace(), u => u.Name == name)
                .WhereIf(!surname.IsNullOrWhiteSpace(), u => u.Surname == surname)
                .WhereIf(isLockedOut.HasValue, u => (u.LockoutEnd > DateTimeOffset.UtcNow) == isLockedOut.Value)
                .WhereIf(notActive.HasValue, u => u.IsActive == !notActive.Value)
                .WhereIf(isExternal.HasValue, u => u.IsExternal == isExternal.Value);
    }

    public interface IIdentityRoleRepository : IRepository<IdentityRole, Guid>
    {
    }

    public class IdentityRoleRepository : InMemoryRepository<IdentityRole, Guid>, IIdentityRoleRepository
    {
        public IdentityRoleRepository(InMemoryDb db, ICurrentTenant currentTenant) : base(db, currentTenant)
        {
        }
    }

    public class IdentityUserManager : ITransientDependency
    {
        private readonly IIdentityUserRepository _userRepository;

        public IdentityUserManager(IIdentityUserRepository userRepository)
        {
            _userRepository = userRepository;
        }

        public Task<IdentityUser> GetByIdAsync(Guid id) => _userRepository.GetAsync(id);

        /// <summary>
        /// Only duplicates are rejected, compared case-insensitively among the current tenant's
        /// users. ASP.NET Core Identity also rejects empty user names and disallowed characters,
        /// and compares normalized names.
        /// </summary>
        public async Task<IdentityResult> SetUserNameAsync(IdentityUser user, string userName)
        {
            if ((await _userRepository.GetQueryableAsync()).Any(u => u.Id != user.Id && string.Equals(u.UserName, userName, StringComparison.OrdinalIgnoreCase)))
            {
                return IdentityResult.Failed(new IdentityError { Code = "DuplicateUserName", Description = $"Username '{userName}' is already taken." });
            }
            user.UserName = userName;
            return IdentityResult.Success;
        }

        /// <summary>
        /// Always succeeds in this stub. ASP.NET Core Identity's UserManager validates the address,
        /// and its uniqueness when unique e-mails are required, and marks it unconfirmed.
        /// </summary>
        public Task<IdentityResult> SetEmailAsync(IdentityUser user, string email)
        {
            user.Email = email;
            return Task.FromResult(IdentityResult.Success);
        }

        public Task<IdentityResult> SetPhoneNumberAsync(IdentityUser user, string phoneNumber)
        {
            user.PhoneNumber = phoneNumber;
            return Task.FromResult(IdentityResult.Success);
        }

        /// <summary>
        /// Always reports success in this stub. The real UserManager runs its user validators and
        /// returns a failed result, for example on a concurrency conflict.
        /// </summary>
        public async Task<IdentityResult> UpdateAsync(IdentityUser user)
        {
            await _userRepository.UpdateAsync(user);
            return IdentityResult.Success;
        }
    }

    public class IdentityRoleManager : ITransientDependency
    {
    }

    public class IdentityUserStore : ITransientDependency
    {
    }

    public class IdentitySecurityLogManager : ITransientDependency
    {
    }

    public static class IdentityStubExtensions
    {
        /// <summary>
        /// ABP throws its AbpIdentityResultException with the identity errors. This stub throws
        /// UserFriendlyException with the descriptions joined by spaces.
        /// </summary>
        public static void CheckErrors(this IdentityResult result)
        {
            if (!result.Succeeded)
            {
                throw new UserFriendlyException(string.Join(" ", result.Errors.Select(e => e.Description)));
            }
        }

        // Identity options have no settings of their own here.
        public static Task SetAsync(this IOptions<IdentityOptions> options) => Task.CompletedTask;
    }

    public interface IIdentityUserAppService : IApplicationService
    {
        Task<IdentityUserDto> GetAsync(Guid id);

        Task<PagedResultDto<IdentityUserDto>> GetListAsync(GetIdentityUsersInput input);

        Task<IdentityUserDto> UpdateAsync(Guid id, IdentityUserUpdateDto input);

        Task DeleteAsync(Guid id);

        Task<ListResultDto<IdentityRoleDto>> GetRolesAsync(Guid id);

        Task UpdateRolesAsync(Guid id, IdentityUserUpdateRolesDto input);
    }

    /// <summary>
    /// No permission checks are made. ABP's IdentityUserAppService requires the identity user
    /// permissions for its calls.
    /// </summary>
    public class IdentityUserAppService : ApplicationService, IIdentityUserAppService
    {
        protected IdentityUserManager UserManager { get; }

        protected IIdentityUserRepository UserRepository { get; }

        protected IIdentityRoleRepository RoleRepository { get; }

        public IdentityUserAppService(IdentityUserManager userManager, IIdentityUserRepository userRepository, IIdentityRoleRepository roleRepository, IOptions<IdentityOptions> identityOptions)
        {
            UserManager = userManager;
            UserRepository = userRepository;
            RoleRepository = roleRepository;
        }

        public virtual async Task<IdentityUserDto> GetAsync(Guid id) => ObjectMapper.Map<IdentityUser, IdentityUserDto>(await UserManager.GetByIdAsync(id));

        public virtual async Task<PagedResultDto<IdentityUserDto>> GetListAsync(GetIdentityUsersInput input) => new(
            await UserRepository.GetCountAsync(input.Filter),
            ObjectMapper.Map<List<IdentityUser>, List<IdentityUserDto>>(await UserRepository.GetListAsync(input.Sorting, input.MaxResultCount, input.SkipCount, input.Filter)));

        public virtual async Task<IdentityUserDto> UpdateAsync(Guid id, IdentityUserUpdateDto input)
        {
            var user = await UserManager.GetByIdAsync(id);
            // The stamp is only copied onto the entity. The in-memory repository never compares
            // it, so a stale input is saved where ABP would report a concurrency failure.
            user.SetConcurrencyStampIfNotNull(input.ConcurrencyStamp);
            (await UserManager.SetUserNameAsync(user, input.UserName)).CheckErrors();
            (await UserManager.SetEmailAsync(user, input.Email)).CheckErrors();
            (await UserManager.SetPhoneNumberAsync(user, input.PhoneNumber)).CheckErrors();
            user.Name = input.Name;
            user.Surname = input.Surname;
            user.IsActive = input.IsActive;
            input.MapExtraPropertiesTo(user);
            if (input.RoleNames != null)
            {
                await SetRolesAsync(user, input.RoleNames);
            }
            (await UserManager.UpdateAsync(user)).CheckErrors();
            return ObjectMapper.Map<IdentityUser, IdentityUserDto>(user);
        }

        public virtual Task DeleteAsync(Guid id) => UserRepository.DeleteAsync(id);

        public virtual async Task<ListResultDto<IdentityRoleDto>> GetRolesAsync(Guid id)
        {
            var user = await UserManager.GetByIdAsync(id);
            var roles = (await RoleRepository.GetQueryableAsync()).Where(r => user.RoleIds.Contains(r.Id)).ToList();
            return new ListResultDto<IdentityRoleDto>(ObjectMapper.Map<List<IdentityRole>, List<IdentityRoleDto>>(roles));
        }

        public virtual async Task UpdateRolesAsync(Guid id, IdentityUserUpdateRolesDto input)
        {
            var user = await UserManager.GetByIdAsync(id);
            await SetRolesAsync(user, input.RoleNames);
            (await UserManager.UpdateAsync(user)).CheckErrors();
        }

        /// <summary>
        /// Names with no matching role are dropped silently, and matching is case-sensitive. In ABP
        /// an unknown role name makes the role update throw.
        /// </summary>
        private async Task SetRolesAsync(IdentityUser user, string[] roleNames) =>
            user.RoleIds = (await RoleRepository.GetQueryableAsync()).Where(r => roleNames.Contains(r.Name)).Select(r => r.Id).ToList();
    }

    public interface IIdentityRoleAppService : IApplicationService
    {
        Task<IdentityRoleDto> GetAsync(Guid id);

        Task<PagedResultDto<IdentityRoleDto>> GetListAsync(GetIdentityRolesInput input);

        Task<ListResultDto<IdentityRoleDto>> GetAllListAsync();

        Task<IdentityRoleDto> UpdateAsync(Guid id, IdentityRoleUpdateDto input);

        Task DeleteAsync(Guid id);
    }

    /// <summary>
    /// Like the user service, this class makes no permission checks, unlike ABP's role service.
    /// </summary>
    public class IdentityRoleAppService : ApplicationService, IIdentityRoleAppService
    {
        protected IIdentityRoleRepository RoleRepository { get; }

        public IdentityRoleAppService(IdentityRoleManager roleManager, IIdentityRoleRepository roleRepository)
        {
            RoleRepository = roleRepository;
        }

        public virtual async Task<IdentityRoleDto> GetAsync(Guid id) => ObjectMapper.Map<IdentityRole, IdentityRoleDto>(await RoleRepository.GetAsync(id));

        public virtual async Task<PagedResultDto<IdentityRoleDto>> GetListAsync(GetIdentityRolesInput input)
        {
            var query = (await RoleRepository.GetQueryableAsync()).WhereIf(!input.Filter.IsNullOrWhiteSpace(), r => r.Name.Contains(input.Filter));
            var roles = query.OrderBy(input.Sorting.IsNullOrWhiteSpace() ? nameof(IdentityRole.Name) : input.Sorting).PageBy(input.SkipCount, input.MaxResultCount).ToList();
            return new PagedResultDto<IdentityRoleDto>(query.LongCount(), ObjectMapper.Map<List<IdentityRole>, List<IdentityRoleDto>>(roles));
        }

        public virtual async Task<ListResultDto<IdentityRoleDto>> GetAllListAsync() =>
            new(ObjectMapper.Map<List<IdentityRole>, List<IdentityRoleDto>>((await RoleRepository.GetQueryableAsync()).ToList()));

        public virtual async Task<IdentityRoleDto> UpdateAsync(Guid id, IdentityRoleUpdateDto input)
        {
            var role = await RoleRepository.GetAsync(id);
            role.SetConcurrencyStampIfNotNull(input.ConcurrencyStamp);
            // The name is set directly with no duplicate-name check, unlike ABP, which renames
            // through its role manager.
            role.Name = input.Name;
            role.IsDefault = input.IsDefault;
            role.IsPublic = input.IsPublic;
            input.MapExtraPropertiesTo(role);
            await RoleRepository.UpdateAsync(role);
            return ObjectMapper.Map<IdentityRole, IdentityRoleDto>(role);
        }

        /// <summary>
        /// Users keep the deleted role's Id in their RoleIds, and GetRolesAsync then simply no
        /// longer finds it.
        /// </summary>
        public virtual Task DeleteAsync(Guid id) => RoleRepository.DeleteAsync(id);
    }

    public class IdentityLinkUserInfo
    {
        public Guid UserId { get; }

        public Guid? TenantId { get; }

        public IdentityLinkUserInfo(Guid userId, Guid? tenantId)
        {
            UserId = userId;
            TenantId = tenantId;
        }
    }

    public class IdentityLinkUser : AggregateRoot<Guid>
    {
        public Guid SourceUserId { get; set; }

        public Guid? SourceTenantId { get; set; }

        public Guid TargetUserId { get; set; }

        public Guid? TargetTenantId { get; set; }
    }

    public class IdentityLinkUserManager : ITransientDependency
    {
        /// <summary>
        /// Tokens live in a process-wide dictionary, never expire and are not removed when
        /// verified. ABP creates link tokens through an Identity token provider with a limited
        /// lifespan.
        /// </summary>
        private static readonly ConcurrentDictionary<string, (Guid, Guid?, string)> Tokens = new();
        private readonly IRepository<IdentityLinkUser, Guid> _repository;

        public IdentityLinkUserManager(IRepository<IdentityLinkUser, Guid> repository)
        {
            _repository = repository;
        }

        public async Task<List<IdentityLinkUser>> GetListAsync(IdentityLinkUserInfo linkUserInfo) =>
            (await _repository.GetQueryableAsync()).Where(l => Has(l, linkUserInfo)).ToList();

        public async Task LinkAsync(IdentityLinkUserInfo sourceLinkUser, IdentityLinkUserInfo targetLinkUser)
        {
            if ((sourceLinkUser.UserId == targetLinkUser.UserId && sourceLinkUser.TenantId == targetLinkUser.TenantId) || (await FindLinksAsync(sourceLinkUser, targetLinkUser)).Any())
            {
                return;
            }
            await _repository.InsertAsync(new IdentityLinkUser
            {
                SourceUserId = sourceLinkUser.UserId,
                SourceTenantId = sourceLinkUser.TenantId,
                TargetUserId = targetLinkUser.UserId,
                TargetTenantId = targetLinkUser.TenantId
            });
        }

        public async Task UnlinkAsync(IdentityLinkUserInfo sourceLinkUser, IdentityLinkUserInfo targetLinkUser)
        {
            foreach (var link in await FindLinksAsync(sourceLinkUser, targetLinkUser))
            {
                await _repository.DeleteAsync(link.Id);
            }
        }

        public Task<string> GenerateLinkTokenAsync(IdentityLinkUserInfo targetLinkUser, string tokenPurpose)
        {
            var token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
            Tokens[token] = (targetLinkUser.UserId, targetLinkUser.TenantId, tokenPurpose);
            return Task.FromResult(token);
        }

        public Task<bool> VerifyLinkTokenAsync(IdentityLinkUserInfo targetLinkUser, string token, string tokenPurpose) =>
            Task.FromResult(token != null && Tokens.TryGetValue(token, out var owner) && owner == (targetLinkUser.UserId, targetLinkUser.TenantId, tokenPurpose));

        private async Task<List<IdentityLinkUser>> FindLinksAsync(IdentityLinkUserInfo a, IdentityLinkUserInfo b) =>
            (await _repository.GetQueryableAsync()).Where(l => Has(l, a) && Has(l, b)).ToList();

        private static bool Has(IdentityLinkUser link, IdentityLinkUserInfo user) =>
            (link.SourceUserId == user.UserId && link.SourceTenantId == user.TenantId) || (link.TargetUserId == user.UserId && link.TargetTenantId == user.TenantId);
    }
}

namespace Volo.Abp.Identity.Settings
{
    public static class IdentitySettingNames
    {
        public static class User
        {
            public const string IsUserNameUpdateEnabled = "Abp.Identity.User.IsUserNameUpdateEnabled";

            public const string IsEmailUpdateEnabled = "Abp.Identity.User.IsEmailUpdateEnabled";
        }
    }
}

namespace Volo.Abp.Account.Emailing
{
    public interface IAccountEmailer
    {
    }
}

namespace Volo.Abp.Account
{
    [DependsOn(typeof(AbpIdentityApplicationModule))]
    public class AbpAccountApplicationModule : AbpModule
    {
    }

    public class AccountAppService : ApplicationService
    {
        /// <summary>
        /// The constructor drops all its arguments, and the class has no operations, while ABP's
        /// account service offers registration and password reset.
        /// </summary>
        public AccountAppService(IdentityUserManager userManager, IIdentityRoleRepository roleRepository, IAccountEmailer accountEmailer, IdentitySecurityLogManager identitySecurityLogManager, IOptions<IdentityOptions> identityOptions)
        {
        }
    }

    public abstract class ProfileAppService : ApplicationService
    {
        protected IdentityUserManager UserManager { get; }

        protected IOptions<IdentityOptions> IdentityOptions { get; }

        protected ProfileAppService(IdentityUserManager userManager, IOptions<IdentityOptions> identityOptions)
        {
            UserManager = userManager;
            IdentityOptions = identityOptions;
        }

        /// <summary>
        /// This is abstract, so a subclass must supply the update. ABP's ProfileAppService
        /// implements it, along with getting the profile and changing the password.
        /// </summary>
        public abstract Task<ProfileDto> UpdateAsync(UpdateProfileDto input);
    }

    public class ProfileDto : ExtensibleObject
    {
        public string UserName { get; set; }

        public string Email { get; set; }

        public string Name { get; set; }

        public string Surname { get; set; }

        public string PhoneNumber { get; set; }

        public string ConcurrencyStamp { get; set; }
    }

    public class UpdateProfileDto : ExtensibleObject
    {
        public string UserName { get; set; }

        public string Email { get; set; }

        public string Name { get; set; }

        public string Surname { get; set; }

        public string PhoneNumber { get; set; }

        public string ConcurrencyStamp { get; set; }
    }
}

namespace Volo.Abp.PermissionManagement
{
    public class AbpPermissionManagementApplicationModule : AbpModule
    {
    }
}

namespace Volo.Abp.FeatureManagement
{
    public class AbpFeatureManagementApplicationModule : AbpModule
    {
    }
}

namespace Volo.Abp.SettingManagement
{
    public class AbpSettingManagementApplicationModule : AbpModule
    {
    }
}
