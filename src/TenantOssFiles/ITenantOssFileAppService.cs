/*
 * Contract for a tenant's file store: a signed download URL for a file id, an upload policy for a
 * new file, creating a folder, and deleting several entries by id.
 */
using System;
using System.Threading.Tasks;
using Weltenex.Saas.Dtos;
using Volo.Abp.Application.Services;

namespace Weltenex.Saas.TenantOssFiles
{
    public interface ITenantOssFileAppService : IApplicationService
    {
        Task<SignatureUrlDto> GetSignatureUrlAsync(KeyDto<Guid> input);

        Task<UpLoadSignatureUrlDto> UpLoadFileAsync(UploadFileDto input);

        Task<TenantFileDto> CreateDirAsync(CreateDirDto input);

        Task BatchDeleteAsync(ListKeyDto<Guid> input);
    }
}
