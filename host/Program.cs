using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Weltenex.Saas.Data;
using Weltenex.Saas.TenantManagement;
using Volo.Abp;
using Volo.Abp.Modularity;
using Volo.Abp.TenantManagement;

namespace Weltenex.Saas.Host
{
    /// <summary>
    /// The start: the application module, with the host database migrated.
    /// </summary>
    [DependsOn(typeof(SaasApplicationModule))]
    public class SaasHostModule : AbpModule
    {
        public override async Task OnApplicationInitializationAsync(ApplicationInitializationContext context)
        {
            foreach (var migrator in context.ServiceProvider.GetServices<ISaasDbSchemaMigrator>())
            {
                await migrator.MigrateAsync();
            }
        }
    }

    public static class Program
    {
        public static async Task Main(string[] args)
        {
            using var application = await AbpApplicationFactory.CreateAsync<SaasHostModule>(options =>
            {
                options.Configuration.BasePath = AppContext.BaseDirectory;
                options.Configuration.CommandLineArgs = args;
            });
            await application.InitializeAsync();

            var tenantAppService = application.ServiceProvider.GetRequiredService<IWeltenexTenantAppService>();
            await tenantAppService.CreateAsync(new WeltenexTenantCreateDto { Name = "demo", TenancyName = "Demo Trading Co.", AdminEmailAddress = "admin@demo.example" });
            var page = await tenantAppService.GetPageAsync(new GetTenantsInput());
            Console.WriteLine($"{page.TotalCount} tenant(s):");
            foreach (var tenant in page.Items)
            {
                Console.WriteLine($"{tenant.Name}\t{tenant.TenancyName}\t{tenant.Id}");
            }

            await application.ShutdownAsync();
        }
    }
}
