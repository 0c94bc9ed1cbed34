/*
 * Replaces ABP's tenant application service with one that gives each new tenant its own connection
 * strings and prepares its database at creation. There are two creation paths.
 * CreateAsync(MireRoTenantCreateDto) takes an optional explicit connection string and hands the
 * database work to IMireRoDbMigratorManagement. The TenantCreateDto override builds the Default
 * connection from configuration, then runs every registered ISaasDbSchemaMigrator and the data
 * seeder inside the new tenant's scope. Both paths first save the tenant, then do the database
 * work, then publish TenantCreatedEto; the remaining members forward to the base service or to
 * each other.
 */
using Weltenex.Saas.Data;
using Weltenex.Saas.DbConnect;
using Weltenex.Saas.TenantManagement;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.MultiTenancy;
using Volo.Abp.TenantManagement;

namespace Weltenex.Saas
{
    /// <summary>
    /// With these attributes the container resolves this class wherever ITenantAppService is
    /// requested, and ABP builds no remote endpoints for the class.
    /// </summary>
    [Dependency(ReplaceServices = true)]
    [ExposeServices(typeof(ITenantAppService))]
    [RemoteService(false)]
    public class MireRoTenantAppService : TenantAppService, IMireRoTenantAppService
    {
        /// <summary>
        /// Both properties resolve from the lazy service provider on first use, so configuration
        /// and migrators are not constructor dependencies.
        /// </summary>
        protected IConfiguration _configuration => LazyServiceProvider.LazyGetRequiredService<IConfiguration>();
        private IEnumerable<ISaasDbSchemaMigrator> _dbSchemaMigrators => LazyServiceProvider.LazyGetRequiredService<IEnumerable<ISaasDbSchemaMigrator>>();
        private readonly IMireRoDbMigratorManagement mireRoDbMigrator;

        public MireRoTenantAppService(
            ITenantRepository tenantRepository,
            ITenantManager tenantManager,
            IDataSeeder dataSeeder,
            IDistributedEventBus distributedEventBus,
            IMireRoDbMigratorManagement mireRoDbMigrator) : base(tenantRepository, tenantManager, dataSeeder, distributedEventBus)
        {
            this.mireRoDbMigrator = mireRoDbMigrator;
        }
        /// <summary>
        /// 重写方法、增加连接字符串分库分表功能
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<TenantDto> CreateAsync(MireRoTenantCreateDto input)
        {
            var tenant = await TenantManager.CreateAsync(input.Name);
            input.MapExtraPropertiesTo(tenant);
            // A blank connection string leaves the tenant without a Default entry; this path never
            // consults the MultiTenancy configuration that SetDefaultConnection uses.
            if (!string.IsNullOrWhiteSpace(input.DbConnectionString))
                tenant.SetDefaultConnectionString(input.DbConnectionString);
            var dataConnection = _configuration.GetConnectionString("Data");
            // As in SetDefaultConnection, a blank "Data" connection is not set.
            if (!string.IsNullOrWhiteSpace(dataConnection))
                tenant.SetConnectionString("Data", dataConnection);



            // The tenant and its connection strings are saved and committed to the unit of work
            // before the migrator receives only the tenant id.
            await TenantRepository.InsertAsync(tenant);
            await CurrentUnitOfWork.SaveChangesAsync();

            // Unlike the TenantCreateDto overload, this method itself calls no DataSeeder; the
            // admin email and password are passed on only in the published event.
            await mireRoDbMigrator.DbMigrator(tenant.Id);

            await DistributedEventBus.PublishAsync(new TenantCreatedEto
            {
                Id = tenant.Id,
                Name = tenant.Name,
                Properties =
                {
                    {"AdminEmail", input.AdminEmailAddress},
                    {"AdminPassword", input.AdminPassword}
                }
            });

            return ObjectMapper.Map<Tenant, TenantDto>(tenant);
        }
        /// <summary>
        /// 重写方法，忽略 ITenantAppService 的错误
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public virtual async Task<TenantDto> GetAsync(EntityDto<Guid> input)
        {
            // Unwraps the id and goes to the GetAsync(Guid) override, which forwards to the base
            // lookup.
            return await GetAsync(input.Id);
        }

        /// <summary>
        /// 重写方法，以使用MgfTenantUpdateDto替代TenantUpdateDto（注意：返回不支持重写）
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public virtual async Task<TenantDto> UpdateAsync(WeltenexTenantUpdateDto input)
        {
            // Forwards to UpdateAsync(Guid, TenantUpdateDto), so WeltenexTenantUpdateDto must be
            // compatible with TenantUpdateDto; the result is the base TenantDto.
            return await UpdateAsync(input.Id, input);
        }

        /// <summary>
        /// 重写方法为了以获取总数（abp源码中called get count task 缩写）
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public virtual async Task<PagedResultDto<TenantDto>> GetPageAsync(GetTenantsInput input)
        {
            // Goes through the GetListAsync override below, so the result is the base paged query
            // with its total count.
            return await GetListAsync(input);
        }

        /// <summary>
        /// 重写方法为了忽略 ITenantAppService 的错误
        /// </summary>
        [RemoteService(false)]
        public override Task<PagedResultDto<TenantDto>> GetListAsync(GetTenantsInput input)
        {
            return base.GetListAsync(input);
        }

        /// <summary>
        /// 重写方法为了解决租户资源隔离的问题
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [RemoteService(false)]
        public override async Task<TenantDto> CreateAsync(TenantCreateDto input)
        {
            var tenant = await TenantManager.CreateAsync(input.Name).ConfigureAwait(false);

            input.MapExtraPropertiesTo(tenant);
            // Must run before InsertAsync so the connection strings are stored with the tenant
            // row.
            SetDefaultConnection(tenant);//mgfsaas-自动-分库分表
            await TenantRepository.InsertAsync(tenant).ConfigureAwait(false);

            await CurrentUnitOfWork.SaveChangesAsync().ConfigureAwait(false);

            // Switches the current tenant to the new one for this block, so the migrators and the
            // seeder work in its context; leaving the using restores the previous tenant.
            using (CurrentTenant.Change(tenant.Id, tenant.Name))
            {
                // Each registered migrator runs in turn; an exception stops the loop and skips
                // both seeding and the event.
                foreach (var migrator in _dbSchemaMigrators)
                {
                    await migrator.MigrateAsync();
                }

                // Seeds data for the new tenant id, passing the admin email and password as
                // context properties.
                await DataSeeder.SeedAsync(new DataSeedContext(tenant.Id)
                    .WithProperty("AdminEmail", input.AdminEmailAddress)
                    .WithProperty("AdminPassword", input.AdminPassword)
                ).ConfigureAwait(false);
            }

            // Published only after migration and seeding finish, carrying the same admin
            // credentials as properties.
            await DistributedEventBus.PublishAsync(new TenantCreatedEto
            {
                Id = tenant.Id,
                Name = tenant.Name,
                Properties =
                {
                    {"AdminEmail", input.AdminEmailAddress},
                    {"AdminPassword", input.AdminPassword}
                }
            }).ConfigureAwait(false);

            return ObjectMapper.Map<Tenant, TenantDto>(tenant);
        }

        /// <summary>
        /// 创建前配置租户资源隔离
        /// </summary>
        /// <param name="tenant"></param>
        /// <returns></returns>
        protected virtual void SetDefaultConnection(Tenant tenant)
        {
            // The MultiTenancy connection string and the tenant id go to
            // MultiTenancyHelp.DbConnectionBuild, whose result becomes the tenant's Default
            // connection; when the configured value is blank, no Default entry is set.
            var connectionString = _configuration.GetConnectionString("MultiTenancy");
            if (!string.IsNullOrWhiteSpace(connectionString))
                tenant.SetConnectionString("Default", MultiTenancyHelp.DbConnectionBuild(connectionString, tenant.Id));
            // The shared Data connection string is copied as-is to every tenant created this way.
            var dataConnection = _configuration.GetConnectionString("Data");
            if (!string.IsNullOrWhiteSpace(dataConnection))
                tenant.SetConnectionString("Data", dataConnection);
        }

        /// <summary>
        /// 禁止abp权限设置接口 以采用框架自身租户权限系统TenantManagement GetAsync
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [RemoteService(false)]
        public override Task<TenantDto> GetAsync(Guid id)
        {
            return base.GetAsync(id);
        }

        /// <summary>
        /// 禁止abp权限设置接口 以采用框架自身租户权限系统TenantManagement UpdateAsync
        /// </summary>
        /// <param name="id"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [RemoteService(false)]
        public override Task<TenantDto> UpdateAsync(Guid id, TenantUpdateDto input)
        {
            return base.UpdateAsync(id, input);
        }

        /// <summary>
        /// 禁止abp权限设置接口 以采用框架自身租户权限系统TenantManagement DeleteAsync
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [RemoteService(false)]
        public override Task DeleteAsync(Guid id)
        {
            return base.DeleteAsync(id);
        }

        /// <summary>
        /// 禁止abp权限设置接口 以采用框架自身租户权限系统TenantManagement
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [RemoteService(false)]
        public override Task<string> GetDefaultConnectionStringAsync(Guid id)
        {
            // Returns the tenant's stored Default connection, which on the TenantCreateDto path is
            // the value built in SetDefaultConnection unless it has been updated since.
            return base.GetDefaultConnectionStringAsync(id);
        }

        /// <summary>
        /// 禁止abp权限设置接口 以采用框架自身租户权限系统TenantManagement
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [RemoteService(false)]
        public override Task DeleteDefaultConnectionStringAsync(Guid id)
        {
            return base.DeleteDefaultConnectionStringAsync(id);
        }

        /// <summary>
        /// 禁止abp设置租户接口 以采用框架自身租户权限系统TenantManagement
        /// </summary>
        /// <param name="id"></param>
        /// <param name="defaultConnectionString"></param>
        /// <returns></returns>
        [RemoteService(false)]
        public override Task UpdateDefaultConnectionStringAsync(Guid id, string defaultConnectionString)
        {
            // Forwards unchanged to the base, which replaces the tenant's Default connection; the
            // tenant's database is not migrated here.
            return base.UpdateDefaultConnectionStringAsync(id, defaultConnectionString);
        }

    }
}
