using System;

namespace Weltenex.Saas.PlatformUserTenants
{
    /// <summary>
    /// A host-level user's account in a tenant (table PlatformUserTenants of the host database).
    /// </summary>
    public class PlatformUserTenant
    {
        public Guid Id { get; set; }

        public Guid PlatformUserId { get; set; }

        public Guid TenantId { get; set; }

        /// <summary>
        /// The user's account in the tenant.
        /// </summary>
        public Guid UserId { get; set; }
    }

    public class PlatformUserTenantDto
    {
        public Guid TenantId { get; set; }

        public Guid UserId { get; set; }

        public string TenantName { get; set; }

        public string TenancyName { get; set; }

        public string UserName { get; set; }
    }
}
