using System.Threading.Tasks;
using Volo.Abp.BackgroundJobs;
using Volo.Abp.MultiTenancy;

namespace Weltenex.Saas.BackgroundJobs.Hangfire
{
    public interface IHangfireTenantBackgroundJobManager
    {
        /// <summary>
        /// Adds or replaces the recurring job key; when it fires, the job for TArgs runs inside the args' tenant.
        /// </summary>
        Task AddOrUpdateRecurringEnqueueAsync<TArgs>(TArgs args, string key, string cron, BackgroundJobPriority priority) where TArgs : IMultiTenant;

        Task RemoveRecurringEnqueueAsync(string key);
    }
}
