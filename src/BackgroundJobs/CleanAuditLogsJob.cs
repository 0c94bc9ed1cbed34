/*
 * Deletes the audit logs of whatever tenant is current when ExecuteAsync runs, one repository
 * delete per log. When the job runs through HangfireTenantJobExecutor, that tenant comes from the
 * args.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.AuditLogging;
using Volo.Abp.BackgroundJobs;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;

namespace Weltenex.Saas.BackgroundJobs
{
    /// <summary>
    /// Deletes the current tenant's audit logs older than RetentionDay days.
    /// </summary>
    [ExposeServices(typeof(IAsyncBackgroundJob<CleanAuditLogsArgs>))]
    public class CleanAuditLogsJob : IAsyncBackgroundJob<CleanAuditLogsArgs>, ITransientDependency
    {
        private readonly IRepository<AuditLog, Guid> _auditLogRepository;

        public CleanAuditLogsJob(IRepository<AuditLog, Guid> auditLogRepository)
        {
            _auditLogRepository = auditLogRepository;
        }

        public async Task ExecuteAsync(CleanAuditLogsArgs args)
        {
            // The cutoff uses local time. For example, RetentionDay 30 at noon removes logs from
            // before noon 30 days earlier. A value of 0 removes everything older than now.
            var before = DateTime.Now.AddDays(-args.RetentionDay);
            // ToList loads every matching log before any delete, so no deletion runs while the
            // query is still being read.
            foreach (var auditLog in (await _auditLogRepository.GetQueryableAsync()).Where(l => l.ExecutionTime < before).ToList())
            {
                await _auditLogRepository.DeleteAsync(auditLog.Id);
            }
        }
    }
}
