/*
 * Manages a tenant's file and folder tree stored in object storage. It issues ten-minute download
 * URLs and validates and records uploads, returning an upload policy. It also creates folders and
 * deletes entries by id. Reads and existence checks go through the Dapper repository, while writes
 * go through the file manager. A folder path is either the root "/" or a path the repository
 * reports as existing. An entry's full path comes from TenantFileHelp.FullPath(folder, name).
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Weltenex.Saas.Dtos;
using Saas.Aliyun.Oss.Dtos;
using System;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;

namespace Weltenex.Saas.TenantOssFiles
{
    public class TenantOssFileAppService : SaasAppService,  ITenantOssFileAppService
    {

        /// <summary>
        /// This is the read side, used for lookups and duplicate checks; both members are resolved
        /// lazily.
        /// </summary>
        protected ITenantOssFileDapperRepository _dapperRepository => LazyServiceProvider.LazyGetRequiredService<ITenantOssFileDapperRepository>();

        protected ITenantOssFileManager _tenantOssFileManager => LazyServiceProvider.LazyGetRequiredService<ITenantOssFileManager>();

        /// <summary>
        /// 下载租户文件
        /// </summary>
        public virtual async Task<SignatureUrlDto> GetSignatureUrlAsync(KeyDto<Guid> input)
        {
            var entity = await _dapperRepository.GetAsync(input.Id);
            // A missing id and a folder id give the same message, since only files can be
            // downloaded.
            if (entity == null || entity.IsDir)
                throw new UserFriendlyException("不存在此文件，请检查！", null, null, null, LogLevel.Warning);

            // Local time is used. The same value is returned as ExpireDate, so a request made at
            // 14:00 yields a URL and an ExpireDate of 14:10.
            var expireDate = DateTime.Now.AddMinutes(10);

            var url = await _tenantOssFileManager.BuildDownUrlAsync(entity.OssKey, expireDate, entity.OssBucketType);
            return new SignatureUrlDto()
            {
                Id = entity.Id,
                SignatureUr = url,
                ExpireDate = expireDate
            };
        }

        /// <summary>
        /// 获取上传租户文件Token
        /// </summary>
        public virtual async Task<UpLoadSignatureUrlDto> UpLoadFileAsync(UploadFileDto input)
        {
            // Unknown folders and names that already exist are rejected before any record is
            // created.
            await CheckFileAsync(input);
            var entityDo = new TenantOssFileDo
            {
                PolicyExpireDate = input.PolicyExpireDate,
                Name = input.FileName,
                Size = input.FileSize,
                Path = input.FloderPath,
                Partition = input.Partition,
                PartitionType = input.PartitionType,
                FullPath = TenantFileHelp.FullPath(input.FloderPath, input.FileName)
            };
            // The lines below read PolicyRequest and Id back from entityDo after this call.
            await _tenantOssFileManager.CreateAsync(entityDo);
            var result = ObjectMapper.Map<PolicyTokenDto, UpLoadSignatureUrlDto>(entityDo.PolicyRequest);
            result.Id = entityDo.Id;

            // A positive partition type adds a public read URL formed as Host + "/" + Key; for
            // example, host "H" and key "a.txt" give "H/a.txt". Zero or a negative value leaves
            // PublicReadUrl unset.
            if(input.PartitionType > 0)
            {
                result.PublicReadUrl = result.Host + "/" + result.Key;
            }
            return result;
        }

        /// <summary>
        /// 检查文件
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        /// <exception cref="UserFriendlyException"></exception>
        protected virtual async Task CheckFileAsync(UploadFileDto input)
        {
            // The root folder always exists, so only non-root folders are looked up.
            if (input.FloderPath != "/")
            {
                var has = await _dapperRepository.HasFullPathAsync(input.FloderPath, true);
                if (!has)
                    throw new UserFriendlyException(input.FloderPath + "非法路径！", null, null, null, LogLevel.Warning);
            }

            // Any existing entry at the same full path, whether file or folder, blocks the upload.
            var entity = await _dapperRepository.GetOfFullPathAsync(TenantFileHelp.FullPath(input.FloderPath, input.FileName));
            if (entity != null)
            {
                throw new UserFriendlyException(entity.Name + "已存在,请检查！", null, null, null, LogLevel.Warning);
            }
        }

        /// <summary>
        /// 创建文件夹
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        /// <exception cref="UserFriendlyException"></exception>
        public virtual async Task<TenantFileDto> CreateDirAsync(CreateDirDto input)
        {
            // This is the same folder check that CheckFileAsync applies to uploads.
            if (input.FloderPath != "/")
            {
                var has = await _dapperRepository.HasFullPathAsync(input.FloderPath, true);
                if (!has)
                    throw new UserFriendlyException(input.FloderPath + "非法路径！", null, null, null, LogLevel.Warning);
            }

            var entity = await _dapperRepository.GetOfFullPathAsync(TenantFileHelp.FullPath(input.FloderPath, input.FileName));
            if (entity != null)
            {
                // Creating an existing folder returns it instead of failing, so repeated calls are
                // harmless. A file at that path is a conflict.
                if (entity.IsDir)
                    return ObjectMapper.Map<TenantOssFile, TenantFileDto>(entity);
                else
                    throw new UserFriendlyException("当前文件夹名称冲突！存在文件" + entity.Path, null, null, null, LogLevel.Warning);
            }
            else
            {
                var entityDo = new TenantOssFileDo
                {
                    Name = input.FileName,
                    Path = input.FloderPath,
                    Partition = input.Partition,
                    FullPath = TenantFileHelp.FullPath(input.FloderPath, input.FileName),
                };
                // Folders use CreateDicAsync, not CreateAsync, so no upload policy is involved.
                await _tenantOssFileManager.CreateDicAsync(entityDo);

                return ObjectMapper.Map<TenantOssFileDo, TenantFileDto>(entityDo);
            }
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public virtual async Task BatchDeleteAsync(ListKeyDto<Guid> input)
        {
            // Ids are deleted one at a time. An exception on one id stops the remaining ids from
            // being processed.
            foreach(var id in input.Ids)
            {
                await _tenantOssFileManager.DeleteAsync(id);
            }
        }
    }
}
