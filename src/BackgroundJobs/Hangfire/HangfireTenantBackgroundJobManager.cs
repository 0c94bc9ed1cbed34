/*
 * Registers recurring Hangfire jobs that target HangfireTenantJobExecutor<TArgs>. When the
 * schedule fires, the activator builds the executor with the job registered for TArgs. The
 * executor switches to args.TenantId and runs that job. Removing the job is just a delete by key.
 */
using System.Threading.Tasks;
using Hangfire;
using Volo.Abp.BackgroundJobs;
using Volo.Abp.DependencyInjection;
using Volo.Abp.MultiTenancy;

namespace Weltenex.Saas.BackgroundJobs.Hangfire
{
    /// <summary>
    /// Recurring jobs on Hangfire's current storage.
    /// </summary>
    public class HangfireTenantBackgroundJobManager : IHangfireTenantBackgroundJobManager, ITransientDependency
    {
        public Task AddOrUpdateRecurringEnqueueAsync<TArgs>(TArgs args, string key, string cron, BackgroundJobPriority priority) where TArgs : IMultiTenant
        {
            // Hangfire serializes the captured args when the job is registered, so later changes
            // to the args object do not reach the job. Reusing a key replaces its earlier
            // schedule.
            RecurringJob.AddOrUpdate<HangfireTenantJobExecutor<TArgs>>(key, executor => executor.ExecuteAsync(args), cron);
            return Task.CompletedTask;
        }

        public Task RemoveRecurringEnqueueAsync(string key)
        {
            // A key that does not exist is ignored without error.
            RecurringJob.RemoveIfExists(key);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// What Hangfire runs: the job for TArgs, inside the args' tenant.
    /// </summary>
    public class HangfireTenantJobExecutor<TArgs> where TArgs : IMultiTenant
    {
        private readonly ICurrentTenant _currentTenant;
        private readonly IAsyncBackgroundJob<TArgs> _job;

        public HangfireTenantJobExecutor(ICurrentTenant currentTenant, IAsyncBackgroundJob<TArgs> job)
        {
            _currentTenant = currentTenant;
            _job = job;
        }

        public async Task ExecuteAsync(TArgs args)
        {
            // The tenant change is undone when the scope is disposed, even if the job throws. A
            // null TenantId runs the job as the host.
            using (_currentTenant.Change(args.TenantId))
            {
                await _job.ExecuteAsync(args);
            }
        }
    }
}
