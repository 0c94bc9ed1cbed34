using System;
using Volo.Abp.MultiTenancy;

namespace Weltenex.Saas.BackgroundJobs
{
    /// <summary>
    /// Cleans the tenant's audit logs older than RetentionDay days.
    /// </summary>
    public class CleanAuditLogsArgs : IMultiTenant
    {
        public Guid? TenantId { get; set; }

        public int RetentionDay { get; set; }
    }
}
