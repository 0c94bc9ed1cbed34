/*
 * Lets an authorized caller schedule and remove a recurring Hangfire job that cleans audit logs
 * for the current tenant. Each schedule is identified by a caller-chosen key, and the same key is
 * later passed to RemoveAsync.
 */
using Weltenex.Saas.BackgroundJobs.Hangfire;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp.BackgroundJobs;

namespace Weltenex.Saas.BackgroundJobs
{
    [Authorize]
    public class BackgroundJobTestAppService : SaasAppService
    {
        protected readonly IHangfireTenantBackgroundJobManager _hangfireTenantBackgroundJobManager;

        public BackgroundJobTestAppService(IHangfireTenantBackgroundJobManager hangfireTenantBackgroundJobManager)
        {
            _hangfireTenantBackgroundJobManager = hangfireTenantBackgroundJobManager;
        }

        /// <summary>
        /// 清除日志测试
        /// </summary>
        public virtual async Task CleanAuditLogsTestAsync(string key, int RetentionDay, string cron)
        {
            // The tenant id is taken from the caller's context at scheduling time. Reusing a key
            // with a different cron or retention updates that schedule instead of adding a second
            // one.
            await _hangfireTenantBackgroundJobManager.AddOrUpdateRecurringEnqueueAsync(
                new CleanAuditLogsArgs
                {
                    TenantId = CurrentTenant.Id,
                    RetentionDay = RetentionDay
                },
                key,
                cron,
                BackgroundJobPriority.Normal);
        }

        /// <summary>
        /// 移除后台作业
        /// </summary>
        public virtual async Task RemoveAsync(string key)
        {
            // The key must match the one given to CleanAuditLogsTestAsync.
            await _hangfireTenantBackgroundJobManager.RemoveRecurringEnqueueAsync(key);
        }
    }
}
