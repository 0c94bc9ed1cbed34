using System;
using Volo.Abp.TenantManagement;

namespace Weltenex.Saas.TenantManagement
{
    public class WeltenexTenantDto : TenantDto
    {
        /// <summary>
        /// 租户显示名称
        /// </summary>
        public string TenancyName { get; set; }
    }

    public class WeltenexTenantCreateDto : TenantCreateDto
    {
        public string TenancyName { get; set; }
    }

    public class WeltenexTenantUpdateDto : TenantUpdateDto
    {
        public Guid Id { get; set; }

        public string TenancyName { get; set; }
    }

    public class MireRoTenantCreateDto : TenantCreateDto
    {
        /// <summary>
        /// The tenant's own Default connection string; blank uses the host's.
        /// </summary>
        public string DbConnectionString { get; set; }
    }
}
