/*
 * Boots the ABP application from SaasHostModule, then uses the tenant app service to create a
 * tenant named "demo" and prints the tenants of the first page of the list. During initialization,
 * Hangfire is pointed at in-memory storage with an activator that resolves jobs from the root
 * service provider, and a background job server starts. Every registered schema migrator then runs
 * before any tenant has been changed. Main must call InitializeAsync before resolving services,
 * and must call ShutdownAsync at the end so that OnApplicationShutdown disposes the server.
 */
using System;
using System.Threading.Tasks;
using Hangfire;
using Microsoft.Extensions.DependencyInjection;
using Weltenex.Saas.Data;
using Weltenex.Saas.TenantManagement;
using Volo.Abp;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Modularity;
using Volo.Abp.TenantManagement;

namespace Weltenex.Saas.Host
{
    /// <summary>
    /// The start: the application module, with the host database migrated and a Hangfire server on in-memory storage.
    /// </summary>
    [DependsOn(typeof(SaasApplicationModule))]
    public class SaasHostModule : AbpModule
    {
        /// <summary>
        /// Set only during OnApplicationInitializationAsync; OnApplicationShutdown relies on
        /// initialization having reached that point.
        /// </summary>
        private BackgroundJobServer _backgroundJobServer;

        public override async Task OnApplicationInitializationAsync(ApplicationInitializationContext context)
        {
            // The global storage and activator are set before the server below is created. Each
            // job Hangfire runs is then resolved through ServiceProviderJobActivator from the root
            // provider.
            GlobalConfiguration.Configuration.UseInMemoryStorage().UseActivator(new ServiceProviderJobActivator(context.ServiceProvider.GetRequiredService<IRootServiceProvider>()));
            _backgroundJobServer = new BackgroundJobServer();
            // The migrators run one at a time, each awaited in turn. No tenant has been changed
            // yet, so each one resolves the host's Default connection string.
            foreach (var migrator in context.ServiceProvider.GetServices<ISaasDbSchemaMigrator>())
            {
                await migrator.MigrateAsync();
            }
        }

        public override void OnApplicationShutdown(ApplicationShutdownContext context)
        {
            // Disposing the server stops its Hangfire workers.
            _backgroundJobServer.Dispose();
        }
    }

    /// <summary>
    /// Takes Hangfire's jobs from the application's services.
    /// </summary>
    public class ServiceProviderJobActivator : JobActivator
    {
        private readonly IServiceProvider _serviceProvider;

        public ServiceProviderJobActivator(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public override object ActivateJob(Type jobType)
        {
            // Returns the registered service for jobType. If the type is not registered, it builds
            // one with constructor arguments taken from the provider. For example,
            // HangfireTenantJobExecutor<T> gets its ICurrentTenant and job this way.
            return ActivatorUtilities.GetServiceOrCreateInstance(_serviceProvider, jobType);
        }
    }

    public static class Program
    {
        public static async Task Main(string[] args)
        {
            // Configuration is read relative to the executable's folder, with the command line on
            // top. The using disposes the application when Main ends.
            using var application = await AbpApplicationFactory.CreateAsync<SaasHostModule>(options =>
            {
                options.Configuration.BasePath = AppContext.BaseDirectory;
                options.Configuration.CommandLineArgs = args;
            });
            await application.InitializeAsync();

            var tenantAppService = application.ServiceProvider.GetRequiredService<IWeltenexTenantAppService>();
            // Creates a tenant named "demo" on every run of the program.
            await tenantAppService.CreateAsync(new WeltenexTenantCreateDto { Name = "demo", TenancyName = "Demo Trading Co.", AdminEmailAddress = "admin@demo.example" });
            // A default GetTenantsInput asks for the first page with default paging, so TotalCount
            // can exceed the number of lines printed.
            var page = await tenantAppService.GetPageAsync(new GetTenantsInput());
            Console.WriteLine($"{page.TotalCount} tenant(s):");
            foreach (var tenant in page.Items)
            {
                Console.WriteLine($"{tenant.Name}\t{tenant.TenancyName}\t{tenant.Id}");
            }

            // Runs the module shutdown hooks, which dispose the Hangfire server.
            await application.ShutdownAsync();
        }
    }
}
