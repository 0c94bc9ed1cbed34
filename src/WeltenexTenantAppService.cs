/*
 * Replaces ABP's tenant application service. CreateAsync stores a new tenant with connection
 * strings taken from configuration and an optional tenancy name, then saves it. It then runs every
 * registered schema migrator and the data seeder inside the new tenant's context, and publishes a
 * TenantCreatedEto. UpdateAsync also writes the tenancy name. GetAsync(EntityDto) and GetPageAsync
 * return WeltenexTenantDto with TenancyName filled in, and the remaining overrides forward to the
 * base.
 */
using Microsoft.Extensions.Configuration;
using Weltenex.Saas.Data;
using Weltenex.Saas.DbConnect;
using Weltenex.Saas.TenantManagement;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.MultiTenancy;
using Volo.Abp.ObjectExtending;
using Volo.Abp.TenantManagement;

namespace Weltenex.Saas
{

    [Dependency(ReplaceServices = true)]
    [RemoteService(IsEnabled = false)]
    public class WeltenexTenantAppService : TenantAppService, IWeltenexTenantAppService
    {

        /// <summary>
        /// Resolved lazily from LazyServiceProvider on first use, so configuration is not a
        /// constructor dependency.
        /// </summary>
        protected IConfiguration _configuration => LazyServiceProvider.LazyGetRequiredService<IConfiguration>();

        /// <summary>
        /// Holds all registered ISaasDbSchemaMigrator implementations; CreateAsync runs each one in
        /// enumeration order.
        /// </summary>
        private IEnumerable<ISaasDbSchemaMigrator> _dbSchemaMigrators => LazyServiceProvider.LazyGetRequiredService<IEnumerable<ISaasDbSchemaMigrator>>();

        private readonly IMireRoDbMigratorManagement mireRoDbMigrator;
        public WeltenexTenantAppService(ITenantRepository tenantRepository, ITenantManager tenantManager, IDataSeeder dataSeeder, IDistributedEventBus distributedEventBus, IMireRoDbMigratorManagement mireRoDbMigrator) : base(tenantRepository, tenantManager, dataSeeder, distributedEventBus)
        {
            this.mireRoDbMigrator = mireRoDbMigrator;
        }

        /// <summary>
        /// 扩展通过Id获取租户
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public virtual async Task<WeltenexTenantDto> GetAsync(EntityDto<Guid> input)
        {

            // The repository's GetAsync throws when no tenant has this Id.
            var tenant = await this.TenantRepository.GetAsync(input.Id);
            var dto = ObjectMapper.Map<Tenant, WeltenexTenantDto>(tenant);


            // TenancyName is set from GetTenancyName after mapping, so the DTO carries the stored
            // value whatever the mapping does with that member.
            dto.TenancyName = tenant.GetTenancyName();

            return dto;
        }


        /// <summary>
        /// 租户列表扩展
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public virtual async Task<PagedResultDto<WeltenexTenantDto>> GetPageAsync(GetTenantsInput input)
        {
            // Without a sorting expression, the page is ordered by tenant Name.
            if (input.Sorting.IsNullOrWhiteSpace())
            {
                input.Sorting = nameof(Tenant.Name);
            }
            // The count uses only the filter, so it reports every matching tenant, not just this
            // page.
            var totalCount = await TenantRepository.GetCountAsync(input.Filter);

            var tenants = await TenantRepository.GetListAsync(input.Sorting, input.MaxResultCount, input.SkipCount, input.Filter);

            var newDtos = new List<WeltenexTenantDto>();

            foreach (var tenant in tenants)
            {
                var dto = ObjectMapper.Map<Tenant, WeltenexTenantDto>(tenant);

                dto.TenancyName = tenant.GetTenancyName();
                newDtos.Add(dto);

            }

            return new PagedResultDto<WeltenexTenantDto>(
                totalCount,
                newDtos
            );
        }


        [RemoteService(false)]
        public override Task<PagedResultDto<TenantDto>> GetListAsync(GetTenantsInput input)
        {
            return base.GetListAsync(input);
        }

        /// <summary>
        /// CreateAsync
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [RemoteService(false)]
        public override async Task<TenantDto> CreateAsync(TenantCreateDto input)
        {
            var tenant = await TenantManager.CreateAsync(input.Name);
            input.MapExtraPropertiesTo(tenant);
            // SetDefaultConnection needs tenant.Id, so it runs only after the manager has created
            // the entity.
            SetDefaultConnection(tenant);

            // Only the extended create DTO can carry a tenancy name. A plain TenantCreateDto, or a
            // blank name, leaves it unset.
            if (input is WeltenexTenantCreateDto createDto && !string.IsNullOrWhiteSpace(createDto.TenancyName))
            {
                tenant.SetTenancyName(createDto.TenancyName);
            }

            await TenantRepository.InsertAsync(tenant);

            // Saving here persists the tenant and its connection strings before code running under
            // the new tenant context, such as the migrators, looks them up.
            await CurrentUnitOfWork.SaveChangesAsync();


            // Change switches the current tenant for this block and restores the previous tenant
            // when the scope is disposed, so migration and seeding target the new tenant.
            using (CurrentTenant.Change(tenant.Id, tenant.Name))
            {
                #region 同步更新 数据库

                foreach (var migrator in _dbSchemaMigrators)
                {
                    await migrator.MigrateAsync();
                }
                // Seeding starts only after every migrator has finished, with the admin email and
                // password passed as context properties.
                await DataSeeder.SeedAsync(
                  new DataSeedContext(tenant.Id)
                      .WithProperty("AdminEmail", input.AdminEmailAddress)
                      .WithProperty("AdminPassword", input.AdminPassword)


                  );
                #endregion
            }


            // If migration or seeding throws, this line is never reached and no TenantCreatedEto
            // is published.
            await DistributedEventBus.PublishAsync(
                new TenantCreatedEto
                {
                    Id = tenant.Id,
                    Name = tenant.Name,
                    Properties =
                    {
                        {"AdminEmail", input.AdminEmailAddress},
                        {"AdminPassword", input.AdminPassword}
                    }
                }
            );


            // Returns the plain TenantDto, which carries no TenancyName.
            return ObjectMapper.Map<Tenant, TenantDto>(tenant);
        }

        /// <summary>
        /// 设置租户数据库连接
        /// </summary>
        /// <param name="tenant"></param>
        protected virtual void SetDefaultConnection(Tenant tenant)
        {
            // When the MultiTenancy entry is set, the tenant's Default connection is built from it
            // plus the tenant Id. Otherwise the tenant gets no Default connection string of its
            // own.
            var multiTenancyConnectionString = _configuration.GetConnectionString("MultiTenancy");

            //赋值租户单独的数据库连接 
            if (!string.IsNullOrWhiteSpace(multiTenancyConnectionString)) //如果使用 MultiTenancy 数据库连接 设置租户数据库连接 用租户customer数据库
                tenant.SetConnectionString("Default",
                    MultiTenancyHelp.DbConnectionBuild(multiTenancyConnectionString, tenant.Id));

            //如果配置了 Data 数据库连接 设置租户的 Data 数据库连接
            var dataBaseConnectionString = _configuration.GetConnectionString("Data");
            // The Data entry is copied unchanged, so every tenant created while it is configured
            // stores the same Data value. If neither entry is configured, no connection string is
            // set at all.
            if (!string.IsNullOrWhiteSpace(dataBaseConnectionString))
                tenant.SetConnectionString("Data", dataBaseConnectionString);
        }

        [RemoteService(false)]
        public override Task<TenantDto> GetAsync(Guid id)
        {
            return base.GetAsync(id);
        }

        [RemoteService(false)]
        public override async Task<TenantDto> UpdateAsync(Guid id, TenantUpdateDto input)
        {
            var tenant = await TenantRepository.GetAsync(id);
            await TenantManager.ChangeNameAsync(tenant, input.Name);
            // A null stamp is skipped, so the tenant keeps its loaded stamp instead of the
            // client's.
            tenant.SetConcurrencyStampIfNotNull(input.ConcurrencyStamp);

            input.MapExtraPropertiesTo(tenant);

            // A blank or missing tenancy name leaves the stored one unchanged, so this method
            // cannot clear it.
            if (input is WeltenexTenantUpdateDto updateDto && !string.IsNullOrWhiteSpace(updateDto.TenancyName))
            {
                tenant.SetTenancyName(updateDto.TenancyName);
            }
            await TenantRepository.UpdateAsync(tenant);

            return ObjectMapper.Map<Tenant, TenantDto>(tenant);
        }

        [RemoteService(false)]
        public override Task DeleteAsync(Guid id)
        {
            return base.DeleteAsync(id);
        }

        [RemoteService(false)]
        public override Task<string> GetDefaultConnectionStringAsync(Guid id)
        {
            return base.GetDefaultConnectionStringAsync(id);
        }

        [RemoteService(false)]
        public override Task DeleteDefaultConnectionStringAsync(Guid id)
        {
            return base.DeleteDefaultConnectionStringAsync(id);
        }

        [RemoteService(false)]
        public override Task UpdateDefaultConnectionStringAsync(Guid id, string defaultConnectionString)
        {
            return base.UpdateDefaultConnectionStringAsync(id, defaultConnectionString);
        }


    }
}
