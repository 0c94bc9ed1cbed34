/*
 * Runs one batch of CREATE TABLE IF NOT EXISTS statements on the connection opened for the current
 * tenant. Running it again changes nothing, and tables that already exist are never altered.
 */
using System.Threading.Tasks;
using Dapper;
using Volo.Abp.DependencyInjection;

namespace Weltenex.Saas.Data
{
    /// <summary>
    /// Creates the project's own tables in the current tenant's Default database when they are missing.
    /// </summary>
    public class SqliteSaasDbSchemaMigrator : ISaasDbSchemaMigrator, ITransientDependency
    {
        private readonly SaasDbConnectionProvider _connectionProvider;

        public SqliteSaasDbSchemaMigrator(SaasDbConnectionProvider connectionProvider)
        {
            _connectionProvider = connectionProvider;
        }

        public async Task MigrateAsync()
        {
            using var connection = await _connectionProvider.OpenAsync();
            // Guid columns are TEXT to match the Dapper handler, and IsDir holds 0 or 1. Both
            // tables are created in whichever database this runs against, whether host or tenant.
            await connection.ExecuteAsync(@"
CREATE TABLE IF NOT EXISTS TenantOssFiles (
    Id TEXT NOT NULL PRIMARY KEY, Name TEXT NOT NULL, Path TEXT NOT NULL, FullPath TEXT NOT NULL, IsDir INTEGER NOT NULL,
    Size INTEGER NOT NULL, Partition TEXT, OssKey TEXT, OssBucketType INTEGER NOT NULL);
CREATE TABLE IF NOT EXISTS PlatformUserTenants (
    Id TEXT NOT NULL PRIMARY KEY, PlatformUserId TEXT NOT NULL, TenantId TEXT NOT NULL, UserId TEXT NOT NULL);");
        }
    }
}
