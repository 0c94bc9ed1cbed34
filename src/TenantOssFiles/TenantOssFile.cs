using System;

namespace Weltenex.Saas.TenantOssFiles
{
    /// <summary>
    /// A tenant's file or folder on OSS (table TenantOssFiles of the tenant's database).
    /// </summary>
    public class TenantOssFile
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The folder that holds it; "/" is the root.
        /// </summary>
        public string Path { get; set; }

        public string FullPath { get; set; }

        public bool IsDir { get; set; }

        public long Size { get; set; }

        public string Partition { get; set; }

        public string OssKey { get; set; }

        /// <summary>
        /// Above 0 the public-read bucket, else the private one.
        /// </summary>
        public int OssBucketType { get; set; }
    }
}
