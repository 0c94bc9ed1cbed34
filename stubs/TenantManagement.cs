// Stand-in for ABP's tenant management module (Volo.Abp.TenantManagement): tenants, their repository, manager, DTOs and base app service, in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using AutoMapper;
using Volo.Abp.Application;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Modularity;
using Volo.Abp.MultiTenancy;
using Volo.Abp.ObjectExtending;

namespace Volo.Abp.TenantManagement
{
    /// <summary>
    /// Tenants are kept in an in-memory repository. The manager rejects a name another tenant
    /// already holds, and the base app service maps tenants to DTOs, leaving CreateAsync to
    /// subclasses.
    /// </summary>
    [DependsOn(typeof(AbpDddApplicationModule))]
    public class AbpTenantManagementApplicationModule : AbpModule
    {
    }

    public class Tenant : AggregateRoot<Guid>
    {
        public string Name { get; internal set; }

        /// <summary>
        /// Connection strings are a name-keyed dictionary here, whereas ABP's Tenant holds a
        /// collection of TenantConnectionString entities.
        /// </summary>
        public Dictionary<string, string> ConnectionStrings { get; } = new();

        /// <summary>
        /// No check on the name here, unlike ABP's Tenant, which throws on a null or blank name.
        /// </summary>
        public Tenant(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        public void SetConnectionString(string name, string connectionString) => ConnectionStrings[name] = connectionString;

        public void SetDefaultConnectionString(string connectionString) => SetConnectionString("Default", connectionString);
    }

    public class TenantDto : ExtensibleEntityDto<Guid>
    {
        public string Name { get; set; }

        public string ConcurrencyStamp { get; set; }
    }

    public class TenantCreateDto : ExtensibleObject
    {
        public string Name { get; set; }

        public string AdminEmailAddress { get; set; }

        public string AdminPassword { get; set; }
    }

    public class TenantUpdateDto : ExtensibleObject
    {
        public string Name { get; set; }

        public string ConcurrencyStamp { get; set; }
    }

    public class GetTenantsInput : PagedAndSortedResultRequestDto
    {
        public string Filter { get; set; }
    }

    public class TenantStubAutoMapperProfile : Profile
    {
        public TenantStubAutoMapperProfile()
        {
            CreateMap<Tenant, TenantDto>();
        }
    }

    public interface ITenantRepository : IRepository<Tenant, Guid>
    {
        Task<Tenant> FindByNameAsync(string name);

        Task<long> GetCountAsync(string filter = null);

        Task<List<Tenant>> GetListAsync(string sorting = null, int maxResultCount = int.MaxValue, int skipCount = 0, string filter = null);
    }

    public class TenantRepository : InMemoryRepository<Tenant, Guid>, ITenantRepository
    {
        public TenantRepository(InMemoryDb db, ICurrentTenant currentTenant) : base(db, currentTenant)
        {
        }

        public async Task<Tenant> FindByNameAsync(string name) =>
            (await GetQueryableAsync()).FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));

        public async Task<long> GetCountAsync(string filter = null) => (await FilterAsync(filter)).LongCount();

        public async Task<List<Tenant>> GetListAsync(string sorting = null, int maxResultCount = int.MaxValue, int skipCount = 0, string filter = null) =>
            (await FilterAsync(filter)).OrderBy(sorting.IsNullOrWhiteSpace() ? nameof(Tenant.Name) : sorting).PageBy(skipCount, maxResultCount).ToList();

        private async Task<IQueryable<Tenant>> FilterAsync(string filter) =>
            (await GetQueryableAsync()).WhereIf(!filter.IsNullOrWhiteSpace(), t => t.Name.Contains(filter));
    }

    public interface ITenantManager
    {
        Task<Tenant> CreateAsync(string name);

        Task ChangeNameAsync(Tenant tenant, string name);
    }

    // Refuses a name that another tenant has.
    public class TenantManager : ITenantManager, ITransientDependency
    {
        private readonly ITenantRepository _tenantRepository;

        public TenantManager(ITenantRepository tenantRepository)
        {
            _tenantRepository = tenantRepository;
        }

        public async Task<Tenant> CreateAsync(string name)
        {
            await ValidateNameAsync(name, null);
            return new Tenant(Guid.NewGuid(), name);
        }

        public async Task ChangeNameAsync(Tenant tenant, string name)
        {
            await ValidateNameAsync(name, tenant.Id);
            tenant.Name = name;
        }

        private async Task ValidateNameAsync(string name, Guid? tenantId)
        {
            var owner = await _tenantRepository.FindByNameAsync(name);
            if (owner != null && owner.Id != tenantId)
            {
                throw new UserFriendlyException($"Tenant name '{name}' is already taken.");
            }
        }
    }

    public interface ITenantAppService : IApplicationService
    {
        Task<TenantDto> GetAsync(Guid id);

        Task<PagedResultDto<TenantDto>> GetListAsync(GetTenantsInput input);

        Task<TenantDto> CreateAsync(TenantCreateDto input);

        Task<TenantDto> UpdateAsync(Guid id, TenantUpdateDto input);

        Task DeleteAsync(Guid id);

        Task<string> GetDefaultConnectionStringAsync(Guid id);

        Task UpdateDefaultConnectionStringAsync(Guid id, string defaultConnectionString);

        Task DeleteDefaultConnectionStringAsync(Guid id);
    }

    /// <summary>
    /// This stub has no permission attributes and leaves CreateAsync abstract, unlike ABP's
    /// TenantAppService, which requires the tenant-management permissions and implements creation
    /// itself.
    /// </summary>
    public abstract class TenantAppService : ApplicationService, ITenantAppService
    {
        protected ITenantRepository TenantRepository { get; }

        protected ITenantManager TenantManager { get; }

        protected IDataSeeder DataSeeder { get; }

        protected IDistributedEventBus DistributedEventBus { get; }

        protected TenantAppService(ITenantRepository tenantRepository, ITenantManager tenantManager, IDataSeeder dataSeeder, IDistributedEventBus distributedEventBus)
        {
            TenantRepository = tenantRepository;
            TenantManager = tenantManager;
            DataSeeder = dataSeeder;
            DistributedEventBus = distributedEventBus;
        }

        public virtual async Task<TenantDto> GetAsync(Guid id) => ObjectMapper.Map<Tenant, TenantDto>(await TenantRepository.GetAsync(id));

        public virtual async Task<PagedResultDto<TenantDto>> GetListAsync(GetTenantsInput input) => new(
            await TenantRepository.GetCountAsync(input.Filter),
            ObjectMapper.Map<List<Tenant>, List<TenantDto>>(await TenantRepository.GetListAsync(input.Sorting, input.MaxResultCount, input.SkipCount, input.Filter)));

        public abstract Task<TenantDto> CreateAsync(TenantCreateDto input);

        public virtual async Task<TenantDto> UpdateAsync(Guid id, TenantUpdateDto input)
        {
            var tenant = await TenantRepository.GetAsync(id);
            await TenantManager.ChangeNameAsync(tenant, input.Name);
            tenant.SetConcurrencyStampIfNotNull(input.ConcurrencyStamp);
            input.MapExtraPropertiesTo(tenant);
            await TenantRepository.UpdateAsync(tenant);
            return ObjectMapper.Map<Tenant, TenantDto>(tenant);
        }

        public virtual Task DeleteAsync(Guid id) => TenantRepository.DeleteAsync(id);

        public virtual async Task<string> GetDefaultConnectionStringAsync(Guid id) =>
            (await TenantRepository.GetAsync(id)).ConnectionStrings.GetValueOrDefault("Default");

        public virtual async Task UpdateDefaultConnectionStringAsync(Guid id, string defaultConnectionString)
        {
            var tenant = await TenantRepository.GetAsync(id);
            tenant.SetDefaultConnectionString(defaultConnectionString);
            await TenantRepository.UpdateAsync(tenant);
        }

        public virtual async Task DeleteDefaultConnectionStringAsync(Guid id)
        {
            var tenant = await TenantRepository.GetAsync(id);
            tenant.ConnectionStrings.Remove("Default");
            await TenantRepository.UpdateAsync(tenant);
        }
    }
}
