/*
 * Reads and writes the display name under the "TenancyName" key of a tenant's extra properties.
 */
using System.Collections.Generic;
using Volo.Abp.TenantManagement;

namespace Weltenex.Saas.TenantManagement
{
    /// <summary>
    /// The tenant's display name, kept in its extra properties.
    /// </summary>
    public static class TenantTenancyNameExtensions
    {
        private const string TenancyNamePropertyName = "TenancyName";

        public static string GetTenancyName(this Tenant tenant)
        {
            // A missing key or a value that is not a string gives null.
            return tenant.ExtraProperties.GetValueOrDefault(TenancyNamePropertyName) as string;
        }

        public static void SetTenancyName(this Tenant tenant, string tenancyName)
        {
            // Overwrites any earlier value; a null name is stored as null.
            tenant.ExtraProperties[TenancyNamePropertyName] = tenancyName;
        }
    }
}
