using System;
using System.Threading.Tasks;

namespace Weltenex.Saas.TenantOssFiles
{
    /// <summary>
    /// The current tenant's TenantOssFiles rows.
    /// </summary>
    public interface ITenantOssFileDapperRepository
    {
        Task<TenantOssFile> GetAsync(Guid id);

        Task<bool> HasFullPathAsync(string fullPath, bool isDir);

        /// <summary>
        /// Null where there is none.
        /// </summary>
        Task<TenantOssFile> GetOfFullPathAsync(string fullPath);

        Task InsertAsync(TenantOssFile entity);

        Task DeleteAsync(Guid id);
    }
}
