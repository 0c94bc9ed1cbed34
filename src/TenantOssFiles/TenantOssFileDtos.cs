/*
 * Request and response shapes for the tenant file service. They cover upload and folder-creation
 * requests with a folder path, name and partition; a file listing entry; a signed download link
 * with its expiry; and the upload response.
 */
using System;
using Saas.Aliyun.Oss.Dtos;

namespace Weltenex.Saas.TenantOssFiles
{
    public class UploadFileDto
    {
        public string FloderPath { get; set; }

        public string FileName { get; set; }

        public long FileSize { get; set; }

        public string Partition { get; set; }

        public int PartitionType { get; set; }

        public DateTime PolicyExpireDate { get; set; }
    }

    public class CreateDirDto
    {
        public string FloderPath { get; set; }

        public string FileName { get; set; }

        public string Partition { get; set; }
    }

    public class TenantFileDto
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Path { get; set; }

        public string FullPath { get; set; }

        public long Size { get; set; }

        public string Partition { get; set; }
    }

    public class SignatureUrlDto
    {
        public Guid Id { get; set; }

        public string SignatureUr { get; set; }

        public DateTime ExpireDate { get; set; }
    }

    /// <summary>
    /// Carries every PolicyTokenDto field, so a client gets the host, key, policy and signature
    /// together with the new row's id.
    /// </summary>
    public class UpLoadSignatureUrlDto : PolicyTokenDto
    {
        public Guid Id { get; set; }

        public string PublicReadUrl { get; set; }
    }
}
