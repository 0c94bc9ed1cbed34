/*
 * Builds one ABP application from the host module for the whole run, lazily on first use, and
 * gives test classes static helpers over it. Connection strings are passed as command-line
 * arguments pointing into a new temp folder. They name a host database, a shared data database and
 * a per-tenant file pattern whose {0} becomes the tenant id. Tenant switching and sign-in return
 * disposables that restore the previous state, so tests nest them with using. Because all state is
 * static and shared, parallel test runs are turned off for the assembly, and tests must tolerate
 * rows and events left by others.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Weltenex.Saas.Host;
using Weltenex.Saas.TenantManagement;
using Volo.Abp;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.MultiTenancy;
using Volo.Abp.TenantManagement;
using Volo.Abp.Users;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Weltenex.Saas.Tests
{
    /// <summary>
    /// One application for all tests, joined as the host joins it, on SQLite files in a new folder.
    /// </summary>
    public abstract class SaasTestBase
    {
        protected static readonly string DbFolder = Directory.CreateTempSubdirectory("saas-tests-").FullName;

        /// <summary>
        /// The recorder appends every TenantCreatedEto it handles here; the list is never cleared,
        /// so tests look events up by tenant id.
        /// </summary>
        protected static readonly List<TenantCreatedEto> CreatedEvents = new();

        /// <summary>
        /// Task.Run with GetAwaiter().GetResult() lets async creation and initialization run inside
        /// the synchronous Lazy factory. Lazy's default thread-safe mode builds the application at
        /// most once.
        /// </summary>
        private static readonly Lazy<IAbpApplicationWithInternalServiceProvider> Application = new(() => Task.Run(async () =>
        {
            var application = await AbpApplicationFactory.CreateAsync<SaasHostModule>(options =>
            {
                options.Configuration.BasePath = AppContext.BaseDirectory;
                // The doubled braces leave a literal {0} in the MultiTenancy value.
                options.Configuration.CommandLineArgs = new[]
                {
                    $"--ConnectionStrings:Default=Data Source={DbFolder}/host.db",
                    $"--ConnectionStrings:Data=Data Source={DbFolder}/data.db",
                    $"--ConnectionStrings:MultiTenancy=Data Source={DbFolder}/saas_{{0}}.db"
                };
                // Registered as a singleton, so one recorder instance handles the tenant-created
                // events of the run.
                options.Services.AddSingleton<IDistributedEventHandler<TenantCreatedEto>, CreatedEventRecorder>();
            });
            await application.InitializeAsync();
            return application;
        }).GetAwaiter().GetResult());

        protected static T Get<T>() => Application.Value.ServiceProvider.GetRequiredService<T>();

        /// <summary>
        /// Passing null switches to the host side.
        /// </summary>
        protected static IDisposable InTenant(Guid? tenantId) => Get<ICurrentTenant>().Change(tenantId);

        protected static IDisposable SignIn(Guid userId) => Get<CurrentUser>().Change(userId);

        /// <summary>
        /// The prefix "t" plus a 32-digit hex Guid gives unique tenant names, so tests sharing one
        /// database do not clash.
        /// </summary>
        protected static string NewName() => "t" + Guid.NewGuid().ToString("N");

        protected static Task<TenantDto> NewTenantAsync() =>
            Get<IWeltenexTenantAppService>().CreateAsync(new WeltenexTenantCreateDto { Name = NewName(), TenancyName = "Tenancy", AdminEmailAddress = "admin@tenant.example" });

        /// <summary>
        /// Lists table names of any SQLite database; tenant tests use it to see that migrations
        /// ran.
        /// </summary>
        protected static List<string> Tables(string connectionString)
        {
            using var connection = new SqliteConnection(connectionString);
            return connection.Query<string>("SELECT name FROM sqlite_master WHERE type = 'table'").ToList();
        }

        private class CreatedEventRecorder : IDistributedEventHandler<TenantCreatedEto>
        {
            public Task HandleEventAsync(TenantCreatedEto eventData)
            {
                CreatedEvents.Add(eventData);
                return Task.CompletedTask;
            }
        }
    }
}
