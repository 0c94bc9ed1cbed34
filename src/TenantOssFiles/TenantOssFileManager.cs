/*
 * Turns a TenantOssFileDo into a TenantOssFiles row through the Dapper repository. NewEntity
 * assigns a fresh id and copies the shared fields. Files also get an OSS key prefixed with the
 * current tenant's id and an upload policy from AliyunOssSigner, while folders get neither.
 * Results reach the caller by changing the Do. Download URLs are signed from a stored key and
 * bucket type without reading the database.
 */
using System;
using System.Threading.Tasks;
using Saas.Aliyun.Oss;
using Volo.Abp.DependencyInjection;
using Volo.Abp.MultiTenancy;

namespace Weltenex.Saas.TenantOssFiles
{
    public class TenantOssFileManager : ITenantOssFileManager, ITransientDependency
    {
        private readonly ITenantOssFileDapperRepository _dapperRepository;
        private readonly AliyunOssSigner _ossSigner;
        private readonly ICurrentTenant _currentTenant;

        public TenantOssFileManager(ITenantOssFileDapperRepository dapperRepository, AliyunOssSigner ossSigner, ICurrentTenant currentTenant)
        {
            _dapperRepository = dapperRepository;
            _ossSigner = ossSigner;
            _currentTenant = currentTenant;
        }

        public async Task CreateAsync(TenantOssFileDo entityDo)
        {
            // NewEntity also writes the new id back into entityDo.
            var entity = NewEntity(entityDo, false);
            // Each tenant's objects lie under its own id.
            entity.OssKey = (_currentTenant.Id?.ToString() ?? "host") + entityDo.FullPath;
            // PartitionType selects the bucket, for example 1 for Oss:PublicBucket and 0 for the
            // private one. It is stored so that later download URLs sign for the same bucket. For
            // example, tenant id g with FullPath "/docs/a.pdf" gives the key "g/docs/a.pdf", and
            // with no tenant the key is "host/docs/a.pdf".
            entity.OssBucketType = entityDo.PartitionType;
            // The token is built before the row is inserted, and Size becomes the upper bound of
            // its content-length-range.
            entityDo.PolicyRequest = _ossSigner.BuildPolicyToken(_ossSigner.GetBucket(entity.OssBucketType), entity.OssKey, entityDo.Size, entityDo.PolicyExpireDate);
            await _dapperRepository.InsertAsync(entity);
        }

        public async Task CreateDicAsync(TenantOssFileDo entityDo)
        {
            // A folder row keeps OssKey null and OssBucketType 0.
            await _dapperRepository.InsertAsync(NewEntity(entityDo, true));
        }

        public async Task DeleteAsync(Guid id)
        {
            // Removes only the row; no OSS call is made here.
            await _dapperRepository.DeleteAsync(id);
        }

        public Task<string> BuildDownUrlAsync(string ossKey, DateTime expireDate, int ossBucketType)
        {
            // The signing is synchronous and is wrapped in a completed task. ossBucketType must be
            // the one stored with the key, or the URL points at the other bucket.
            return Task.FromResult(_ossSigner.BuildDownUrl(_ossSigner.GetBucket(ossBucketType), ossKey, expireDate));
        }

        private static TenantOssFile NewEntity(TenantOssFileDo entityDo, bool isDir)
        {
            // A fresh Guid on every call, written back so the caller can return it.
            entityDo.Id = Guid.NewGuid();
            return new TenantOssFile
            {
                Id = entityDo.Id,
                Name = entityDo.Name,
                Path = entityDo.Path,
                FullPath = entityDo.FullPath,
                IsDir = isDir,
                Size = entityDo.Size,
                Partition = entityDo.Partition
            };
        }
    }
}
