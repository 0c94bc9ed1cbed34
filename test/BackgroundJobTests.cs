/*
 * Schedules a per-tenant recurring audit-log clean job in Hangfire and checks that it is stored
 * with the given cron. It then triggers the job and checks that only the scheduling tenant's logs
 * older than the kept days are deleted. Finally it removes the job and checks that it is gone from
 * storage.
 */
using System;
using System.Threading.Tasks;
using Hangfire;
using Hangfire.Storage;
using Weltenex.Saas.BackgroundJobs;
using Volo.Abp.AuditLogging;
using Volo.Abp.Domain.Repositories;
using Xunit;

namespace Weltenex.Saas.Tests
{
    public class BackgroundJobTests : SaasTestBase
    {
        [Fact]
        public async Task The_clean_job_is_scheduled_for_the_tenant_cleans_only_its_old_logs_and_is_removed()
        {
            var logs = Get<IRepository<AuditLog, Guid>>();
            // The 40-day-old log in another tenant must survive the clean, which shows the job
            // works only inside the tenant that scheduled it.
            var otherId = (await NewTenantAsync()).Id;
            AuditLog otherOld;
            using (InTenant(otherId))
            {
                otherOld = await logs.InsertAsync(new AuditLog { ExecutionTime = DateTime.Now.AddDays(-40) });
            }
            var tenantId = (await NewTenantAsync()).Id;
            using var tenant = InTenant(tenantId);
            var old = await logs.InsertAsync(new AuditLog { ExecutionTime = DateTime.Now.AddDays(-40) });
            var recent = await logs.InsertAsync(new AuditLog { ExecutionTime = DateTime.Now.AddDays(-1) });
            var service = Get<BackgroundJobTestAppService>();
            var key = "clean-" + tenantId;

            // With 30 days kept, the 40-day log is due for deletion and the 1-day log is not.
            await service.CleanAuditLogsTestAsync(key, 30, "0 3 * * *");
            using var connection = JobStorage.Current.GetConnection();
            Assert.Equal("0 3 * * *", Assert.Single(connection.GetRecurringJobs(), j => j.Id == key).Cron);

            RecurringJob.TriggerJob(key);
            // TriggerJob only enqueues the job, so the test polls up to 100 times at 100 ms (about
            // 10 seconds) until the old log is gone.
            for (var i = 0; i < 100 && await logs.FindAsync(old.Id) != null; i++)
            {
                await Task.Delay(100);
            }
            Assert.Null(await logs.FindAsync(old.Id));
            Assert.NotNull(await logs.FindAsync(recent.Id));
            using (InTenant(otherId))
            {
                Assert.NotNull(await logs.FindAsync(otherOld.Id));
            }

            // The connection opened above is reused to confirm that removal deletes the recurring
            // job by its key.
            await service.RemoveAsync(key);
            Assert.DoesNotContain(connection.GetRecurringJobs(), j => j.Id == key);
        }
    }
}
