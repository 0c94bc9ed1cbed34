/*
 * Runs each TenantOssFiles query on its own SQLite connection. UseAsync opens the connection
 * through SaasDbConnectionProvider, which resolves the current tenant's Default database, awaits
 * the Dapper call and then disposes the connection. Columns map by name onto TenantOssFile, and
 * Guid values pass as TEXT through the provider's handler.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Dapper;
using Weltenex.Saas.Data;
using Volo.Abp.DependencyInjection;

namespace Weltenex.Saas.TenantOssFiles
{
    /// <summary>
    /// TenantOssFiles in the current tenant's Default database.
    /// </summary>
    public class TenantOssFileDapperRepository : ITenantOssFileDapperRepository, ITransientDependency
    {
        private readonly SaasDbConnectionProvider _connectionProvider;

        public TenantOssFileDapperRepository(SaasDbConnectionProvider connectionProvider)
        {
            _connectionProvider = connectionProvider;
        }

        public Task<TenantOssFile> GetAsync(Guid id)
        {
            // An unknown id gives null.
            return UseAsync(connection => connection.QueryFirstOrDefaultAsync<TenantOssFile>("SELECT * FROM TenantOssFiles WHERE Id = @id", new { id }));
        }

        public Task<bool> HasFullPathAsync(string fullPath, bool isDir)
        {
            // EXISTS yields 0 or 1, which is read as bool. The bool parameter is bound as an
            // integer, matching the 0/1 values in IsDir.
            return UseAsync(connection => connection.ExecuteScalarAsync<bool>("SELECT EXISTS (SELECT 1 FROM TenantOssFiles WHERE FullPath = @fullPath AND IsDir = @isDir)", new { fullPath, isDir }));
        }

        public Task<TenantOssFile> GetOfFullPathAsync(string fullPath)
        {
            // Matches files and folders alike. If several rows share a full path, whichever row
            // SQLite returns first is used.
            return UseAsync(connection => connection.QueryFirstOrDefaultAsync<TenantOssFile>("SELECT * FROM TenantOssFiles WHERE FullPath = @fullPath", new { fullPath }));
        }

        public Task InsertAsync(TenantOssFile entity)
        {
            // Parameters are taken from the entity's properties by name. Inserting a duplicate Id
            // breaks the primary key, and the insert fails.
            return UseAsync(connection => connection.ExecuteAsync(
                "INSERT INTO TenantOssFiles (Id, Name, Path, FullPath, IsDir, Size, Partition, OssKey, OssBucketType) VALUES (@Id, @Name, @Path, @FullPath, @IsDir, @Size, @Partition, @OssKey, @OssBucketType)",
                entity));
        }

        public Task DeleteAsync(Guid id)
        {
            // An unknown id deletes nothing and raises no error.
            return UseAsync(connection => connection.ExecuteAsync("DELETE FROM TenantOssFiles WHERE Id = @id", new { id }));
        }

        /// <summary>
        /// The call is awaited inside the using, so the connection stays open until the query
        /// finishes. Returning the task without awaiting it would dispose the connection too early.
        /// </summary>
        private async Task<T> UseAsync<T>(Func<IDbConnection, Task<T>> action)
        {
            using var connection = await _connectionProvider.OpenAsync();
            return await action(connection);
        }
    }
}
