using System;

namespace Weltenex.Saas.DbConnect
{
    public static class MultiTenancyHelp
    {
        /// <summary>
        /// Fills the tenant id into the MultiTenancy connection-string template, e.g. "Data Source=saas_{0}.db".
        /// </summary>
        public static string DbConnectionBuild(string template, Guid tenantId)
        {
            return string.Format(template, tenantId);
        }
    }
}
