using System;
using Saas.Aliyun.Oss.Dtos;

namespace Weltenex.Saas.TenantOssFiles
{
    /// <summary>
    /// What the app service hands the manager; the manager sets Id and, for a file, PolicyRequest.
    /// </summary>
    public class TenantOssFileDo
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Path { get; set; }

        public string FullPath { get; set; }

        public long Size { get; set; }

        public string Partition { get; set; }

        public int PartitionType { get; set; }

        public DateTime PolicyExpireDate { get; set; }

        public PolicyTokenDto PolicyRequest { get; set; }
    }
}
