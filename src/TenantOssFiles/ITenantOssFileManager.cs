using System;
using System.Threading.Tasks;

namespace Weltenex.Saas.TenantOssFiles
{
    public interface ITenantOssFileManager
    {
        /// <summary>
        /// Stores a file row under the tenant and sets the Do's Id and its upload policy token.
        /// </summary>
        Task CreateAsync(TenantOssFileDo entityDo);

        /// <summary>
        /// Stores a folder row and sets the Do's Id.
        /// </summary>
        Task CreateDicAsync(TenantOssFileDo entityDo);

        Task DeleteAsync(Guid id);

        /// <summary>
        /// A signed GET URL for the object, valid until expireDate.
        /// </summary>
        Task<string> BuildDownUrlAsync(string ossKey, DateTime expireDate, int ossBucketType);
    }
}
