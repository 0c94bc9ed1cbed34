/*
 * Maps the storage upload policy to the upload response. It also maps both the newly created file
 * object and the stored file entity to TenantFileDto, so CreateDirAsync returns the same shape for
 * new and existing folders.
 */
using AutoMapper;
using Saas.Aliyun.Oss.Dtos;

namespace Weltenex.Saas.TenantOssFiles
{
    /// <summary>
    /// 租户文件应用服务映射
    /// </summary>
    public class TenantOssFileAppServiceAutoMapperProfile : Profile
    {
        public TenantOssFileAppServiceAutoMapperProfile()
        {
            CreateMap<PolicyTokenDto, UpLoadSignatureUrlDto>();

            CreateMap<TenantOssFileDo, TenantFileDto>();
            CreateMap<TenantOssFile, TenantFileDto>();
        }
    }
}
